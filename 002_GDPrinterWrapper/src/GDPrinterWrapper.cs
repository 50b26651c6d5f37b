using System;
using System.Runtime.InteropServices;

namespace GDPrinterWrapper
{
    public partial class GDPrinterClassWrapper:IDisposable
    {
        private unsafe CGDPrinter* m_GDPrinter;

        unsafe public GDPrinterClassWrapper(CGDPrinter* GDPrinter)
        {
            m_GDPrinter = GDPrinter;

        }
        unsafe public static GDPrinterClassWrapper CreateGDPrinter()
        {
          return  new GDPrinterClassWrapper((CGDPrinter*)Module1.CreateGDPrinterClassInstance());
        }
        unsafe public void MarshalString(string s, std.aj* os)
        {
             sbyte* void2, void3;
            IntPtr ptr=Marshal.StringToHGlobalAnsi(s);

          void2 = (sbyte*)ptr.ToPointer();
              void3 = void2;
            // The ANSI copy always ends in a zero byte, so the scan stops there. An embedded '\0'
            // in s ends it early.
            while(*void3!=0)
            {
                void3++;
            }          
            // Byte count without the trailing zero byte, so "abc" gives 3.
            int len = (int) (void3 - void2);          
            Module1.yk(os, void2, (uint) len);

           // This buffer lives on the unmanaged heap, and the garbage collector never reclaims it,
           // so it is freed once the copy has been passed on.
           IntPtr pFree=new IntPtr(void2);
           Marshal.FreeHGlobal(pFree);
        }
            #region IDisposable 
            public void Dispose()
            {
                Dispose(true);
                // Use SupressFinalize in case a subclass
                // of this type implements a finalizer.
                GC.SuppressFinalize(this);
            }
            #endregion
    }

    public struct PRINTER
    {
        public int nId;
        public int nType;
        public string szLabel;
        public string szName;   // Printer Name
        public string szPort;
        public string szIcon;
        public int nPositionInMenu;
        public bool bDefault12L;
        public bool bDefault1L;
        public bool bDefaultEmail;
        public bool bDefaultFax;
        public string szPrintPath;
        public string szPrintSite;
        public string szPrintLocation;
        public int[] listPrinterIds;
    };
}

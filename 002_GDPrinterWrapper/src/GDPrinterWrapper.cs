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
        unsafe public bool LoadConfig(string configPath)
        {
            std.aj path = new std.aj();
            MarshalString(configPath, &path);
            bool result = Module1.LoadConfig(m_GDPrinter, &path);
            Module1.DestroyString(&path);
            return result;
        }
        unsafe public Array GetPrinters()
        {
            return Module1.GetPrinters(m_GDPrinter);
        }
        unsafe public void EnableInfoDlg(bool enable)
        {
            Module1.EnableInfoDlg(m_GDPrinter, enable);
        }
        unsafe public void SetPrinterLabel(string printerLabel)
        {
            std.aj label = new std.aj();
            MarshalString(printerLabel, &label);
            Module1.SetPrinterLabel(m_GDPrinter, &label);
            Module1.DestroyString(&label);
        }
        unsafe public void SetFileToPrint(string fileToPrint)
        {
            std.aj file = new std.aj();
            MarshalString(fileToPrint, &file);
            Module1.SetFileToPrint(m_GDPrinter, &file);
            Module1.DestroyString(&file);
        }
        unsafe public bool Print()
        {
            return Module1.Print(m_GDPrinter);
        }
            #region IDisposable 
            public void Dispose()
            {
                Dispose(true);
                // Use SupressFinalize in case a subclass
                // of this type implements a finalizer.
                GC.SuppressFinalize(this);
            }
            unsafe protected virtual void Dispose(bool disposing)
            {
                // The native object is released once; later calls find it gone.
                if (m_GDPrinter != null)
                {
                    Module1.DeleteGDPrinterClassInstance(m_GDPrinter);
                    m_GDPrinter = null;
                }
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

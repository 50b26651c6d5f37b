/*
 * Wraps a native printer object held by raw pointer, turning managed calls into GDPrinterNative
 * calls on it. Each string argument goes through MarshalString into a temporary native string, is
 * passed to the native call, and then goes to DestroyString. Create the instance with
 * CreateGDPrinter, configure it, call Print, then Dispose, which deletes the native instance.
 */
using System;
using System.Runtime.InteropServices;

namespace GDPrinterWrapper
{
    public partial class GDPrinterClassWrapper:IDisposable
    {
        private unsafe CGDPrinter* m_GDPrinter;

        /// <summary>
        /// Dispose deletes the instance passed here, so the caller must not free it separately.
        /// </summary>
        unsafe public GDPrinterClassWrapper(CGDPrinter* GDPrinter)
        {
            m_GDPrinter = GDPrinter;

        }
        unsafe public static GDPrinterClassWrapper CreateGDPrinter()
        {
          return  new GDPrinterClassWrapper((CGDPrinter*)GDPrinterNative.CreateGDPrinterClassInstance());
        }
        unsafe public void MarshalString(string s, std.basic_string* os)
        {
             sbyte* start, end;
            // The ANSI copy is zero-terminated; it is freed at the end of this method.
            IntPtr ptr=Marshal.StringToHGlobalAnsi(s);

          start = (sbyte*)ptr.ToPointer();
              end = start;
            // Scans to the terminating zero byte, so "abc" gives len 3, and an embedded '\0'
            // character cuts the string short at that point.
            while(*end!=0)
            {
                end++;
            }          
            int len = (int) (end - start);          
            GDPrinterNative.AssignString(os, start, (uint) len);

           Marshal.FreeHGlobal(ptr);
        }
        unsafe public bool LoadConfig(string configPath)
        {
            // The temporary is used within this method only: filled, passed by address, then given
            // to DestroyString before returning.
            std.basic_string path = new std.basic_string();
            MarshalString(configPath, &path);
            bool result = GDPrinterNative.LoadConfig(m_GDPrinter, &path);
            GDPrinterNative.DestroyString(&path);
            return result;
        }
        unsafe public Array GetPrinters()
        {
            return GDPrinterNative.GetPrinters(m_GDPrinter);
        }
        unsafe public void EnableInfoDlg(bool enable)
        {
            GDPrinterNative.EnableInfoDlg(m_GDPrinter, enable);
        }
        unsafe public void SetPrinterLabel(string printerLabel)
        {
            std.basic_string label = new std.basic_string();
            // Same marshal, call, then destroy order as LoadConfig.
            MarshalString(printerLabel, &label);
            GDPrinterNative.SetPrinterLabel(m_GDPrinter, &label);
            GDPrinterNative.DestroyString(&label);
        }
        unsafe public void SetFileToPrint(string fileToPrint)
        {
            std.basic_string file = new std.basic_string();
            // Same marshal, call, then destroy order as LoadConfig.
            MarshalString(fileToPrint, &file);
            GDPrinterNative.SetFileToPrint(m_GDPrinter, &file);
            GDPrinterNative.DestroyString(&file);
        }
        unsafe public bool Print()
        {
            return GDPrinterNative.Print(m_GDPrinter);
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
                    GDPrinterNative.DeleteGDPrinterClassInstance(m_GDPrinter);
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
        /// <summary>
        /// An array is a reference, so copies of this struct share the same array.
        /// </summary>
        public int[] listPrinterIds;
    };
}

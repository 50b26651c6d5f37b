/*
 * Wraps the GD printer library in one shared instance that lists forwarding destinations and
 * prints files to them. Init must run before GetPrinterList: it loads the configuration from a
 * fixed path, fetches the raw printer array and turns off the library's info dialog.
 * GetPrinterList converts that array once into a cached PrinterCollection of email, ENET and group
 * printers. PrintItem sends a file to a printer chosen by label.
 */
using System;
using System.Collections.Generic;
using GDPrinterWrapper;
using System.Windows;

namespace TeldeVia
{
    public class GDPrinterInterface
    {
        /// <summary>
        /// Members take the values 0 to 10 in order and are compared with the library's numeric
        /// nType, so reordering or inserting members changes which printers GetPrinterList keeps.
        /// </summary>
        public enum PRINTER_TYPE
        {
            UNKNOWN_PRINTER,
            WINDOWS_PRINTER,
            GD_PDF_PRINTER,
            GD_EMAIL_PRINTER,
            GD_FAX_PRINTER,
            GD_XML_PRINTER,
            GD_TLM_PRINTER,
            GD_STRIP_CHART_PRINTER,
            GROUP_PRINTER,
            ENET_PRINTER,
            MUSE_PRINTER
        };

        // private members for GDPrinter
        private static GDPrinterInterface _instance;
        private GDPrinterClassWrapper _GDPrinter;
        private const string CAREPOINT_CONFIG_PATH = @"C:\CAREpoint\CPConfig.xml";
        private Array _rawPrinterArray = null;
        private PrinterCollection _printerList = null;

        // singleton pattern
        public static GDPrinterInterface Instance
        {
            get
            {
                try
                {
                    // If the wrapper cannot be created, a message box reports it and Instance
                    // returns null; _instance stays null, so each later access tries again.
                    if (_instance == null)
                    {
                        _instance = new GDPrinterInterface();
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(String.Format("Cannot Initiate GDPrinter DLL !!! \n {0}", ex.Message), "GD Printer DLL Error");
                    _instance = null;
                }

                return _instance;
            }
        }

        private GDPrinterInterface()
        {
            _GDPrinter = GDPrinterClassWrapper.CreateGDPrinter();
        }

        public void Init()
        {
            // get CAREpoint configuration
            _GDPrinter.LoadConfig(CAREPOINT_CONFIG_PATH);
            // get printer list
            _rawPrinterArray = _GDPrinter.GetPrinters();
            // disable enet info dialog
            _GDPrinter.EnableInfoDlg(false);
        }

        public PrinterCollection GetPrinterList()
        {
            // Before Init the raw array is null, and the method returns null without caching, so a
            // call made after Init still builds the list. Once built, the same list is returned
            // even if Init runs again.
            if (_printerList == null && _rawPrinterArray != null)
            {
                _printerList = new PrinterCollection();
                for (int i = 0; i < _rawPrinterArray.Length; i++)
                {
                    PRINTER rawPrinter = (PRINTER)_rawPrinterArray.GetValue(i);
                    if (rawPrinter.nType == (int)PRINTER_TYPE.GD_EMAIL_PRINTER ||
                        rawPrinter.nType == (int)PRINTER_TYPE.ENET_PRINTER ||
                        rawPrinter.nType == (int)PRINTER_TYPE.GROUP_PRINTER
                       )
                    {
                        List<int> printerIds = new List<int>();
                        // A null or empty ID list becomes an empty list, so ListPrinterIds is
                        // never null.
                        if (rawPrinter.listPrinterIds != null && rawPrinter.listPrinterIds.Length != 0)
                        {
                            for (int j = 0; j < rawPrinter.listPrinterIds.Length; j++)
                            {
                                printerIds.Add((int)rawPrinter.listPrinterIds.GetValue(j));
                            }
                        }

                        Printer p = new Printer();
                        p.Id = rawPrinter.nId;
                        p.Type = rawPrinter.nType;
                        p.Label = rawPrinter.szLabel;
                        p.Name = rawPrinter.szName;
                        p.Port = rawPrinter.szPort;
                        p.Icon = rawPrinter.szIcon;
                        p.PositionInMenu = rawPrinter.nPositionInMenu;
                        p.Default12L = rawPrinter.bDefault12L;
                        p.Default1L = rawPrinter.bDefault1L;
                        p.PrintPath = rawPrinter.szPrintPath;
                        p.PrintSite = rawPrinter.szPrintSite;
                        p.ListPrinterIds = printerIds;
                        _printerList.Add(p);
                    }
                }
            }
            return _printerList;
        }

        // print the file
        public void PrintItem(string printerLabel, string fileToPrint)
        {
            // The label and the file are set on the wrapper before Print, which uses the values
            // set last.
            _GDPrinter.SetPrinterLabel(printerLabel);
            _GDPrinter.SetFileToPrint(fileToPrint);
            _GDPrinter.Print();
        }
    }
}

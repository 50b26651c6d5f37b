// Stand-in for the native GD printer library behind GDPrinterWrapper (the C++ class CGDPrinter and
// the functions that reach it, GDPrinterNative) and for the C++ runtime's std::string
// (std.basic_string); compiled into the wrapper assembly. LoadConfig reads the printer list from an
// XML file (format in README.md), GetPrinters returns it, and Print copies the file to print into the
// print path folder of the printer with the label set; an unknown label or a missing file fails with
// a line on stderr.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using GDPrinterWrapper;

namespace std
{
    /// <summary>
    /// std::string: its bytes on the unmanaged heap.
    /// </summary>
    public unsafe struct basic_string
    {
        internal sbyte* _chars;
        internal uint _length;

        internal string Value
        {
            get { return _chars == null ? "" : new string(_chars, 0, (int)_length); }
        }
    }
}

/// <summary>
/// The native printer object; its state lives behind a GC handle.
/// </summary>
public struct CGDPrinter
{
    internal IntPtr _state;
}

internal static unsafe class GDPrinterNative
{
    sealed class State
    {
        public PRINTER[] _printers = new PRINTER[0];
        public bool _infoDlgEnabled = true;
        public string _printerLabel = "";
        public string _fileToPrint = "";
    }

    static State Of(CGDPrinter* printer)
    {
        return (State)GCHandle.FromIntPtr(printer->_state).Target;
    }

    internal static void* CreateGDPrinterClassInstance()
    {
        CGDPrinter* printer = (CGDPrinter*)Marshal.AllocHGlobal(sizeof(CGDPrinter));
        printer->_state = GCHandle.ToIntPtr(GCHandle.Alloc(new State()));
        return printer;
    }

    internal static void DeleteGDPrinterClassInstance(CGDPrinter* printer)
    {
        GCHandle.FromIntPtr(printer->_state).Free();
        Marshal.FreeHGlobal((IntPtr)printer);
    }

    /// <summary>
    /// std::string::assign(chars, count).
    /// </summary>
    internal static void AssignString(std.basic_string* s, sbyte* chars, uint count)
    {
        DestroyString(s);
        s->_chars = (sbyte*)Marshal.AllocHGlobal((int)count + 1);
        Buffer.MemoryCopy(chars, s->_chars, count + 1, count);
        s->_chars[count] = 0;
        s->_length = count;
    }

    internal static void DestroyString(std.basic_string* s)
    {
        if (s->_chars != null)
        {
            Marshal.FreeHGlobal((IntPtr)s->_chars);
            s->_chars = null;
            s->_length = 0;
        }
    }

    internal static bool LoadConfig(CGDPrinter* printer, std.basic_string* path)
    {
        Of(printer)._printers = XDocument.Load(path->Value).Descendants("Printer").Select(p => new PRINTER
        {
            nId = (int)p.Attribute("Id"),
            nType = (int)p.Attribute("Type"),
            szLabel = (string)p.Attribute("Label") ?? "",
            szName = (string)p.Attribute("Name") ?? "",
            szPort = (string)p.Attribute("Port") ?? "",
            szIcon = (string)p.Attribute("Icon") ?? "",
            nPositionInMenu = (int?)p.Attribute("PositionInMenu") ?? 0,
            bDefault12L = (bool?)p.Attribute("Default12L") ?? false,
            bDefault1L = (bool?)p.Attribute("Default1L") ?? false,
            bDefaultEmail = (bool?)p.Attribute("DefaultEmail") ?? false,
            bDefaultFax = (bool?)p.Attribute("DefaultFax") ?? false,
            szPrintPath = (string)p.Attribute("PrintPath") ?? "",
            szPrintSite = (string)p.Attribute("PrintSite") ?? "",
            szPrintLocation = (string)p.Attribute("PrintLocation") ?? "",
            listPrinterIds = ((string)p.Attribute("PrinterIds") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => int.Parse(id, CultureInfo.InvariantCulture)).ToArray()
        }).ToArray();
        return true;
    }

    internal static PRINTER[] GetPrinters(CGDPrinter* printer)
    {
        return Of(printer)._printers;
    }

    internal static void EnableInfoDlg(CGDPrinter* printer, bool enable)
    {
        Of(printer)._infoDlgEnabled = enable;
    }

    internal static void SetPrinterLabel(CGDPrinter* printer, std.basic_string* label)
    {
        Of(printer)._printerLabel = label->Value;
    }

    internal static void SetFileToPrint(CGDPrinter* printer, std.basic_string* file)
    {
        Of(printer)._fileToPrint = file->Value;
    }

    internal static bool Print(CGDPrinter* printer)
    {
        State state = Of(printer);
        PRINTER[] matches = state._printers.Where(p => p.szLabel == state._printerLabel).ToArray();
        if (matches.Length == 0 || !File.Exists(state._fileToPrint))
        {
            Console.Error.WriteLine("GD printer: cannot print '" + state._fileToPrint + "' to '" + state._printerLabel + "': " +
                (matches.Length == 0 ? "no printer has that label" : "no such file"));
            return false;
        }
        Directory.CreateDirectory(matches[0].szPrintPath);
        File.Copy(state._fileToPrint, Path.Combine(matches[0].szPrintPath, Path.GetFileName(state._fileToPrint)), true);
        return true;
    }
}

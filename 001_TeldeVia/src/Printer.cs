using System.Collections.Generic;

namespace TeldeVia
{
    /// <summary>
    /// An export destination, as GDPrinterInterface reads it from the GD printer configuration.
    /// Type holds a GDPrinterInterface.PRINTER_TYPE value.
    /// </summary>
    public class Printer
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Port { get; set; }
        public string Icon { get; set; }
        public int PositionInMenu { get; set; }
        public bool Default12L { get; set; }
        public bool Default1L { get; set; }
        public string PrintPath { get; set; }
        public string PrintSite { get; set; }
        /// <summary>
        /// Ids of a linked group's members, as configured.
        /// </summary>
        public List<int> ListPrinterIds { get; set; }
        /// <summary>
        /// A linked group's accepted members, filled by AudioControlWindow.ReArrangePrinterList.
        /// </summary>
        public List<Printer> ListLinkedPrinters { get; } = new List<Printer>();

        /// <summary>
        /// The export popup lists printers by their label.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }

    public class PrinterCollection : List<Printer>
    {
    }

    /// <summary>
    /// Destination kinds compared with Printer.Type: a linked group expands to its e-Net and e-mail
    /// members.
    /// </summary>
    public static class RadioCPPIPPrinterType
    {
        public const int DESTINATIONS_LINKED_GROUP = (int)GDPrinterInterface.PRINTER_TYPE.GROUP_PRINTER;
        public const int DESTINATIONS_GLOBAL_NETWORK_PRINTER = (int)GDPrinterInterface.PRINTER_TYPE.ENET_PRINTER;
        public const int DESTINATIONS_LOCAL_PRINTER = (int)GDPrinterInterface.PRINTER_TYPE.GD_EMAIL_PRINTER;
    }
}

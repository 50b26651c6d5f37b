/*
 * Writes a printer configuration to a temporary folder, loads it through GDPrinterClassWrapper,
 * and checks each printer's fields as read from the XML. It then prints a file by label and checks
 * the cases that fail.
 */
using System;
using System.IO;
using System.Linq;
using GDPrinterWrapper;
using Xunit;

namespace GDPrinterWrapper.Tests
{
    public class GDPrinterWrapperTests
    {
        [Fact]
        public void LoadsThePrintersOfTheConfigurationAndPrintsAFileToOneByLabel()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gdprinter-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string config = Path.Combine(folder, "CPConfig.xml");
            // There are three printers: 3 and 5 print to folders under the temporary folder, and
            // 7, with Type 8, lists the ids of the other two.
            File.WriteAllText(config,
                "<Printers>" +
                "<Printer Id='3' Type='9' Label='e-Net' Name='Forwarder' PositionInMenu='1' PrintPath='" + folder + "/enet' />" +
                "<Printer Id='5' Type='3' Label='Mail' Default1L='true' PrintPath='" + folder + "/mail' PrintSite='North' />" +
                "<Printer Id='7' Type='8' Label='Group' PositionInMenu='-1' PrinterIds='3,5' />" +
                "</Printers>");
            string call = Path.Combine(folder, "call.wav");
            File.WriteAllText(call, "RIFF");

            using (GDPrinterClassWrapper printer = GDPrinterClassWrapper.CreateGDPrinter())
            {
                Assert.True(printer.LoadConfig(config));
                printer.EnableInfoDlg(false);
                // GetPrinters returns an untyped collection, which is cast here to PRINTER.
                PRINTER[] printers = printer.GetPrinters().Cast<PRINTER>().ToArray();

                Assert.Equal(new[] { 3, 5, 7 }, printers.Select(p => p.nId));
                Assert.Equal(new[] { "e-Net", "Mail", "Group" }, printers.Select(p => p.szLabel));
                Assert.Equal(new[] { 9, 3, 8 }, printers.Select(p => p.nType));
                Assert.True(printers[1].bDefault1L);
                Assert.Equal("North", printers[1].szPrintSite);
                Assert.Equal(-1, printers[2].nPositionInMenu);
                Assert.Equal(new[] { 3, 5 }, printers[2].listPrinterIds);
                // A printer without PrinterIds gets an empty list.
                Assert.Empty(printers[0].listPrinterIds);

                printer.SetPrinterLabel("Mail");
                printer.SetFileToPrint(call);
                Assert.True(printer.Print());
                // Printing to Mail copies the file, under its own name, into that printer's
                // PrintPath.
                Assert.Equal("RIFF", File.ReadAllText(Path.Combine(folder, "mail", "call.wav")));

                printer.SetPrinterLabel("Fax");
                // No printer has the label Fax, so printing fails.
                Assert.False(printer.Print());
                printer.SetPrinterLabel("e-Net");
                printer.SetFileToPrint(Path.Combine(folder, "missing.wav"));
                // A file that does not exist also makes Print fail, even for a known label.
                Assert.False(printer.Print());
            }
            Directory.Delete(folder, true);
        }
    }
}

/*
 * Works out where a call's audio is exported and then hands that audio on, either to a GD printer
 * or through a forwarding request file. The constructor only composes two paths under the common
 * application data folder: a .wav path named from the call's workstation, resource, start time and
 * sequence number, and an XML path stamped with the current time down to the millisecond.
 * CreateXMLForwardFile creates both folders when they are missing and names the .wav file, but
 * never writes it.
 */
using System;
using System.IO;
using System.Xml;

namespace TeldeVia
{
    public class EnetForwardingFile
    {
        String DEFAULT_FORWARDING_FILE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+ "\\Northwind Medical\\e-Net Messenger\\Forwarding\\";
        String DEFAULT_INSTANT_RECALL_FILE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Northwind Medical\\e-Net Messenger\\InstantRecall\\";
        private String _waveFileToExport;
        private String _xmlFileToForward;
        private XmlWriter _writer;

        public String WaveFileToExport
        {
            get {return _waveFileToExport;}
            set { _waveFileToExport = value; }
        }
 
        public String XmlFileToForward
        {
            get { return _xmlFileToForward; }
            set { _xmlFileToForward = value; }
        }

        public EnetForwardingFile(CPCall callToExport, int seqNum)
        {
            // For example, workstation "WS:1", resource "R2" and sequence number 3 give WS_1_R2_,
            // then the yyMMdd-HHmmss_ start stamp, then 3.wav.
            _waveFileToExport = DEFAULT_INSTANT_RECALL_FILE_PATH + 
                                ToFileNamePart(callToExport.WorkstationName) + "_" +
                                ToFileNamePart(callToExport.ResourceID) + "_" +
                                callToExport.StartTime.Date.ToString("yyMMdd-") +
                                callToExport.StartTime.ToString("HHmmss_") + 
                                seqNum.ToString() +
                                ".wav";

            _xmlFileToForward = DEFAULT_FORWARDING_FILE_PATH + 
                                "forwarding_info_"+ 
                                DateTime.Now.ToString("yyMMdd-HHmmssfff") +
                                ".xml";
        }

        private static string ToFileNamePart(string value)
        {
            // Null becomes an empty part; any other character outside the platform's invalid set
            // is kept, so the length is unchanged.
            if (value == null)
                return "";
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        public void CreateXMLForwardFile(TeldeVia.Printer destPrinter)
        {
            //wait for file to close
            System.Threading.Thread.Sleep(1000); 
            if (!Directory.Exists(DEFAULT_INSTANT_RECALL_FILE_PATH))
            {
                Directory.CreateDirectory(DEFAULT_INSTANT_RECALL_FILE_PATH);
            }

            if (!Directory.Exists(DEFAULT_FORWARDING_FILE_PATH))
            {
                Directory.CreateDirectory(DEFAULT_FORWARDING_FILE_PATH);
            }
            // With a destination printer, the .wav is printed by label and no XML file is written;
            // without one, the XML request is written instead.
            if (destPrinter != null)
            {
                GDPrinterInterface.Instance.PrintItem(destPrinter.Label, _waveFileToExport);
            }
            else
            {
                _writer = XmlWriter.Create(_xmlFileToForward);
                _writer.WriteStartDocument();
                _writer.WriteStartElement("forwarding_info");
                _writer.WriteElementString("version", "2");
                // The destinations element is written empty.
                _writer.WriteStartElement("destinations");
                _writer.WriteEndElement();
                _writer.WriteElementString("file_to_forward", _waveFileToExport);
                _writer.WriteElementString("delete_when_done", "NO");
                _writer.WriteElementString("document_type", "WAV");
                // WriteEndDocument closes the still-open forwarding_info element before the writer
                // is flushed and closed.
                _writer.WriteEndDocument();
                _writer.Flush();
                _writer.Close();
            }
        }
    }
}

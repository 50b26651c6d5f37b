/*
 * Holds a monitor request and serializes it into a framed byte message. GetByteArray first builds
 * the body, then computes a checksum from it, then puts a 20-byte header in front and the checksum
 * after it. The header's length field therefore counts the body only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace TeldeVia
{
    public class IRPMonitorMessage
    {
        DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        string _workstationName;
        public string WorkstationName
        {
            get { return _workstationName; }
            set { _workstationName = value; }
        }

        private uint _requestID;
        public uint RequestID
        {
            get { return _requestID; }
            set { _requestID = value; }
        }

        private uint _messageID;
        public uint MessageID
        {
            get { return _messageID; }
            set { _messageID = value; }
        }

        public byte[] GetByteArray()
        {
            List<byte> body = new List<byte>();
            // The body starts with nine 4-byte integers: second, minute, hour, day, month less its
            // offset, year less its offset, day of week (Sunday is 0), day of year less its
            // offset, and 1 or 0 for daylight saving. Byte order is BitConverter's, which is the
            // machine's.
            body.AddRange(BitConverter.GetBytes(_time.Second));
            body.AddRange(BitConverter.GetBytes(_time.Minute));
            body.AddRange(BitConverter.GetBytes(_time.Hour));
            body.AddRange(BitConverter.GetBytes(_time.Day));
            body.AddRange(BitConverter.GetBytes(_time.Month - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_MONTH_INTERVAL));
            body.AddRange(BitConverter.GetBytes(_time.Year - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_YEAR_INTERVAL));
            body.AddRange(BitConverter.GetBytes((int)_time.DayOfWeek));
            body.AddRange(BitConverter.GetBytes(_time.DayOfYear - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_DAY_OF_YEAR_INTERVAL));
            body.AddRange(BitConverter.GetBytes(_time.IsDaylightSavingTime() == true ? 1 : 0));
            // The name is written as ASCII with a terminating zero; characters outside ASCII
            // become '?', and a null name makes GetBytes throw.
            byte[] workstationNameBytes = Encoding.ASCII.GetBytes(_workstationName);
            body.AddRange(workstationNameBytes);
            body.Add((byte)0);
            body.AddRange(BitConverter.GetBytes(_requestID));
            // The checksum adds every body byte as an unsigned value plus the Monitor command
            // code; header bytes are not included.
            uint messageSum = (uint)body.Sum(x => x) + (uint)IRPMessageHeader.MsgCmd.Monitor;

            List<byte> frame = new List<byte>();
            // Header: message ID, its bitwise complement, body length, its complement and the
            // command code, 4 bytes each. With workstation "WS1" the body is 36 + 4 + 4 = 44
            // bytes, so the whole message is 20 + 44 + 4 = 68 bytes.
            frame.AddRange(BitConverter.GetBytes(_messageID));
            frame.AddRange(BitConverter.GetBytes(~_messageID));
            frame.AddRange(BitConverter.GetBytes((uint)body.Count));
            frame.AddRange(BitConverter.GetBytes(~((uint)body.Count)));
            frame.AddRange(BitConverter.GetBytes((uint)IRPMessageHeader.MsgCmd.Monitor));
            body.InsertRange(0, frame);
            body.AddRange(BitConverter.GetBytes(messageSum));

            return body.ToArray();
        }
    }
}

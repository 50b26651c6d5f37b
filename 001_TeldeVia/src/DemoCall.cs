/*
 * Builds a demo call from a file name of the form workstation#resource#time and records whether
 * that name was usable. The name must split on '#' into exactly three parts. A time part made of
 * three underscore-separated numbers must be a valid time of day, which is placed on today's date;
 * a time part of any other shape falls back to the current time. IsValid stays false when either
 * check fails.
 */
using System;
using System.IO;

namespace TeldeVia
{
    public class DemoCall : CPCall
    {
        private bool _valid;
        public bool IsValid
        {
            get { return _valid; }
        }

        public DemoCall()
        {
            this.WorkstationName = "";
            this.ResourceID = "";
            this.PatchID = 0;
            this.StartTime = DateTime.Now;
        }

        public DemoCall(string filePath) 
        {
            // For example, "WS1#R2#14_05_30.wav" gives workstation WS1, resource R2 and a start
            // and stop time of 14:05:30 today, while "WS1#R2.wav" has two parts and stays invalid.
            string[] fileName = Path.GetFileNameWithoutExtension(filePath).Split('#');
            if (fileName.Length != 3)
            {
                _valid = false;
                return;
            }

            this.WorkstationName = fileName[0];
            this.ResourceID = fileName[1];
            Guid guid = Guid.NewGuid();
            // The patch ID is the first four bytes of a new GUID, so it is random.
            this.PatchID = BitConverter.ToUInt32(guid.ToByteArray(), 0);

            string[] timeString = fileName[2].Split('_');
            int hour, minute, second;
            DateTime logtime;
            if (timeString.Length == 3)
            {
                if (int.TryParse(timeString[0], out hour) && int.TryParse(timeString[1], out minute) && int.TryParse(timeString[2], out second)
                    && hour >= 0 && hour < 24 && minute >= 0 && minute < 60 && second >= 0 && second < 60)
                {
                    logtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, second);
                    this.StartTime = logtime;
                    this.StopTime = logtime;
                }
                else
                {
                    // Not a time of day: the file is not a demo call.
                    return;
                }
            }
            else
            {
                logtime = DateTime.Now;
                this.StartTime = logtime;
                this.StopTime = logtime;
            }
            this.LastAudioPacketTime = null;

            _valid = true;
        }
    }
}

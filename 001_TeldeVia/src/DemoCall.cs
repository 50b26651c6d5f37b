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
            string[] fileName = Path.GetFileNameWithoutExtension(filePath).Split('#');
            if (fileName.Length != 3)
            {
                _valid = false;
                return;
            }

            this.WorkstationName = fileName[0];
            this.ResourceID = fileName[1];
            Guid guid = Guid.NewGuid();
            this.PatchID = BitConverter.ToUInt32(guid.ToByteArray(), 0);

            string[] timeString = fileName[2].Split('_');
            int time1, time2, time3;
            DateTime logtime;
            if (timeString.Length == 3)
            {
                if (int.TryParse(timeString[0], out time1) && int.TryParse(timeString[1], out time2) && int.TryParse(timeString[2], out time3)
                    && time1 >= 0 && time1 < 24 && time2 >= 0 && time2 < 60 && time3 >= 0 && time3 < 60)
                {
                    logtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time1, time2, time3);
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

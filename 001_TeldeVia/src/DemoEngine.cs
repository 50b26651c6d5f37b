/*
 * Loads every usable demo call from the configured folder once, on the first access to Instance,
 * and keeps the calls with their audio in memory.
 */
using System.Collections.Generic;
using System.IO;

namespace TeldeVia
{
    class DemoEngine
    {
        static DemoEngine _instance;
        List<DemoCall> _listDemoCalls = new List<DemoCall>();
        public List<DemoCall> DemoCalls
        {
            get { return _listDemoCalls; }
        }

        private DemoEngine() 
        {
            // If the folder is missing, Directory.GetFiles throws here, _instance stays null, and
            // the next Instance access tries again.
            GetDemoFiles(ApplicationConfig.Config.DemoFilesPath);
        }

        public static DemoEngine Instance
        {
            get
            {
                return _instance ?? (_instance = new DemoEngine());
            }
        }

        void GetDemoFiles(string path)
        {
            string[] audioFilesName = Directory.GetFiles(path);
            foreach (string s in audioFilesName)
            {
                DemoCall demoCall = new DemoCall(s);
                // Files whose names don't parse are skipped before their audio is read; a file
                // with a parsed name that is not readable as WAV makes WaveFileReader throw.
                if (demoCall.IsValid)
                {
                    demoCall.AddDemoAudioData(s);
                    _listDemoCalls.Add(demoCall);
                }
            }
        }
    }
}

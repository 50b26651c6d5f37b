using System;
using System.Threading;
using System.Windows.Forms;


namespace WatchdogTray
{
    static class Program
    {
        private static Mutex _mutex;
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if(!IsInstanceAlreadyRunning())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }

        private static bool IsInstanceAlreadyRunning()
        {
            try
            {
                // A named mutex is visible to every process in the same session. If it already
                // opens, another instance owns it and this one quits.
                Mutex.OpenExisting("WatchdogMutex");
            }
            catch
            {
                // Kept in a static field so the mutex stays referenced, and the name stays held,
                // for the whole run. Another instance may have created it since the open failed.
                bool createdNew;
                _mutex = new Mutex(true ,"WatchdogMutex", out createdNew);
                return !createdNew;
            }

            return true;
        }
    }
}

using System.ServiceProcess;

namespace WatchdogService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new WatchdogService()
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}

// Stand-in for the Windows service control manager (the host that installs, starts, stops and sends
// custom commands to a service). It creates the real WatchdogService, creates the service's registry
// key as installing it would, calls OnStart with this program's arguments, then passes each input
// line that is a number to OnCustomCommand; "logoff" passes a user logoff to OnSessionChange;
// "stop" or the end of input runs OnStop, and "shutdown" (system shutdown) runs OnShutdown when the
// service accepts it (CanShutdown), and either ends the process.
using System;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

class ServiceControlManager : WatchdogService.WatchdogService
{
    static void Main(string[] args)
    {
        ServiceControlManager service = new ServiceControlManager();
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\" + service.ServiceName).Close();

        Console.WriteLine("Starting " + service.ServiceName + "...");
        service.OnStart(args);
        Console.WriteLine("Started. Type a custom command number, logoff, shutdown or stop.");

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "stop" && line.Trim() != "shutdown")
        {
            if (line.Trim() == "logoff")
            {
                // SessionChangeDescription has no public constructor: the control manager makes it.
                service.OnSessionChange((SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SessionChangeReason.SessionLogoff, 1 }, null));
                continue;
            }
            int command;
            if (!int.TryParse(line.Trim(), out command))
            {
                Console.WriteLine("Not a command number: " + line);
                continue;
            }
            try
            {
                service.OnCustomCommand(command);
            }
            catch (Exception exception)
            {
                // The control manager logs a failing command and keeps the service running.
                Console.WriteLine("Command " + command + " failed: " + exception.Message);
            }
        }

        if (line != null && line.Trim() == "shutdown")
        {
            // The control manager tells only a service that accepts it of a system shutdown.
            if (service.CanShutdown)
            {
                service.OnShutdown();
            }
        }
        else
        {
            service.OnStop();
        }
        Console.WriteLine("Stopped.");
    }
}

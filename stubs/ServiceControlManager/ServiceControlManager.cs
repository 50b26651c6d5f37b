// Stand-in for the Windows service control manager (the host that installs, starts, stops and sends
// custom commands to a service). It creates the real WatchdogService, creates the service's registry
// key as installing it would, calls OnStart with this program's arguments, then passes each input
// line that is a number to OnCustomCommand; "stop" or the end of input runs OnStop and ends the
// process.
using System;
using Microsoft.Win32;

class ServiceControlManager : WatchdogService.WatchdogService
{
    static void Main(string[] args)
    {
        ServiceControlManager service = new ServiceControlManager();
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\" + service.ServiceName).Close();

        Console.WriteLine("Starting " + service.ServiceName + "...");
        service.OnStart(args);
        Console.WriteLine("Started. Type a custom command number, or stop.");

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
        {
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

        service.OnStop();
        Console.WriteLine("Stopped.");
        // The service's pipe keeps a foreground thread waiting for a tray; the host ends it.
        Environment.Exit(0);
    }
}

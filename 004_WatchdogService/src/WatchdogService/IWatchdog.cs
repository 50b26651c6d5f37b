/*
 * Hardware watchdog operations used by Watchdog; each one reports success as true.
 */
namespace WatchdogService
{
    interface IWatchdog
    {
        bool Open(out string error);
        bool Close();
        bool Start(int timeoutInSeconds);
        bool Stop();
        bool Pet();
    }
}

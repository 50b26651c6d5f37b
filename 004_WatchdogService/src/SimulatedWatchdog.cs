/*
 * Mimics the hardware watchdog behind IWatchdog: it counts down with a System.Timers.Timer and
 * shows a message box when the time runs out. Open only sets a flag. Start sets the interval and
 * starts the timer, Pet restarts it, and Stop halts it, and each of these returns false unless the
 * instance is open.
 */
using System.Timers;
using System.Windows.Forms;
using WatchdogService;


class SimulatedWatchdog : IWatchdog
{
    System.Timers.Timer _timer = new System.Timers.Timer();

    bool _isHandleOpened = false;


#region IWatchdog  implementation

    public bool Open(out string error)
    {
        error = "";

        if (_isHandleOpened)
        {
            Close();
        }

        _isHandleOpened = true;

        return _isHandleOpened;
    }


    public bool Close()
    {
        Stop();

        if (!_isHandleOpened)
        {
            return false;
        }

        _isHandleOpened = false;
        return true;
    }


    public bool Start(int timeoutInSeconds)
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        _timer.Stop();
        // The interval is in milliseconds, so 30 seconds becomes 30000. A timeout of 0 or less
        // makes the Interval setter throw ArgumentException.
        _timer.Interval = timeoutInSeconds * 1000;
        // Removing the handler before adding it keeps exactly one handler attached however often
        // Start runs; removing one that is not attached does nothing.
        _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
        _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        _timer.Start();

        return true;
    }


    public bool Stop()
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        _timer.Stop();
        return true;
    }


    public bool Pet()
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        // Stopping and starting again makes the timer count the full interval from this moment.
        _timer.Stop();
        _timer.Start();

        return true;
    }


    /// <summary>
    /// Runs on a thread-pool thread. AutoReset stays true, so the box appears again each interval
    /// until Pet or Stop is called, and each Show blocks its thread until the box is dismissed.
    /// </summary>
    void _timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        MessageBox.Show("Simulated watchdog timer elapsed!\n(VelreVex would perform hard reset right now)");
    }


#endregion
}

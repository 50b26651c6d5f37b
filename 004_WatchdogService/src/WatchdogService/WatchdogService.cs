/*
 * Hosts Watchdog as a Windows service. OnStart waits 15 seconds, then initializes the watchdog and
 * arms a one-shot threading timer. Each tick calls Watchdog.Run and re-arms the timer for another
 * second, so ticks never overlap and start about a second plus Run's duration apart. Custom
 * service commands go to Watchdog.OnCustomMsg. Stop and system shutdown dispose the timer under
 * _timerLock before closing the hardware watchdog.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

using TELRANOR.Watchdog;

namespace WatchdogService
{
    public class WatchdogService : ServiceBase
    {
        Watchdog _watchdog;
        Timer _timer;
        /// <summary>
        /// Guards _timer between the tick thread, which re-arms it, and StopWatchdog, which
        /// disposes and nulls it.
        /// </summary>
        readonly object _timerLock = new object();
        private System.ComponentModel.IContainer components;
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("WatchdogService");

        public WatchdogService()
        {
            InitializeComponent();
            _watchdog = new Watchdog();
            this.AutoLog = false;
            this.CanHandleSessionChangeEvent = true;
            // Without it the control manager does not call OnShutdown at a system shutdown.
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            LogMessage("Inside OnStart()", NLog.LogLevel.Info);

            // Allow some time for other services to start
            System.Threading.Thread.Sleep(15000);

            foreach (var arg in args)
            {
                // The comparison ignores case, so "DisableHardwareWatchdog" also matches.
                if (String.Compare(arg, "disableHardwareWatchdog", true) == 0)
                {
                    LogMessage("Disabling hardware watchdog based on input argument: " + arg, NLog.LogLevel.Info);
                    _watchdog._isHarwareWatchdogDisabled = true;
                }
            }

            _watchdog.Initialize();
            // A period of -1 makes the timer fire once after 1000 ms; timer_Tick re-arms it.
            _timer = new Timer(timer_Tick, null, 1000, -1);
        }

        private void timer_Tick(object state)
        {
            LogMessage("timer_Tick()", NLog.LogLevel.Trace);
            try
            {
                _watchdog.Run();
                LogMessage("_watchdog.Run() complete", NLog.LogLevel.Trace);
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown. An exception escaping a threading-timer
                // callback would end the process, and the tick would never re-arm.
                LogMessage("Exception caught inside Run(): " + exception.Message + " | Source: " + exception.Source + " | StackTrace: " + exception.StackTrace, NLog.LogLevel.Error);
            }

            // StopWatchdog disposes and nulls the timer under the same lock, so a tick that ends
            // after it re-arms nothing.
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Change(1000, -1);
                }
            }
        }

        protected override void OnStop()
        {
            LogMessage("Inside OnStop()", NLog.LogLevel.Info);
            StopWatchdog();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            StopWatchdog();
            LogMessage("Stopped watchdog service due to shutdown.", NLog.LogLevel.Info);
            base.OnShutdown();
        }

        protected override void OnSessionChange(SessionChangeDescription sessionChangeDescription)
        {
            if(sessionChangeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                LogMessage("Detected user logoff.", NLog.LogLevel.Info);
            }

            base.OnSessionChange(sessionChangeDescription);
        }

        private void StopWatchdog()
        {
            LogMessage("Inside StopWatchdog()", NLog.LogLevel.Info);
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
            // Runs after the timer is gone, so no new tick starts after the hardware watchdog is
            // closed.
            _watchdog.Close();
        }

        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
            // Service control custom commands are limited to 128 to 255, which includes the
            // default message ids 250 to 253.
            _watchdog.OnCustomMsg(command);
        }

        public void LogMessage(String message, NLog.LogLevel level)
        {
            _logger.Log(level, message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "CAREpoint Watchdog Service";
        }
    }
}

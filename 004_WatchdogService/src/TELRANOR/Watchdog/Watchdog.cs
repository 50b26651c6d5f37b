/*
 * Runs a per-tick state machine that keeps a hardware watchdog timer petted while the monitored
 * apps answer. When a monitored app stops answering, it raises a shutdown dialog over a named
 * pipe. It also reboots or shuts down Windows on numeric commands. Initialize opens the hardware,
 * seeds and reads registry values, may block further restarts, and creates the AppMonitor. Run and
 * OnCustomMsg both depend on that AppMonitor. The service calls Run about once a second, and the
 * constants named in seconds are counted in Run calls. Run and the command handlers share the
 * flags _isShutdownInitialized, _delayRebootCouter, _isShutDownDialogDisplayed and
 * _isWindowsShuttingDown.
 */
using System;
using System.Linq;

using WatchdogService;
namespace TELRANOR.Watchdog
{
    // class responsible for watchdog functionality
    internal class Watchdog
    {
        /// <summary>
        /// CheckForTooManyReboots trips only when the stored count is above this value. That means
        /// the fourth counted reboot within a week trips it.
        /// </summary>
        private const int MAX_REBOOT_COUNT = 3;
        /// <summary>
        /// Number of Run calls that DelayReboot waits before showing the shutdown dialog again.
        /// </summary>
        private const int DELAY_REBOOT_DURATION_IN_SECONDS = 60;
        /// <summary>
        /// Run posts the alive query whenever _timer is a multiple of this value, that is on ticks
        /// 5, 10, 15 and so on.
        /// </summary>
        private const int ALIVE_BROADCAST_INTERVAL_IN_SECONDS = 5; 
        /// <summary>
        /// While a shutdown is pending, Run does not pet the timer. DelayReboot pets it, and the
        /// dialog 60 ticks later pets it again, so 65 keeps the timer from expiring during one
        /// delay.
        /// </summary>
        private const int HARDWARE_WATCHDOG_TIMEOUT_IN_SECONDS = 65;

        /// <summary>
        /// Passed as the first parameter of the install message that PrepareForShutdown sends.
        /// </summary>
        private const uint INSTALL_CLOSE_APP = 0;
        
        /// <summary>
        /// When this is set, LogMessage also appends every entry here and scrolls to it.
        /// </summary>
        public System.Windows.Forms.ListView _logListView;

        /// <summary>
        /// Starts as true. While it is true, StartWatchdogTimer and PetWatchdogTimer return false
        /// without touching the hardware. StopWatchdogTimer ignores it.
        /// </summary>
        public bool _isHarwareWatchdogDisabled = true;
        /// <summary>
        /// Set by a successful Start and cleared by a successful Stop. PetWatchdogTimer uses it to
        /// choose between petting and starting.
        /// </summary>
        public bool _isHardwareWatchdogStarted;
        public bool _stopWatchdogIfThereAreNoMonitoredApps = true;

        // Registry overrides to the default message parameters used in this file
        private int _abortResetMsg = -1;
        /// <summary>
        /// If a value is missing from the registry, -1 stays here, and OnCustomMsg then matches
        /// that command only against -1.
        /// </summary>
        private int _resetCarepointMsg = -1;
        private int _resetNowMsg = -1;
        private int _shutdownCarepointMsg = -1;
        /// <summary>
        /// Replaced from the registry by LoadLastRebootInfo, and by each counted reboot.
        /// </summary>
        private DateTime _lastRebootTime = System.DateTime.Now;
        
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("Watchdog");

        /// <summary>
        /// Created in Initialize. Run and OnCustomMsg dereference it, so Initialize has to be
        /// called first.
        /// </summary>
        private AppMonitor _appMonitor;
        /// <summary>
        /// Advances once per Run and is used only for the alive-broadcast interval.
        /// </summary>
        private int _timer;
        /// <summary>
        /// Keeps DisplayShutDownDialog from resending the dialog on every tick.
        /// </summary>
        private bool _isShutDownDialogDisplayed;
        /// <summary>
        /// Loaded from the registry and incremented only by ResetNowMsg. It is reset after a week
        /// without reboots or when the limit trips.
        /// </summary>
        private int _rebootCount;
        /// <summary>
        /// Once set, Run returns early for the rest of the process. No code clears it.
        /// </summary>
        private bool _tooManyReboots;
        /// <summary>
        /// True from the moment a hung monitored app triggers the dialog until every app answers
        /// again. While it is true, Run neither pets the timer nor runs restart batch files.
        /// </summary>
        private bool _isShutdownInitialized;
        /// <summary>
        /// Remaining Run calls of a reboot delay. Zero means no delay is active.
        /// </summary>
        private int _delayRebootCouter;
        /// <summary>
        /// Set by PrepareForShutdown so that later ticks take no further action.
        /// </summary>
        private bool _isWindowsShuttingDown;


        private IWatchdog _hardwareWatchdog = new HardwareWatchdog();
        private ServerPipe _pipe = new ServerPipe();


        #region public methods
        /// <summary>
        /// The order matters. The hardware is opened before CheckForTooManyReboots, which may stop
        /// it. CreateRegistryKeys runs before the loads so that the defaults exist.
        /// LoadLastRebootInfo fills _rebootCount before the check reads it.
        /// </summary>
        public void Initialize()
        {
            LogMessage("--------------------------------------------------------------------", NLog.LogLevel.Info);
            LogMessage("Watchdog started.", NLog.LogLevel.Info);

            OpenHardwareWatchdog();

            CreateRegistryKeys();
            LoadMessageIds();
            LoadLastRebootInfo();
            CheckForTooManyReboots();

            _appMonitor = new AppMonitor();


            LogVersion();
        }

        public bool OpenHardwareWatchdog()
        {
            string error;
            // The error text is only logged; callers get just the true or false.
            bool result = _hardwareWatchdog.Open(out error);
            if (result)
            {
                LogMessage("Hardware watchdog opened.", NLog.LogLevel.Info);
            }
            else
            {
                LogMessage("Error opening hardware watchdog (" + error + ").", NLog.LogLevel.Error);
            }
            return result;
        }

        public bool CloseHardwareWatchdog()
        {
            // The service calls this through Close when it stops.
            bool result = _hardwareWatchdog.Close();
            if (result)
            {
                LogMessage("Hardware watchdog closed.", NLog.LogLevel.Info);
            }
            else
            {
                LogMessage("Error closing hardware watchdog.", NLog.LogLevel.Info);
            }
            return result;
        }

        public bool StartWatchdogTimer()
        {
            return StartWatchdogTimer(HARDWARE_WATCHDOG_TIMEOUT_IN_SECONDS);
        }

        public bool StartWatchdogTimer(int timeout)
        {
            if (_isHarwareWatchdogDisabled)
                return false;

            // On success it marks the timer as started. After that, PetWatchdogTimer pets the
            // timer instead of starting it again.
            if (_hardwareWatchdog.Start(timeout))
            {
                _isHardwareWatchdogStarted = true;
                LogMessage("Started hardware watchdog, with " + timeout.ToString() + " second timeout.", NLog.LogLevel.Info);
                return true;
            }
            else
            {
                LogMessage("Error starting hardware watchdog.", NLog.LogLevel.Error);
                return false;
            }
        }

        public bool StopWatchdogTimer()
        {
            // The hardware Stop is called even if the timer was never started; the flag is cleared
            // only on success.
            if (_hardwareWatchdog.Stop())
            {
                _isHardwareWatchdogStarted = false;
                LogMessage("Stopped hardware watchdog.", NLog.LogLevel.Info);
                return true;
            }
            else
            {
                LogMessage("Error stopping hardware watchdog.", NLog.LogLevel.Error);
                return false;
            }
        }

        public bool PetWatchdogTimer()
        {
            if (_isHarwareWatchdogDisabled)
                return false;

            bool result = false;
            // After startup or a stop, the first pet arms the timer with the 65-second timeout
            // instead of petting it.
            if (_isHardwareWatchdogStarted)
            {
                result = _hardwareWatchdog.Pet();
                if (result)
                {
                    LogMessage("Petted watchdog timer.", NLog.LogLevel.Trace);
                }
                else
                {
                    LogMessage("Error petting watchdog timer.", NLog.LogLevel.Error);
                }
            }
            else
            {
                result = StartWatchdogTimer();
            }
            return result;
        }

        public bool Close()
        {
            return CloseHardwareWatchdog();
        }

        /// <summary>
        /// A reboot after more than seven quiet days records 1, because the old count is dropped.
        /// For example, a count of 3 with the last reboot 8 days ago becomes 1, while 3 with the
        /// last reboot 2 days ago becomes 4. The next Initialize treats 4 as too many. The time and
        /// the count are saved only if the registry key exists.
        /// </summary>
        private void IncrementRebootCounter()
        {
            // check if it has been a week since the last reboot
            if (WasLastRebootOverAWeekAgo())
            {
                _rebootCount = 0;
            }

            UpdateLastRebootTime(System.DateTime.Now);

            _rebootCount++;
            
            LogMessage("Incremented reboot counter to " + _rebootCount.ToString() + ".", NLog.LogLevel.Info);
            
            SaveRebootCount();
        }

        private bool WasLastRebootOverAWeekAgo()
        {
            // The comparison is strict, so exactly seven days does not reset the count.
            if (System.DateTime.Now - _lastRebootTime > TimeSpan.FromDays(7))
            {
                return true;
            }
            return false;
        }

        private void UpdateLastRebootTime(DateTime newRebootTime)
        {
            _lastRebootTime = newRebootTime;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY, true);
            if (key != null)
            {
                // Stored with DateTime.ToString and read back with DateTime.Parse, so both depend
                // on the current culture's date format.
                key.SetValue("Last Reboot Time", _lastRebootTime.ToString(), Microsoft.Win32.RegistryValueKind.String);
                key.Close();
            }
        }

        /// <summary>
        /// Runs only from Initialize. It stops the hardware timer, and it resets and saves the
        /// count so that the next service start begins from 0. Run then stays idle because
        /// _tooManyReboots is set.
        /// </summary>
        private void CheckForTooManyReboots()
        {
            if (_rebootCount > MAX_REBOOT_COUNT)
            {
                LogMessage("Exceeded maximum allowable reboot count (" + MAX_REBOOT_COUNT.ToString() + ").", NLog.LogLevel.Info);
                _tooManyReboots = true;
                StopWatchdogTimer();
                _rebootCount = 0;
                SaveRebootCount();
                // Error notification
                DisplayCallGdDialog();
            }
        }

        public void DisplayCallGdDialog()
        {
            LogMessage("Displaying CallGD dialog.", NLog.LogLevel.Info);
            // Both parameter bytes are unused for this message type and are sent as 0.
            _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.DisplayCallGdDialog, 0, 0));
        }

        private void SaveRebootCount()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY, true);
            if (key != null)
            {
                key.SetValue("Reboot Count", _rebootCount, Microsoft.Win32.RegistryValueKind.DWord);
                key.Close();
            }
        }

        /// <summary>
        /// Opens the key for writing and adds only the values that are missing, so existing
        /// settings and counts are kept. If the key itself is missing, nothing is created and the
        /// loads fall back to their defaults.
        /// </summary>
        private void CreateRegistryKeys()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY, true);
            if (key != null)
            {
                string[] valueNames = key.GetValueNames();
                if (Array.Exists(valueNames, (valueName) => { return valueName == "Last Reboot Time"; }) == false)
                {
                    key.SetValue("Last Reboot Time", System.DateTime.Now.ToString(), Microsoft.Win32.RegistryValueKind.String);
                }
                if (Array.Exists(valueNames, (valueName) => { return valueName == "Reboot Count"; }) == false)
                {
                    key.SetValue("Reboot Count", 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
                if (Array.Exists(valueNames, (valueName) => { return valueName == "AbortResetMsg"; }) == false)
                {
                    // The command-number defaults 250 to 253 seed the values that LoadMessageIds
                    // reads into the four message fields.
                    key.SetValue("AbortResetMsg", 250, Microsoft.Win32.RegistryValueKind.DWord);
                }
                if (Array.Exists(valueNames, (valueName) => { return valueName == "ResetNowMsg"; }) == false)
                {
                    key.SetValue("ResetNowMsg", 251, Microsoft.Win32.RegistryValueKind.DWord);
                }
                if (Array.Exists(valueNames, (valueName) => { return valueName == "ResetCarepointMsg"; }) == false)
                {
                    key.SetValue("ResetCarepointMsg", 252, Microsoft.Win32.RegistryValueKind.DWord);
                }
                if (Array.Exists(valueNames, (valueName) => { return valueName == "ShutdownCarepointMsg"; }) == false)
                {
                    key.SetValue("ShutdownCarepointMsg", 253, Microsoft.Win32.RegistryValueKind.DWord);
                }
                key.Close();
            }
        }

        public void Run()
        {
            LogMessage("Inside Run()", NLog.LogLevel.Trace);

            // The counters advance before the early return, so the delay countdown and the app
            // timers keep running even after too many reboots or during a shutdown.
            _timer++;

            DecrementDelayRebootCounter();

            _appMonitor.IncrementTimer();

            if (_tooManyReboots || _isWindowsShuttingDown)
            {
                return;
            }

            // This check counts every app, not only monitored ones, as IsAnyAppNotResponding does.
            // A pending dialog or delay is cancelled only when no app at all is hung.
            if (_isShutdownInitialized || _delayRebootCouter > 0)
            {
                if (!IsAnyAppNotResponding())
                {
                    LogMessage("All apps are responding now - aborting reboot.", NLog.LogLevel.Info);
                    _delayRebootCouter = 0;
                    _isShutdownInitialized = false;
                    // The next app that stops responding gets the dialog again.
                    _isShutDownDialogDisplayed = false;
                }
            }
            if (_timer % ALIVE_BROADCAST_INTERVAL_IN_SECONDS == 0)
            {
                PostAliveQueryMessage();
            }
            if (IsAnyAppMonitored())
            {
                if (!_isShutdownInitialized)
                {
                    // Apps that have a restart batch file are handed to it before the shutdown
                    // check below runs.
                    RunRestartBatchFilesForUnrespondingApps();

                    // A busy app of any kind suppresses the shutdown, and control falls through to
                    // petting the timer.
                    if (IsAnyMonitoredAppNotResponding() && !IsAnyAppBusy())
                    {
                        _isShutdownInitialized = true;
                        LogMessage("Initializing shutdown because the following apps are not responding:", NLog.LogLevel.Info);
                        LogNotRespondingApps();
                        DisplayShutDownDialog();
                    }
                    else //this is the code path where we pet the watchdog (tick).
                    {
                        PetWatchdogTimer();
                    }
                }
            }
            else
            {
                // Stops the timer only once; after that, the started flag is false.
                if (_isHardwareWatchdogStarted && _stopWatchdogIfThereAreNoMonitoredApps)
                {
                    LogMessage("Stopping watchdog, because there are no apps being monitored.", NLog.LogLevel.Info);
                    StopWatchdogTimer();
                }
            }
        }

        private void RunRestartBatchFilesForUnrespondingApps()
        {
            foreach (App app in _appMonitor.Apps)
            {
                // An app qualifies only if it is monitored, not responding and not busy, which
                // matches the condition the shutdown check uses.
                if (app.IsMonitored() && app.IsResponding() == false && app.IsBusy() == false)
                {
                    var restartBatchFilePath = Defs.GetRestartBatchFilePathFromAppId(app._id);
                    if (System.IO.File.Exists(restartBatchFilePath))
                    {
                        LogMessage(string.Format("Will run the following batch file, instead of restarting PC: {0}", restartBatchFilePath), NLog.LogLevel.Info);
                        // Monitoring stops before the pipe message is sent, so the same app does
                        // not trigger the batch file again on later ticks.
                        app.StopMonitoring();
                        PostRestartAppMessage(app._id);
                    }
                }
            }
        }

        private void PostRestartAppMessage(int appId)
        {
            // The app id is cast to a byte, so only its low eight bits are sent.
            _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.RunRestartBatchFile, (byte)appId, 0));
        }

        void PostAliveQueryMessage()
        {
            _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.UwmWdiAliveQueryMsg, 0, 0));
        }

        private void LogNotRespondingApps()
        {
            string[] appNames = _appMonitor.GetNotRespondingAppNames().ToArray();
            foreach (string appName in appNames)
            {
                LogMessage(appName + " is not responding", NLog.LogLevel.Info);
            }
        }

        /// <summary>
        /// The dialog is shown again exactly on the tick where the counter drops from 1 to 0. For
        /// example, DelayReboot sets 60, and the 60th Run call after it shows the dialog.
        /// </summary>
        private void DecrementDelayRebootCounter()
        {
            if (_delayRebootCouter > 0)
            {
                _delayRebootCouter--;
                if (_delayRebootCouter == 0)
                {
                    LogMessage("Delay reboot counter ran out.", NLog.LogLevel.Info);
                    DisplayShutDownDialog();
                }
            }
        }

        /// <summary>
        /// The timer is petted on every call, including calls where the dialog is already showing.
        /// </summary>
        public void DisplayShutDownDialog()
        {
            PetWatchdogTimer();
            // The flag keeps repeated ticks from resending the dialog until DelayReboot, or an
            // aborted reboot, clears it.
            if (!_isShutDownDialogDisplayed)
            {
                LogMessage("Displaying ShutDown dialog.", NLog.LogLevel.Info);
                _isShutDownDialogDisplayed = true;
                _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.DisplayShutDownDialog, 0, 0));
            }
        }
        #endregion

        #region private methods

        private bool IsAnyAppMonitored()
        {
            return _appMonitor.IsAnyAppMonitored();
        }

        private bool IsAnyAppNotResponding()
        {
            return _appMonitor.IsAnyAppNotResponding();
        }

        private bool IsAnyMonitoredAppNotResponding()
        {
            return _appMonitor.IsAnyMonitoredAppNotResponding();
        }

        private bool IsAnyAppBusy()
        {
            return _appMonitor.IsAnyAppBusy();
        }

        /// <summary>
        /// Opened read-only. Missing values give -1, and a value that is not a DWORD makes the int
        /// cast throw.
        /// </summary>
        private void LoadMessageIds()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY);
            if (key != null)
            {
                _abortResetMsg = (int)key.GetValue("AbortResetMsg", -1);
                _resetCarepointMsg = (int)key.GetValue("ResetCarepointMsg", -1);
                _resetNowMsg = (int)key.GetValue("ResetNowMsg", -1);
                _shutdownCarepointMsg = (int)key.GetValue("ShutdownCarepointMsg", -1);
                key.Close();
            }
        }

        private void LoadLastRebootInfo()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            key = key.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY);
            if (key != null)
            {
                // A missing time defaults to now, so a fresh install does not reset the count on
                // its first reboot.
                string lastRebootTime = (string)key.GetValue("Last Reboot Time", System.DateTime.Now.ToString());
                _lastRebootTime = System.DateTime.Parse(lastRebootTime);
                _rebootCount = (int)key.GetValue("Reboot Count", 0);
                LogMessage("Reboot count during last week: " + _rebootCount.ToString() + ".", NLog.LogLevel.Info);
                key.Close();
            }
        }

        /// <summary>
        /// App messages are checked first, so an id that AppMonitor claims never reaches the
        /// registry-configured commands. Ids that match nothing are ignored. ResetNowMsg counts
        /// toward the reboot limit, while ResetCarepointMsg reboots without counting.
        /// </summary>
        public void OnCustomMsg(int msgId)
        {
            int appId = -1;
            Defs.MsgType msgType = Defs.MsgType.Undefined;

            if (_appMonitor.IsAppMsg(msgId, out appId, out msgType))
            {
                LogMessage("Received app message (" + msgId + ") from " + _appMonitor.GetAppName(appId) + " (appId = " + appId.ToString() + ").", NLog.LogLevel.Trace);
                ExecuteAppMsg(appId, msgType);
            }
            else
            {
                if (msgId == _abortResetMsg)
                {
                    LogMessage("Received AbortResetMsg command.", NLog.LogLevel.Info);
                    DelayReboot();
                }
                else if (msgId == _resetNowMsg)
                {
                    LogMessage("Received ResetNowMsg command.", NLog.LogLevel.Info);
                    IncrementRebootCounter();
                    Reboot();
                }
                else if (msgId == _resetCarepointMsg)
                {
                    LogMessage("Received ResetCarepointMsg command.", NLog.LogLevel.Info);
                    Reboot();
                }
                else if (msgId == _shutdownCarepointMsg)
                {
                    LogMessage("Received ShutdownCarepointMsg command.", NLog.LogLevel.Info);
                    Shutdown();
                }
            }
        }

        private void ExecuteAppMsg(int appId, Defs.MsgType msgType)
        {
            // The switch has no default case, so other message types change no state but are still
            // forwarded by UpdateStatus.
            switch (msgType)
            {
                case Defs.MsgType.StartMonitoring:
                    LogMessage("Start monitoring " + _appMonitor.GetAppName(appId) + ".", NLog.LogLevel.Info);
                    _appMonitor.StartMonitoringApp(appId);
                    break;
                case Defs.MsgType.StopMonitoring:
                    LogMessage("Stop monitoring " + _appMonitor.GetAppName(appId) + ".", NLog.LogLevel.Info);
                    _appMonitor.StopMonitoringApp(appId);
                    break;
                case Defs.MsgType.AcknowledgeAndBusy:
                    HandleAcknowledge(appId, true);
                    break;
                case Defs.MsgType.AcknowledgeAndNotBusy:
                    HandleAcknowledge(appId, false);
                    break;
            }
            UpdateStatus(appId, msgType);
        }


        private void UpdateStatus(int appId, Defs.MsgType msgType)
        {
            // Both the app id and the message type are truncated to a byte for the pipe.
            _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.UpdateStatus, (byte)appId, (byte)msgType));
        }

        private void HandleAcknowledge(int appId, bool isAppBusy)
        {
            string message = _appMonitor.GetAppName(appId) + " has acknowledged";
            if (isAppBusy)
            {
                message += " and is busy";
            }
            message += ".";
            LogMessage(message, NLog.LogLevel.Trace);

            bool wasAlreadyRunning = true;
            // Because the parameter is out, AppAcknowledged must assign wasAlreadyRunning, so its
            // initial true value has no effect.
            _appMonitor.AppAcknowledged(appId, isAppBusy, out wasAlreadyRunning);
            if (wasAlreadyRunning == false)
            {
                LogMessage("Started monitoring " + _appMonitor.GetAppName(appId) + " (it was running before watchdog service started).", NLog.LogLevel.Info);
            }
        }

        /// <summary>
        /// _isShutdownInitialized is left set, so Run still does not pet the timer during the
        /// delay. Clearing the dialog flag lets the dialog reappear when the countdown ends. If
        /// apps recover, Run cancels the delay.
        /// </summary>
        private void DelayReboot()
        {
            LogMessage("Delaying reboot by " + DELAY_REBOOT_DURATION_IN_SECONDS.ToString() + " seconds.", NLog.LogLevel.Info);
            PetWatchdogTimer();
            _isShutDownDialogDisplayed = false;
            _delayRebootCouter = DELAY_REBOOT_DURATION_IN_SECONDS;
        }

        private void Shutdown()
        {
            LogMessage("Shutting down.", NLog.LogLevel.Info);
            PrepareForShutdown();
            // /s shuts Windows down after a 10-second countdown.
            System.Diagnostics.Process.Start("shutdown", "/s /t 10");
        }

        private void Reboot()
        {
            LogMessage("Rebooting.", NLog.LogLevel.Info);
            PrepareForShutdown();
            // /r restarts Windows after a 10-second countdown.
            System.Diagnostics.Process.Start("shutdown", "/r /t 10");
        }

        private void PrepareForShutdown()
        {
            // The flag is set first so that Run ticks during the 10-second countdown do nothing.
            // The hardware timer is stopped so it does not expire while Windows is going down.
            _isWindowsShuttingDown = true;
            StopWatchdogTimer();
            _pipe.Send(new PipeMessage((byte)Defs.PipeMsgType.UwmGdInstallMsg, (byte)INSTALL_CLOSE_APP, 0));
            StopFirebirdService();
        }

        private void StopFirebirdService()
        {
            LogMessage("Stopping Firebird Service", NLog.LogLevel.Info);

            // Waits at most three seconds; the reboot command is issued whether or not the service
            // has stopped, is missing or cannot be stopped.
            try
            {
                using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("FirebirdGuardianDefaultInstance"))
                {
                    if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        TimeSpan tsTimeout = TimeSpan.FromSeconds(3);
                        service.Stop();
                        // If the service does not reach Stopped within 3 seconds, WaitForStatus
                        // throws a timeout exception, which is caught and logged below.
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, tsTimeout);
                    }
                }
            }
            catch (Exception exception)
            {
                LogMessage("Error stopping Firebird Service (" + exception.Message + ").", NLog.LogLevel.Error);
            }
        }

        private void LogVersion()
        {
            string version;
            // Reports the running assembly's four-part version.
            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            LogMessage("Version: " + version, NLog.LogLevel.Info);
        }

        public void LogMessage(String message, NLog.LogLevel level)
        {
            _logger.Log(level, message);

            if (_logListView != null)
            {
                _logListView.Items.Add(new System.Windows.Forms.ListViewItem(new String[] { DateTime.Now.ToLongTimeString(), message }));
                // Scrolls so that the entry just added is visible.
                _logListView.EnsureVisible(_logListView.Items.Count - 1);
            }
        }

        #endregion
    }
}

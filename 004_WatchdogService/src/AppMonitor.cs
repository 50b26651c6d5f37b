/*
 * Tracks up to 20 monitored applications, each read at construction from a registry subkey named
 * by a shared prefix plus its index 0 to 19. The caller drives time by calling IncrementTimer once
 * per tick. Each App counts ticks, and while monitored it marks itself not responding when the
 * count reaches its QueryFrequency, unless an acknowledgement has reset the count first. IsAppMsg
 * maps an incoming message id to an app id and a message type, which the caller passes on to
 * StartMonitoringApp, StopMonitoringApp or AppAcknowledged. The IsAny queries and
 * GetNotRespondingAppNames summarize the list.
 */
using System.Collections.Generic;
using Microsoft.Win32;


///////////////////////////////////////////////////////////////////////////////
//
// CLASS: App
//
///////////////////////////////////////////////////////////////////////////////

class App
{
    /// <summary>
    /// Index of the registry subkey this app was read from; GetAppById searches by it and IsAppMsg
    /// reports it.
    /// </summary>
    public int _id;

    /// <summary>
    /// Full path as stored in the registry: GetAppName reduces it to the file name, but
    /// GetNotRespondingAppNames returns it whole.
    /// </summary>
    public string _exectutable;
    public int _delayInSeconds;
    /// <summary>
    /// Number of IncrementTimer ticks allowed between acknowledgements before a monitored app is
    /// marked not responding; StartMonitoringApp reloads it from the registry.
    /// </summary>
    public int _queryFrequency;

    /// <summary>
    /// IsAppMsg compares incoming ids with these values; a value missing from the registry defaults
    /// to 0.
    /// </summary>
    public int _startMonitoringMsg;
    public int _stoptMonitoringMsg;
    public int _ackResetEnMsg;
    public int _ackResetDisMsg;
    public int _reservedMsg1;
    public int _reservedMsg2;

    public string _monitoringObjectName;
    public string _defaultDirectory;
    public string _parameters;
    public string _startState;

    // Private vars
    private bool _isMonitored = false;
    /// <summary>
    /// Starts true and is cleared only by IncrementTimer on a timeout. Only StartMonitoring sets it
    /// back, so an acknowledgement from an app that is already monitored does not clear a timeout.
    /// </summary>
    private bool _isResponding = true;
    private bool _isBusy = false;
    private int _timer = 0;


    ///////////////////////////////////////////////////////////////////////////
    //
    // Constructor
    //
    ///////////////////////////////////////////////////////////////////////////

    public App() { }


    //-------------------------------------------------------------------------
    //
    //  Timer controls
    //
    //-------------------------------------------------------------------------

    public void IncrementTimer() 
    {
        // Counts even while unmonitored, but the timeout fires only while monitored. Example: with
        // _queryFrequency 5 and no acknowledgement, the fifth call after the last reset sets
        // _timer to 0 and _isResponding to false. A _queryFrequency of 0 or less trips on the
        // first monitored tick.
        _timer++;

        if (_isMonitored && _timer >= _queryFrequency)
        {
            _timer = 0;
            _isResponding = false;
        }
    }


    /// <summary>
    /// Clears any earlier timeout and restarts the count, so the app gets a full _queryFrequency
    /// ticks before it can time out again.
    /// </summary>
    public void StartMonitoring()
    {
        _isMonitored = true;
        _isResponding = true;
        _timer = 0;
    }


    /// <summary>
    /// Leaves _isResponding and _isBusy as they are, so a stopped app that timed out still counts
    /// in IsAnyAppNotResponding and GetNotRespondingAppNames.
    /// </summary>
    public void StopMonitoring()
    {
        _isMonitored = false;
    }


    public bool IsMonitored()
    {
        return _isMonitored;
    }


    /// <summary>
    /// Postpones the timeout but does not restore _isResponding.
    /// </summary>
    public void ResetTimer()
    {
        _timer = 0;
    }


    //-------------------------------------------------------------------------
    //
    //  Busy handling
    //
    //-------------------------------------------------------------------------

    public void SetBusy(bool isBusy)
    {
        _isBusy = isBusy;
    }


    public bool IsBusy()
    {
        return _isBusy;
    }


    //-------------------------------------------------------------------------
    //
    //  Helper
    //
    //-------------------------------------------------------------------------

    public bool IsResponding()
    {
        return _isResponding;
    }


    public string GetAppName()
    {
        return System.IO.Path.GetFileName(_exectutable);
    }
}
///////////////////////////////////////////////////////////////////////////////
//
// CLASS: AppMonitor
//
///////////////////////////////////////////////////////////////////////////////

class AppMonitor
{
    public List<App> Apps
    {
        get { return _apps; }
        set { _apps = value; }
    }


#region Private vars

    /// <summary>
    /// Subkeys are probed for indexes 0 to 19, and a gap in the numbering is skipped.
    /// </summary>
    private const int MAX_APP_COUNT = 20;
    private const int ALIVE_BROADCAST_INTERVAL = 5;

    private List<App> _apps = new List<App>();

    private int _timer = 0;

#endregion


///////////////////////////////////////////////////////////////////////////
//
// Constructor
//
///////////////////////////////////////////////////////////////////////////

    public AppMonitor()
    {
        LoadApps();
    }





#region Load apps from registry

    private void LoadApps()
    {
        for (int i = 0; i < MAX_APP_COUNT; ++i)
        {
            RegistryKey _rkLocalMachine = Registry.LocalMachine;
            // OpenSubKey returns null when the subkey does not exist, which skips that index.
            _rkLocalMachine = _rkLocalMachine.OpenSubKey(Defs.APP_PARAMETERS_KEY + i.ToString());

            if (_rkLocalMachine != null)
            {
                App _app = new App();

                _app._id = i;
                // Each value falls back to its default when absent. A value stored with a
                // different registry type than the cast expects makes the cast throw
                // InvalidCastException.
                _app._exectutable = (string)_rkLocalMachine.GetValue("Executable", "");
                _app._delayInSeconds = (int)_rkLocalMachine.GetValue("DelayInSeconds", 0);
                _app._queryFrequency = (int)_rkLocalMachine.GetValue("QueryFrequency", 0);
                _app._startMonitoringMsg = (int)_rkLocalMachine.GetValue("StartMonitoringMsg", 0);
                _app._stoptMonitoringMsg = (int)_rkLocalMachine.GetValue("StopMonitoringMsg", 0);
                _app._ackResetEnMsg = (int)_rkLocalMachine.GetValue("AckResetEnMsg", 0);
                _app._ackResetDisMsg = (int)_rkLocalMachine.GetValue("AckResetDisMsg", 0);
                _app._reservedMsg1 = (int)_rkLocalMachine.GetValue("ReservedMsg1", 0);
                _app._reservedMsg2 = (int)_rkLocalMachine.GetValue("ReservedMsg2", 0);
                _app._monitoringObjectName = (string)_rkLocalMachine.GetValue("MonitoringObjectName", "");
                _app._defaultDirectory = (string)_rkLocalMachine.GetValue("DefaultDirectory", "");
                _app._parameters = (string)_rkLocalMachine.GetValue("Parameters", "");
                _app._startState = (string)_rkLocalMachine.GetValue("StartState", "");

                // Apps are added in index order, and this order decides which app IsAppMsg matches
                // first.
                _apps.Add(_app);  
                _rkLocalMachine.Close();
            }
        }
    }

#endregion




#region Managing app states, timer and timeouts

    public void IncrementTimer()
    {
        _timer++;

        foreach (App _app in _apps)
        {
            _app.IncrementTimer();
        }
    }


    public void StartMonitoringApp(int appId)
    {
        App _app = GetAppById(appId);

        if (_app != null)
        {
            // Re-reading QueryFrequency here lets a changed registry value take effect at each
            // start. A missing subkey yields 0, which times out on the first monitored tick.
            _app._queryFrequency = GetQueryFrequencyFromRegistry(appId);
            _app.StartMonitoring();
        }
    }


    public void StopMonitoringApp(int appId)
    {
        App _app = GetAppById(appId);

        if (_app != null)
        {
            _app.StopMonitoring();
        }
    }


    public void AppAcknowledged(int appId, bool isBusy, out bool wasAppMonitored)
    {
        App _app = GetAppById(appId);

        // Stays true when no app has this id, so false is reported only for a known app that was
        // not being monitored.
        wasAppMonitored = true;

        if (_app != null)
        {
            if (!_app.IsMonitored())
            {
                wasAppMonitored = false;
                // An acknowledgement from an unmonitored app starts its monitoring, which also
                // restores _isResponding.
                _app.StartMonitoring();
            }

            _app.ResetTimer();
            _app.SetBusy(isBusy);
        }
    }


    //----------------------------------------------------------------------
    //
    //  Helper methods
    //
    //----------------------------------------------------------------------

    public bool IsAnyAppMonitored()
    {
        foreach (App _app in _apps)
        {
            if (_app.IsMonitored())
            {
                return true;
            }
        }

        return false;
    }


    public bool IsAnyAppBusy()
    {
        foreach (App _app in _apps)
        {
            if (_app.IsBusy())
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Includes stopped apps, because StopMonitoring keeps a timed-out state;
    /// IsAnyMonitoredAppNotResponding below leaves them out.
    /// </summary>
    public bool IsAnyAppNotResponding()
    {
        foreach (App _app in _apps)
        {
            if (!_app.IsResponding())
            {
                return true;
            }
        }

        return false;
    }


    public bool IsAnyMonitoredAppNotResponding()
    {
        foreach (App _app in _apps)
        {
            if (_app.IsMonitored() && !_app.IsResponding())
            {
                return true;
            }
        }

        return false;
    }


    public List<string> GetNotRespondingAppNames()
    {
        List<string> _appNames = new List<string>();

        foreach (App _app in _apps)
        {
            if (!_app.IsResponding())
            {
                _appNames.Add(_app._exectutable);
            }
        }

        return _appNames;
    }

#endregion





#region Apps msgs handling

    /// <summary>
    /// Apps are tried in list order. Within one app the checks run start, stop, _ackResetDisMsg,
    /// then _ackResetEnMsg, and the first match returns that app's id. With no match the method
    /// returns false, appId -1 and Undefined. Because unset message values default to 0, a msgId of
    /// 0 matches an app whose message values are missing.
    /// </summary>
    public bool IsAppMsg(int msgId, out int appId, out Defs.MsgType msgType)
    {
        appId = -1;
        msgType = Defs.MsgType.Undefined;
        
        foreach (App _app in _apps)
        {
            if (msgId == _app._startMonitoringMsg)
            {
                msgType = Defs.MsgType.StartMonitoring;
            }
            else if (msgId == _app._stoptMonitoringMsg)
            {
                msgType = Defs.MsgType.StopMonitoring;
            }
            else if (msgId == _app._ackResetDisMsg)
            {
                // _ackResetDisMsg maps to AcknowledgeAndBusy and _ackResetEnMsg to
                // AcknowledgeAndNotBusy.
                msgType = Defs.MsgType.AcknowledgeAndBusy;
            }
            else if (msgId == _app._ackResetEnMsg)
            {
                msgType = Defs.MsgType.AcknowledgeAndNotBusy;
            }

            if (msgType != Defs.MsgType.Undefined)
            {
                appId = _app._id;
                return true;
            }
        }

        return false;
    }




    int GetQueryFrequencyFromRegistry(int appId)
    {
        int _queryFrequency = 0;
        
        RegistryKey _rkLocalMachine = Registry.LocalMachine;
        _rkLocalMachine = _rkLocalMachine.OpenSubKey(Defs.APP_PARAMETERS_KEY + appId.ToString());

        if (_rkLocalMachine != null)
        {
            _queryFrequency = (int)_rkLocalMachine.GetValue("QueryFrequency", 0);
            _rkLocalMachine.Close();
        }

        return _queryFrequency;
    }


    App GetAppById(int appId)
    {
        // Returns the first app with this id, or null when there is none; every caller checks for
        // null.
        return _apps.Find(delegate(App app) { return app._id == appId; });
    }


    public string GetAppName(int appId)
    {
        App _app = GetAppById(appId);

        if (_app != null)
        {
            return _app.GetAppName();
        }
        else
        {
            // Unknown ids get this fixed placeholder instead of null.
            return "???";
        }
    }

#endregion
}

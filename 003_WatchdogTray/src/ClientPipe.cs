using System;
using System.IO.Pipes;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

class ClientPipe
{
    /// <summary>
    /// Registered window message names. Every process that calls RegisterWindowMessage with the
    /// same string gets the same message id, so these strings must match the monitored applications
    /// exactly.
    /// </summary>
    const string APP_START_MSG      = "APP_START_MSG-{857A1AB1-50E3-11d7-B030-00608CF3BB8F}";
    const string GD_INSTALL_MSG     = "GD_INSTALL_MSG-{857A1AB1-50E3-11d7-B030-00608CF3BB8F}";
    const string ALIVE_QUERY_MSG    = "ALIVE_QUERY_MSG-{857A1AB1-50E3-11d7-B030-00608CF3BB8F}";

    /// <summary>
    /// Resolved once, when the class is first used. MainForm.WndProc compares incoming messages
    /// against these ids.
    /// </summary>
    public static uint      UWM_WDI_APP_START_MSG  = RegisterWindowMessage(APP_START_MSG);
    public static uint      UWM_GD_INSTALL_MSG     = RegisterWindowMessage(GD_INSTALL_MSG);
    public static uint      UWM_WDI_ALIVE_QUERY_MSG= RegisterWindowMessage(ALIVE_QUERY_MSG);

    /// <summary>
    /// HWND_BROADCAST as a handle value: PostMessage to it reaches every top-level window,
    /// including this form's own.
    /// </summary>
    public const int        HWND_BROADCAST      = 0xFFFF;
    /// <summary>
    /// wParam value in a GD install message that asks receivers to close.
    /// </summary>
    public const int        INSTALL_CLOSE_APP  = 0;


    NamedPipeClientStream   _pipeClient;
    bool                    _isConnecting;
    bool                    _isExiting;

    Thread                  _connectThread;
    Thread                  _readThread;

    public Action<Defs.StatusCodes> _updateStatusFunction;
    public event Action OnGdInstallMessage;

    //
    // Non-blocking creation, starts receiving in a new thread
    //
    public ClientPipe()
    {
        // Read-only client end of the service's pipe. The constructor returns at once and a
        // background thread keeps retrying the connection, so the form can be built before the
        // service exists.
        _pipeClient = new NamedPipeClientStream(".", "serviceToTrayPipe", PipeDirection.In, PipeOptions.Asynchronous);

        Connect(true);
    }

    //
    // Connect to the named pipe. If asynchronous, a new thread is 
    // created and connection is attempted indefinitely until connected.
    // Otherwise, return immediately.
    //
    void Connect(bool asynchronous)
    {
        // Guards against a second connect loop while one is running. The flag is set here, before
        // the loop's thread starts, so a Connect right after this one starts no second loop.
        if (!_isConnecting)
        {
            _isConnecting = true;
            if (asynchronous)
            {
                _connectThread = new Thread(ConnectThread);
                _connectThread.IsBackground = true;
                _connectThread.Start();
            }
            else
            {
                ConnectThread();
            }
        }
    }
    //
    // Try to connect forever once in this thread.
    //
    void ConnectThread()
    {
        // Keeps retrying until connected or until Close sets _isExiting. Timeouts and IO errors
        // mean the server is not listening yet; every failed attempt waits and is retried.
        while (!_isExiting)
        {
            try
            {
                // Waits at most 1000 ms for the server, then sleeps 1000 ms, giving about one
                // attempt every two seconds.
                _pipeClient.Connect(1000);
                break;
            }
            catch (System.Exception)
            {
                //
                // Server may not yet be started, or the attempt failed otherwise: try again
                // 
                Thread.Sleep(1000);
            }
        }

        _isConnecting = false;
    }

    //
    // Start receive thread
    //
    public void StartReceiving()
    {
        _readThread = new Thread(ReadThread);
        _readThread.IsBackground = true;
        _readThread.Start();
    }

    public void Close()
    {
        _isExiting = true;
        _pipeClient.Close();
    }

    //
    // receive thread
    //
    void ReadThread()
    {
        // Every message is exactly three bytes: message type, application id, parameter.
        byte[] message = new byte[3];
        
        while (!_isExiting) 
        {
            try
            {
                if( _pipeClient.IsConnected )
                {
                    // A read can return fewer than three bytes: the rest is read before the
                    // message is decoded. A read of 0 means the server closed the pipe. A client
                    // stream connects only once, so a new one is made, which the loop connects.
                    int length = 0, read;
                    do
                    {
                        read = _pipeClient.Read(message, length, 3 - length);
                        length += read;
                    } while( read > 0 && length < 3 );

                    if( read > 0 )
                    {
                        DecodeMessage(message);
                    }
                    else
                    {
                        _pipeClient.Dispose();
                        _pipeClient = new NamedPipeClientStream(".", "serviceToTrayPipe", PipeDirection.In, PipeOptions.Asynchronous);
                    }
                }
                else
                {
                    // Reconnects on this thread, blocking reads until the service returns. The
                    // extra sleep spaces out retries after each failed round.
                    Connect(false);
                    Thread.Sleep(1000);
                }
            }
            catch
            {
                // Close ends a blocked read with an error, which then just ends this thread. Any
                // other read error is rethrown on a background thread and ends the process.
                if( _isExiting )
                {
                    return;
                }
                throw;              // crash and burn
            }
        }
    }
    //
    // Parse the message from the pipe
    //
    void DecodeMessage(byte [] message)
    {
        byte msgCode     = message[0];
        byte appId       = message[1];
        byte param1      = message[2];

        switch(msgCode)
        {
        case (byte)Defs.PipeMsgType.DisplayShutDownDialog:

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
            psi.FileName = @"C:\VelreVex\Watchdog\ShutDown7.exe";
            psi.Arguments = "/second:30";
            psi.WindowStyle = ProcessWindowStyle.Normal;

            try
            {
                System.Diagnostics.Process.Start(psi);
            }
            catch (System.Exception)
            {
            }

            break;

        case (byte)Defs.PipeMsgType.DisplayCallGdDialog:

            try
            {
                System.Diagnostics.Process.Start(@"C:\VelreVex\WatchDog\CallGD7.exe");
            }
            catch (System.Exception)
            {
            }

            break;

        case (byte)Defs.PipeMsgType.UwmWdiAliveQueryMsg:

            // Relays the service's alive query to all windows. Application id and parameter travel
            // as wParam and lParam.
            PostMessage((IntPtr)HWND_BROADCAST, UWM_WDI_ALIVE_QUERY_MSG, (IntPtr)appId, (IntPtr)param1);

            break;

        case (byte)Defs.PipeMsgType.UwmGdInstallMsg:

            // Broadcasts the install message to all windows, this form included, then also raises
            // the event so the tray closes. In practice the tray exits whatever the parameter;
            // WndProc only exits when wParam is 0.
            PostMessage((IntPtr)HWND_BROADCAST, UWM_GD_INSTALL_MSG, (IntPtr)appId, (IntPtr)param1);

            if (OnGdInstallMessage != null)
            {
                OnGdInstallMessage();
            }
            break;

        case (byte)Defs.PipeMsgType.UpdateStatus:

            UpdateStatus(appId, param1);
            break;

        case (byte)Defs.PipeMsgType.RunRestartBatchFile:

            RunBatchFile(Defs.GetRestartBatchFilePathFromAppId(appId));

            break;
        }
    }

    /// <summary>
    /// Returns false when the id has no script or the process cannot be started. The script runs
    /// with a hidden window and is not waited on.
    /// </summary>
    private bool RunBatchFile (string batchFilePath)
    {
        if (String.IsNullOrEmpty(batchFilePath))
        {
            return false;
        }

        ProcessStartInfo info = new ProcessStartInfo()
        {
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = batchFilePath
        };

        try
        {
            Process.Start(info);
        }
        catch (Exception)
        {
            return (false);
        }
        return(true);
    }


    /// <summary>
    /// Turns an application id and message type into one StatusCodes value. Unknown ids or types
    /// stay Undefined, which resets every label to N/A on the form.
    /// </summary>
    void UpdateStatus(int appId, int msgType)
    {
        Defs.StatusCodes code = Defs.StatusCodes.Undefined;

        if (appId == Defs.VELREVEX_APP_ID)
        {
            if (msgType == (byte)Defs.MsgType.StartMonitoring)
            {
                code = Defs.StatusCodes.StartMonitoringVelrevex;
            }
            else if (msgType == (byte)Defs.MsgType.StopMonitoring)
            {
                code = Defs.StatusCodes.StopMonitoringVelrevex;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndNotBusy)
            {
                code = Defs.StatusCodes.VelrevexAcknowledged;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndBusy)
            {
                code = Defs.StatusCodes.VelrevexAcknowledgedAndBusy;
            }
        }
        else if (appId == Defs.EMAIL_FAX_APP_ID)
        {
            if (msgType == (byte)Defs.MsgType.StartMonitoring)
            {
                code = Defs.StatusCodes.StartMonitoringEmailFax;
            }
            else if (msgType == (byte)Defs.MsgType.StopMonitoring)
            {
                code = Defs.StatusCodes.StopMonitoringEmailFax;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndNotBusy)
            {
                code = Defs.StatusCodes.EmailFaxAcknowledged;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndBusy)
            {
                code = Defs.StatusCodes.EmailFaxAcknowledgedAndBusy;
            }
        }
        else if (appId == Defs.HOST_APP_ID)
        {
            if (msgType == (byte)Defs.MsgType.StartMonitoring)
            {
                code = Defs.StatusCodes.StartMonitoringHost;
            }
            else if (msgType == (byte)Defs.MsgType.StopMonitoring)
            {
                code = Defs.StatusCodes.StopMonitoringHost;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndNotBusy)
            {
                code = Defs.StatusCodes.HostAcknowledged;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndBusy)
            {
                code = Defs.StatusCodes.HostAcknowledgedAndBusy;
            }
        }
        else if (appId == Defs.LOG_RECORDER_APP_ID)
        {
            if (msgType == (byte)Defs.MsgType.StartMonitoring)
            {
                code = Defs.StatusCodes.StartMonitoringLogRecorder;
            }
            else if (msgType == (byte)Defs.MsgType.StopMonitoring)
            {
                code = Defs.StatusCodes.StopMonitoringLogRecorder;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndNotBusy)
            {
                code = Defs.StatusCodes.LogRecorderAcknowledged;
            }
            else if (msgType == (byte)Defs.MsgType.AcknowledgeAndBusy)
            {
                code = Defs.StatusCodes.LogRecorderAcknowledgedAndBusy;
            }
        }

        if (_updateStatusFunction != null)
        {
            _updateStatusFunction(code);
        }
    }
    [DllImport("user32.dll")]
    static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern uint RegisterWindowMessage(string lpString);
}

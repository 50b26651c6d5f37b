//------------------------------------------------------------------------------
//
//  Watchdog message protocol
//
//------------------------------------------------------------------------------

public static class Defs
{
    /// <summary>
    /// Registry paths for the service; the second is the per-app parameters subkey under the first.
    /// </summary>
    public const string WATCHDOG_SERVICE_KEY     = @"SYSTEM\CurrentControlSet\services\CAREpoint Watchdog Service";
    public const string APP_PARAMETERS_KEY       = @"SYSTEM\CurrentControlSet\services\CAREpoint Watchdog Service\Parameters\App";

    /// <summary>
    /// These values arrive as the third byte of an UpdateStatus pipe message.
    /// ClientPipe.UpdateStatus matches only the first four, so Reserved1, Reserved2, Undefined or
    /// any other byte leaves the status Undefined.
    /// </summary>
    public enum MsgType
    {
        StartMonitoring       = 0x00,
        StopMonitoring        = 0x01,
        AcknowledgeAndBusy    = 0x02,
        AcknowledgeAndNotBusy = 0x03,
        Reserved1             = 0x04,
        Reserved2             = 0x05,
        Undefined             = 0x06,

    }
    /// <summary>
    /// This is the first byte of each three-byte pipe message, and ClientPipe.DecodeMessage
    /// switches on it. A byte that matches no case is ignored, and that includes 0 (Undefined).
    /// </summary>
    public enum PipeMsgType
    {
        Undefined                = 0x00,
        DisplayShutDownDialog    = 0x01,
        DisplayCallGdDialog      = 0x02,
        UwmWdiAliveQueryMsg      = 0x03,
        UwmGdInstallMsg          = 0x04,
        UpdateStatus             = 0x05,
        RunRestartBatchFile      = 0x06
    }

    /// <summary>
    /// Restart scripts, one per monitored app, picked by GetRestartBatchFilePathFromAppId.
    /// </summary>
    private const string VELREVEX_RESTART_BATCH_FILE     = "C:\\VelreVex\\Watchdog\\RestartVelrevex.bat";
    private const string EMAIL_FAX_RESTART_BATCH_FILE     = "C:\\VelreVex\\Watchdog\\RestartEmailFax.bat";
    private const string HOST_RESTART_BATCH_FILE          = "C:\\VelreVex\\Watchdog\\RestartHost.bat";
    private const string LOG_RECORDER_RESTART_BATCH_FILE  = "C:\\VelreVex\\Watchdog\\RestartLogRecorder.bat";

    /// <summary>
    /// App ids arrive as the second byte of a pipe message. They are not consecutive: 0, 1, 4 and
    /// 10. They are case labels both here and in ClientPipe.UpdateStatus, so each must stay unique.
    /// </summary>
    public const int VELREVEX_APP_ID         = 0;
    public const int EMAIL_FAX_APP_ID         = 10;
    public const int HOST_APP_ID              = 1;
    public const int LOG_RECORDER_APP_ID      = 4;

    /// <summary>
    /// Maps an app id to its restart script. Any other id, for example 2, falls through to the
    /// empty string, and RunBatchFile returns false on that without starting anything.
    /// </summary>
    static public string GetRestartBatchFilePathFromAppId (int appId)
    {
        switch(appId)
        {
        case VELREVEX_APP_ID:

            return VELREVEX_RESTART_BATCH_FILE;

        case EMAIL_FAX_APP_ID:

            return EMAIL_FAX_RESTART_BATCH_FILE;

        case HOST_APP_ID:

            return HOST_RESTART_BATCH_FILE;

        case LOG_RECORDER_APP_ID:

            return LOG_RECORDER_RESTART_BATCH_FILE;

        }
        return "";
    }
    /// <summary>
    /// Each app has four codes in the same order: start, stop, acknowledged, acknowledged and busy.
    /// Undefined is sent for an unknown app or message, and MainForm.UpdateStatus resets every
    /// label to N/A on it.
    /// </summary>
    public enum StatusCodes
    {
        Undefined                         = 0x00,
        StartMonitoringVelrevex          = 0x01,
        StopMonitoringVelrevex           = 0x02,
        VelrevexAcknowledged             = 0x03,
        VelrevexAcknowledgedAndBusy      = 0x04,

        StartMonitoringEmailFax           = 0x05,
        StopMonitoringEmailFax            = 0x06,
        EmailFaxAcknowledged              = 0x07,
        EmailFaxAcknowledgedAndBusy       = 0x08,

        StartMonitoringHost               = 0x09,
        StopMonitoringHost                = 0x0A,
        HostAcknowledged                  = 0x0B,
        HostAcknowledgedAndBusy           = 0x0C,

        StartMonitoringLogRecorder        = 0x0D,
        StopMonitoringLogRecorder         = 0x0E,
        LogRecorderAcknowledged           = 0x0F,
        LogRecorderAcknowledgedAndBusy    = 0x10,
    }


}

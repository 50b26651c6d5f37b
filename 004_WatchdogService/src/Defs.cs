/// <summary>
/// Holds the enums and constants that the watchdog classes share. MsgType is the classification
/// that AppMonitor.IsAppMsg returns, and it only ever yields StartMonitoring, StopMonitoring or one
/// of the two acknowledge values. APP_PARAMETERS_KEY is a registry path prefix, and AppMonitor
/// appends an app index to it to form each app's subkey. The four app id constants are those
/// indexes, and GetRestartBatchFilePathFromAppId maps each of them to its restart batch file. Any
/// other id gets an empty string.
/// </summary>
public static class Defs
{
    public enum MsgType
    {
        StartMonitoring,
        StopMonitoring,
        AcknowledgeAndBusy,
        AcknowledgeAndNotBusy,
        Reserved1,
        Reserved2,
        Undefined
    }


    public enum StatusCodes
    {
        Undefined,

        StartMonitoringVelrevex,
        StopMonitoringVelrevex,
        VelrevexAcknowledged,
        VelrevexAcknowledgedAndBusy,

        StartMonitoringEmailFax,
        StopMonitoringEmailFax,        
        EmailFaxAcknowledged,
        EmailFaxAcknowledgedAndBusy,

        StartMonitoringHost,
        StopMonitoringHost,        
        HostAcknowledged,
        HostAcknowledgedAndBusy,

        StartMonitoringLogRecorder,
        StopMonitoringLogRecorder,
        LogRecorderAcknowledged,
        LogRecorderAcknowledgedAndBusy
    }


    public enum PipeMsgType
    {
        Undefined,

        DisplayShutDownDialog,
        DisplayCallGdDialog,        

        UwmWdiAliveQueryMsg,
        UwmGdInstallMsg,

        UpdateStatus,

        RunRestartBatchFile
    }


    public const string WATCHDOG_SERVICE_KEY = @"SYSTEM\CurrentControlSet\services\CAREpoint Watchdog Service";
    public const string APP_PARAMETERS_KEY = @"SYSTEM\CurrentControlSet\services\CAREpoint Watchdog Service\Parameters\App";

    public const int VELREVEX_APP_ID = 0;
    public const int EMAIL_FAX_APP_ID = 10;
    public const int HOST_APP_ID = 1;
    public const int LOG_RECORDER_APP_ID = 4;

    private const string VELREVEX_RESTART_BATCH_FILE = @"C:\VelreVex\Watchdog\RestartVelrevex.bat";
    private const string EMAIL_FAX_RESTART_BATCH_FILE = @"C:\VelreVex\Watchdog\RestartEmailFax.bat";
    private const string HOST_RESTART_BATCH_FILE = @"C:\VelreVex\Watchdog\RestartHost.bat";
    private const string LOG_RECORDER_RESTART_BATCH_FILE = @"C:\VelreVex\Watchdog\RestartLogRecorder.bat";


    public static string GetRestartBatchFilePathFromAppId(int appId)
    {
        switch (appId)
        {
            case VELREVEX_APP_ID:
                return VELREVEX_RESTART_BATCH_FILE;

            case EMAIL_FAX_APP_ID:
                return EMAIL_FAX_RESTART_BATCH_FILE;

            case HOST_APP_ID:
                return HOST_RESTART_BATCH_FILE;

            case LOG_RECORDER_APP_ID:
                return LOG_RECORDER_RESTART_BATCH_FILE;

            default:
                return "";
        }
    }
}

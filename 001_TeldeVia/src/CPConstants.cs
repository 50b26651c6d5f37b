/*
 * Named integer constants for audio format, time-structure intervals, tab pages and log levels.
 */
namespace TeldeVia
{
    public enum CP_AUDIO_FORMAT
    {
        CHANNEL = 1                     //mono
        , SAMPLE_BIT = 8                //8 bits
        , INITIAL_BUFFER_SIZE = 512
        , SAMPLING_FREQUENCY = 8000     //8 kHz
    }

    /// <summary>
    /// Two members share the value 1, so converting 1 back to a name is ambiguous.
    /// </summary>
    public enum CP_TIME_STRUCT_FORMAT
    {
        TIME_STRUCT_MONTH_INTERVAL = 1
        , TIME_STRUCT_YEAR_INTERVAL = 1900
        , TIME_STRUCT_DAY_OF_YEAR_INTERVAL = 1
    }
    public enum TabPage
    {
        AudioController,
        Settings
    }
    public enum LOG_LEVEL
    {
        INF0,
        ERROR,
        DATA
    }
}

/*
 * Adding 0x04 to each base value gives its forced variant, for example 0x02 and 0x06.
 */
namespace WatchdogService
{
    enum ShutdownParam : int
    {
        LogOff = 0x00,
        ForcedLogOff = 0x04,
        Shutdown = 0x01,
        ForcedShutdown = 0x05,
        Reboot = 0x02,
        ForcedReboot = 0x06,
        PowerOff = 0x08,
        ForcedPowerOff = 0x0C
    }
}

/*
 * Drives a hardware watchdog timer through the native ISMM.dll library behind the IWatchdog
 * interface. Open obtains a device handle, Start sets a timeout in seconds and arms the timer, Pet
 * restarts its countdown, and Stop disarms it. Start, Stop and Pet return false without calling
 * the library unless a handle is open. Close disarms the timer before releasing the handle, and
 * Open closes any earlier handle first, so at most one handle is held.
 */
using System;
using System.Runtime.InteropServices;
using WatchdogService;


class HardwareWatchdog : IWatchdog
{
    const uint INVALID_HANDLE_VALUE = 0xFFFFFFFF;

    enum TimeOption { Seconds = 1, Minutes = 2 }


#region ISMM.DLL API

    [DllImport("ISMM.dll", SetLastError = true)]
    private static extern IntPtr ISMM_Open();
 

    [DllImport("ISMM.dll")]
    private static extern bool ISMM_Close(IntPtr hIsmm);

    
    [DllImport("ISMM.dll")]
    private static extern bool WDT_Start(IntPtr hIsmm, bool bControlState);


    [DllImport("ISMM.dll")]
    private static extern bool WDT_SetTimeout(IntPtr hIsmm, ushort wTimeout, ushort wTimeOption);


    [DllImport("ISMM.dll")]
    private static extern bool WDT_Restart(IntPtr hIsmm);
#endregion


#region Private vars

    private IntPtr _hIsmm = IntPtr.Zero;
    private bool _isHandleOpened = false;
#endregion



#region IWatchdog  implementation

    public bool Open(out string error)
    {
        error = "";

        if (_isHandleOpened)
        {
            Close();
        }

        _isHandleOpened = false;

        try
        {
            _hIsmm = HardwareWatchdog.ISMM_Open();
        }
        catch (DllNotFoundException)
        {
            // The runtime raises this on the first call when the DLL cannot be loaded; any other
            // exception from ISMM_Open passes on to the caller.
            error = "ISMM.dll not found";
            return false;
        }

        // A handle of -1 marks a failed open. SetLastError on the ISMM_Open import keeps the
        // native error code so it can be read here and returned in error.
        if ((int)_hIsmm == -1)
        {
            int err = Marshal.GetLastWin32Error();
            error = "error # " + err.ToString();
        }
        else
        {
            _isHandleOpened = true;
        }

        return _isHandleOpened;
    }


    public bool Close()
    {
        // Stop runs while _isHandleOpened is still true, so the timer is disarmed before the
        // handle is released; on a closed instance it just returns false.
        Stop();

        if(!_isHandleOpened)
        {
            return false;
        }

        // The flag is cleared before the native close, so the instance counts as closed even if
        // ISMM_Close reports failure.
        _isHandleOpened = false;
        return HardwareWatchdog.ISMM_Close(_hIsmm);
    }


    public bool Start(int timeoutInSeconds)
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        // The cast to ushort passes only 0 to 65535 unchanged, and a larger value wraps. If the
        // timeout cannot be set, Start returns false without arming.
        if (!HardwareWatchdog.WDT_SetTimeout(_hIsmm, (ushort)timeoutInSeconds, (ushort)TimeOption.Seconds))
        {
            return false;
        }

        return HardwareWatchdog.WDT_Start(_hIsmm, true);
    }


    public bool Stop()
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        return HardwareWatchdog.WDT_Start(_hIsmm, false);
    }


    public bool Pet()
    {
        if (!_isHandleOpened)
        {
            return false;
        }

        return HardwareWatchdog.WDT_Restart(_hIsmm);
    }

#endregion
}

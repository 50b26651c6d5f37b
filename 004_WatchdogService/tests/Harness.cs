/*
 * Sets up and tears down the shared state every Watchdog test needs. That state is a fresh service
 * registry key with one registered app, a Watchdog under test, and a tray client on the
 * serviceToTrayPipe pipe. The client's reader thread turns each 3-byte message into text such as
 * "[3,0,0]". A test calls Start, or sets Watchdog and calls ConnectTray itself, then drives the
 * Watchdog with Ticks and OnCustomMsg and reads what arrived with Sent. Dispose closes both pipe
 * ends and removes the key. The registry key, the pipe name and PATH are shared by the whole
 * process, so the assembly runs its tests one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using TELRANOR.Watchdog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WatchdogService.Tests
{
    /// <summary>
    /// The service's registry key with one registered app (App0, QueryFrequency 3, messages 128 to
    /// 131), a Watchdog and a tray end of serviceToTrayPipe that collects what the service sends.
    /// </summary>
    sealed class Harness : IDisposable
    {
        /// <summary>
        /// Message numbers written into App0's registry values below; tests pass them to
        /// OnCustomMsg to act as that app.
        /// </summary>
        public const int START = 128, STOP = 129, ACK = 130, ACK_BUSY = 131;

        public Watchdog Watchdog;
        NamedPipeClientStream _tray;
        /// <summary>
        /// Filled by the reader thread started in ConnectTray and drained by Sent; it lives as long
        /// as the harness, so messages from a second tray land in the same queue.
        /// </summary>
        readonly BlockingCollection<string> _received = new BlockingCollection<string>();

        /// <summary>
        /// The reboot and shutdown commands run this script, which writes its arguments to this file.
        /// </summary>
        public static readonly string ShutdownCalls = Path.Combine(Path.GetTempPath(), "watchdog-tests-bin", "shutdown.calls");

        static Harness()
        {
            string bin = Path.GetDirectoryName(ShutdownCalls);
            Directory.CreateDirectory(bin);
            // Runs once per test process. The script appends each call's arguments as one line, so
            // a call with "/r /t 10" leaves "/r /t 10\n" in ShutdownCalls.
            File.WriteAllText(Path.Combine(bin, "shutdown"), "#!/bin/sh\necho \"$@\" >> " + ShutdownCalls + "\n");
            // A PATH entry that is not executable is passed over for the next one.
            Process.Start("chmod", "+x " + Path.Combine(bin, "shutdown")).WaitForExit();
            // Prepending puts the script ahead of any other shutdown command on PATH; entries are
            // joined with ':' as on Unix.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public Harness()
        {
            // Passing false makes the delete do nothing when the key is missing, so a test starts
            // from an empty key whether or not a previous one cleaned up.
            Registry.LocalMachine.DeleteSubKeyTree(Defs.WATCHDOG_SERVICE_KEY, false);
            Registry.LocalMachine.CreateSubKey(Defs.WATCHDOG_SERVICE_KEY).Close();
            // The app index 0 is appended to the parameters key name, giving the one registered
            // app.
            using (RegistryKey app = Registry.LocalMachine.CreateSubKey(Defs.APP_PARAMETERS_KEY + "0"))
            {
                app.SetValue("Executable", @"C:\Apps\VelreVex.exe");
                app.SetValue("QueryFrequency", 3, RegistryValueKind.DWord);
                app.SetValue("StartMonitoringMsg", START, RegistryValueKind.DWord);
                app.SetValue("StopMonitoringMsg", STOP, RegistryValueKind.DWord);
                app.SetValue("AckResetEnMsg", ACK, RegistryValueKind.DWord);
                app.SetValue("AckResetDisMsg", ACK_BUSY, RegistryValueKind.DWord);
            }
        }

        public static RegistryKey ServiceKey()
        {
            return Registry.LocalMachine.OpenSubKey(Defs.WATCHDOG_SERVICE_KEY, true);
        }

        public void Start(bool connectTray = true)
        {
            // The tray connects after the Watchdog is constructed but before Initialize, so
            // whatever Initialize sends is captured; with connectTray false, messages wait for a
            // later ConnectTray.
            Watchdog = new Watchdog();
            if (connectTray)
            {
                ConnectTray();
            }
            Watchdog.Initialize();
        }

        public void ConnectTray()
        {
            _tray = new NamedPipeClientStream(".", "serviceToTrayPipe", PipeDirection.In);
            // Waits up to 5000 ms for the server end and throws if none appears.
            _tray.Connect(5000);
            new Thread(() =>
            {
                byte[] message = new byte[3];
                try
                {
                    // The loop ends when Read returns anything but 3, including 0 once the server
                    // end closes; the catch swallows what a disposed client throws, and
                    // IsBackground keeps this thread from holding the process open.
                    while (_tray.Read(message, 0, 3) == 3)
                    {
                        // Bytes are joined in decimal, so the bytes 5, 0, 3 become "[5,0,3]".
                        _received.Add("[" + string.Join(",", message) + "]");
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void DisconnectTray()
        {
            _tray.Dispose();
        }

        public void Ticks(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // One Run call is one tick; tests count ticks instead of waiting for real time.
                Watchdog.Run();
            }
        }

        /// <summary>
        /// What the tray has received since the last call, alive queries left out when asked.
        /// </summary>
        public List<string> Sent(bool withAliveQueries = true)
        {
            List<string> sent = new List<string>();
            string message;
            // Returns only after 500 ms pass with nothing new, so each call takes at least half a
            // second and also picks up messages still on their way.
            while (_received.TryTake(out message, 500))
            {
                // "[3,0,0]" is the alive query; Sent(false) drops it so assertions about other
                // messages hold whatever the tick count.
                if (withAliveQueries || message != "[3,0,0]")
                {
                    sent.Add(message);
                }
            }
            return sent;
        }

        public void Dispose()
        {
            if (Watchdog != null)
            {
                // A test that never connected a tray gets a client here before the server end is
                // disposed.
                if (_tray == null)
                {
                    ConnectTray();
                }
                // Reaches the Watchdog's private _pipe object and then its private _pipeServer by
                // reflection; renaming either field breaks every test's teardown.
                object pipe = typeof(Watchdog).GetField("_pipe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Watchdog);
                Thread.Sleep(200);
                ((IDisposable)pipe.GetType().GetField("_pipeServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pipe)).Dispose();
                _tray.Dispose();
            }
            // Removes the key so that values such as Reboot Count do not carry over into the next
            // test.
            Registry.LocalMachine.DeleteSubKeyTree(Defs.WATCHDOG_SERVICE_KEY, false);
        }
    }
}

/*
 * Exercises the Watchdog through Harness: each test builds a fresh key with App0 and starts a
 * Watchdog with a tray client. It then plays the app by passing message numbers to OnCustomMsg,
 * advances time with Ticks, and compares the 3-byte messages the tray received. The first byte
 * gives the message's kind: 3 the alive query, 5 an echoed app message whose third byte names it,
 * 1 the shutdown dialog, 6 a restart, 4 a reset now and 2 the call-GD notice. Two tests instead
 * run the service as its host would, one in this process through OnStart and OnStop and one as its
 * own mono process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using TELRANOR.Watchdog;
using Xunit;

namespace WatchdogService.Tests
{
    public class WatchdogTests
    {
        /// <summary>
        /// The service as the control manager drives it: OnStart, ticks, OnStop.
        /// </summary>
        class HostedService : WatchdogService
        {
            /// <summary>
            /// OnStart and OnStop are protected, so a subclass is needed to call them here.
            /// </summary>
            public void Start(params string[] args) { OnStart(args); }
            public void StopService() { OnStop(); }
        }

        [Fact]
        public void ServiceStartsTicksAndSendsAliveQueriesUntilStopped()
        {
            using (Harness harness = new Harness())
            {
                HostedService service = new HostedService();
                // OnStart initializes the service's own private _watchdog, so harness.Start is not
                // used; the harness holds the instance only so its Dispose can close that
                // Watchdog's pipe.
                harness.Watchdog = (Watchdog)typeof(WatchdogService).GetField("_watchdog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                harness.ConnectTray();

                Assert.True(service.CanShutdown);
                service.Start("disableHardwareWatchdog");
                // Real time instead of Ticks: the service drives itself, and the assertion below
                // expects at least one alive query within these 5.5 seconds.
                Thread.Sleep(5500);
                service.StopService();

                Assert.Contains("[3,0,0]", harness.Sent());
                // Two more seconds with nothing received shows the ticking stopped with OnStop;
                // Sent adds its own 500 ms wait.
                Thread.Sleep(2000);
                Assert.Empty(harness.Sent());
                // Single fails if the search finds no log file or more than one.
                string log = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*Watchdog.log", SearchOption.AllDirectories).Single();
                Assert.Contains("Watchdog started.", File.ReadAllText(log));
            }
        }

        [Fact]
        public void TheProcessEndsWhenItsServiceEndsWithNoTrayConnected()
        {
            // Under Mono, outside mono-service, ServiceBase.Run returns at once: Main ends.
            using (Process service = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WatchdogService.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                bool exited = service.WaitForExit(10000);
                if (!exited)
                {
                    // Killing a hung process keeps it from outliving the test; the assertion below
                    // still reports the failure.
                    service.Kill();
                }
                Assert.True(exited, "the service's process did not end");
                Assert.Equal(0, service.ExitCode);
            }
        }

        [Fact]
        public void StartWritesRegistryDefaultsAndLoadsTheRegisteredApps()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();

                using (RegistryKey key = Harness.ServiceKey())
                {
                    // These defaults are expected in the empty service key after Initialize; 250
                    // is the message the abort test sends later.
                    Assert.Equal(250, key.GetValue("AbortResetMsg"));
                    Assert.Equal(253, key.GetValue("ShutdownCarepointMsg"));
                    Assert.Equal(0, key.GetValue("Reboot Count"));
                }
                harness.Watchdog.OnCustomMsg(Harness.START);
                // 99 is none of App0's messages, so only START's echo should arrive.
                harness.Watchdog.OnCustomMsg(99);
                Assert.Equal(new[] { "[5,0,0]" }, harness.Sent());
            }
        }

        [Fact]
        public void AliveQueryGoesOutEveryFifthTickAndWaitsInTheQueueWithoutATray()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                // Four ticks send nothing and the fifth sends the alive query.
                harness.Ticks(4);
                Assert.Empty(harness.Sent());
                harness.Ticks(1);
                Assert.Equal(new[] { "[3,0,0]" }, harness.Sent());
            }
            using (Harness harness = new Harness())
            {
                harness.Start(false);
                // With no tray, the alive queries from 60 ticks must wait, and 11 of them are
                // expected once a tray connects.
                harness.Ticks(60);
                harness.ConnectTray();
                Assert.Equal(11, harness.Sent().Count(m => m == "[3,0,0]"));
            }
        }

        [Fact]
        public void AppMessagesAreEchoedToTheTray()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                harness.Watchdog.OnCustomMsg(Harness.START);
                harness.Watchdog.OnCustomMsg(Harness.ACK);
                harness.Watchdog.OnCustomMsg(Harness.ACK_BUSY);
                harness.Watchdog.OnCustomMsg(Harness.STOP);
                // Each of App0's messages is echoed with kind 5 and its own third byte: START 0,
                // STOP 1, ACK_BUSY 2, ACK 3.
                Assert.Equal(new[] { "[5,0,0]", "[5,0,3]", "[5,0,2]", "[5,0,1]" }, harness.Sent());
            }
        }

        [Fact]
        public void AnAppThatStopsAcknowledgingGetsTheShutdownDialog()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                harness.Watchdog.OnCustomMsg(Harness.START);
                // With QueryFrequency 3, an ACK every second tick keeps the dialog away for all 12
                // ticks.
                for (int i = 0; i < 6; i++)
                {
                    harness.Ticks(2);
                    harness.Watchdog.OnCustomMsg(Harness.ACK);
                }
                Assert.DoesNotContain("[1,0,0]", harness.Sent());

                // Three ticks without an ACK bring the dialog once, and three more do not repeat
                // it; Sent(false) leaves out the alive queries these ticks produce.
                harness.Ticks(3);
                Assert.Equal(new[] { "[1,0,0]" }, harness.Sent(false));
                harness.Ticks(3);
                Assert.Empty(harness.Sent(false));

                // The app starts again, which aborts the reboot; when it stops answering again,
                // the dialog comes again.
                harness.Watchdog.OnCustomMsg(Harness.START);
                // After the new START, its echo comes first, then the dialog again once three more
                // ticks pass without an ACK.
                harness.Ticks(1);
                harness.Ticks(3);
                Assert.Equal(new[] { "[5,0,0]", "[1,0,0]" }, harness.Sent(false));
            }
        }

        [Fact]
        public void AMessageToATrayThatLeftWaitsForTheNextTray()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                // The first tray leaves before START is sent, so the echo has no reader until the
                // second tray connects; the 2 s sleep gives the service time to deliver it.
                harness.DisconnectTray();
                harness.Watchdog.OnCustomMsg(Harness.START);
                harness.ConnectTray();
                Thread.Sleep(2000);
                Assert.Equal(new[] { "[5,0,0]" }, harness.Sent());
            }
        }

        [Fact]
        public void AnAcknowledgementStartsMonitoringAndABusyAppPostponesTheDialog()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                // ACK_BUSY comes before any ACK: four ticks, one more than QueryFrequency, bring
                // only its echo and no dialog, and no alive query because the fifth tick has not
                // come.
                harness.Watchdog.OnCustomMsg(Harness.ACK_BUSY);
                harness.Ticks(4);
                Assert.Equal(new[] { "[5,0,2]" }, harness.Sent());

                harness.Watchdog.OnCustomMsg(Harness.ACK);
                // These three ticks are ticks 5 to 7, so Sent(false) drops the alive query of tick
                // 5 and leaves the ACK echo and the dialog.
                harness.Ticks(3);
                Assert.Equal(new[] { "[5,0,3]", "[1,0,0]" }, harness.Sent(false));
            }
        }

        [Fact]
        public void AnAppWithARestartScriptIsRestartedInsteadOfTheDialog()
        {
            // The restart script's path comes from Defs for this app id, and an empty file is
            // enough for it to be found. GetDirectoryName gives "" for a bare file name, which
            // CreateDirectory would reject, hence the check.
            string script = Defs.GetRestartBatchFilePathFromAppId(Defs.VELREVEX_APP_ID);
            string folder = Path.GetDirectoryName(script);
            if (folder != "")
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(script, "");
            try
            {
                using (Harness harness = new Harness())
                {
                    harness.Start();
                    harness.Watchdog.OnCustomMsg(Harness.START);
                    harness.Ticks(3);
                    // Where three silent ticks would bring the dialog, [6,0,0] comes instead.
                    Assert.Equal(new[] { "[5,0,0]", "[6,0,0]" }, harness.Sent());
                    harness.Ticks(5);
                    // Ticks 4 to 8 bring only the alive query of tick 5: no second restart and no
                    // dialog.
                    Assert.Equal(new[] { "[3,0,0]" }, harness.Sent());
                }
            }
            finally
            {
                // The script is deleted even when an assertion fails, so later tests find no
                // restart script and get the dialog.
                File.Delete(script);
            }
        }

        [Fact]
        public void AbortResetDelaysTheRebootBySixtyTicksThenShowsTheDialogAgain()
        {
            using (Harness harness = new Harness())
            {
                harness.Start();
                harness.Watchdog.OnCustomMsg(Harness.START);
                harness.Ticks(3);
                Assert.Contains("[1,0,0]", harness.Sent());

                // 250 is the AbortResetMsg default written at Start; after it, tick 59 still shows
                // no dialog and tick 60 brings it.
                harness.Watchdog.OnCustomMsg(250);
                harness.Ticks(59);
                Assert.DoesNotContain("[1,0,0]", harness.Sent());
                harness.Ticks(1);
                Assert.Contains("[1,0,0]", harness.Sent());
            }
        }

        [Fact]
        public void ResetNowCountsTheRebootWithinAWeekAndTellsTheTray()
        {
            using (Harness harness = new Harness())
            {
                using (RegistryKey key = Harness.ServiceKey())
                {
                    // A count of 2 with the last reboot one day ago is within a week, so the reset
                    // is expected to raise it to 3.
                    key.SetValue("Reboot Count", 2, RegistryValueKind.DWord);
                    key.SetValue("Last Reboot Time", DateTime.Now.AddDays(-1).ToString());
                }
                harness.Start();
                // Removes earlier calls so the file afterwards holds only this reset's call;
                // File.Delete does not throw when the file is missing.
                File.Delete(Harness.ShutdownCalls);
                // Stopping the Firebird service needs the Windows control manager, which is not
                // here: that step fails and the reboot command still runs.
                harness.Watchdog.OnCustomMsg(251);

                Assert.Contains("[4,0,0]", harness.Sent());
                // The script found first on PATH recorded the arguments of the reboot command.
                Assert.Equal("/r /t 10\n", File.ReadAllText(Harness.ShutdownCalls));
                using (RegistryKey key = Harness.ServiceKey())
                {
                    Assert.Equal(3, key.GetValue("Reboot Count"));
                }
                harness.Watchdog.OnCustomMsg(Harness.START);
                // Once the reset has run, five ticks bring no alive query and no dialog; only
                // START's echo is expected.
                harness.Ticks(5);
                Assert.Equal(new[] { "[5,0,0]" }, harness.Sent());
            }
            using (Harness harness = new Harness())
            {
                using (RegistryKey key = Harness.ServiceKey())
                {
                    key.SetValue("Reboot Count", 3, RegistryValueKind.DWord);
                    // Eight days ago is outside the week, so the count starts over at 1 instead of
                    // becoming 4.
                    key.SetValue("Last Reboot Time", DateTime.Now.AddDays(-8).ToString());
                }
                harness.Start();
                harness.Watchdog.OnCustomMsg(251);
                using (RegistryKey key = Harness.ServiceKey())
                {
                    Assert.Equal(1, key.GetValue("Reboot Count"));
                }
            }
        }

        [Fact]
        public void TooManyRebootsAtStartShowsCallGdAndMonitorsNothing()
        {
            using (Harness harness = new Harness())
            {
                using (RegistryKey key = Harness.ServiceKey())
                {
                    // A count of 4 at start is expected to bring [2,0,0], reset the count to 0 and
                    // leave every app unmonitored.
                    key.SetValue("Reboot Count", 4, RegistryValueKind.DWord);
                }
                harness.Start();
                harness.Watchdog.OnCustomMsg(Harness.START);
                harness.Ticks(10);

                // START is still echoed, but 10 ticks, which would otherwise bring alive queries
                // and a dialog, bring neither.
                Assert.Equal(new[] { "[2,0,0]", "[5,0,0]" }, harness.Sent());
                using (RegistryKey key = Harness.ServiceKey())
                {
                    Assert.Equal(0, key.GetValue("Reboot Count"));
                }
            }
        }
    }
}

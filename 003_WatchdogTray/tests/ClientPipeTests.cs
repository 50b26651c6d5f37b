/*
 * Plays the service's side of serviceToTrayPipe against the tray's ClientPipe. The shared
 * TrayConnection starts the tray first and opens the server end afterwards. Each test then writes
 * three-byte messages and reads back the status codes the tray reports, or the count of install
 * events. Statuses queue up and are taken one at a time with a five-second wait, so a status a
 * test leaves untaken would be read by the next test.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WatchdogTray.Tests
{
    /// <summary>
    /// The tray's ClientPipe, started before the service, and the service's end of
    /// serviceToTrayPipe, created a little later.
    /// </summary>
    public sealed class TrayConnection
    {
        internal readonly ClientPipe Tray = new ClientPipe();
        public readonly NamedPipeServerStream Service;
        public readonly bool ConnectedAfterServiceAppeared;
        /// <summary>
        /// Filled by the tray's status callback in arrival order.
        /// </summary>
        public readonly BlockingCollection<Defs.StatusCodes> Statuses = new BlockingCollection<Defs.StatusCodes>();
        /// <summary>
        /// Counts the install event. Interlocked keeps the count right if the event fires on
        /// another thread.
        /// </summary>
        public int GdInstallMessages;

        public TrayConnection()
        {
            Tray._updateStatusFunction = Statuses.Add;
            Tray.OnGdInstallMessage += () => Interlocked.Increment(ref GdInstallMessages);
            Tray.StartReceiving();
            // The pause gives the tray time to start looking for a pipe that does not exist yet.
            Thread.Sleep(1500);

            // Left open: the tray's reader would otherwise try to connect again until the test
            // process ends.
            Service = new NamedPipeServerStream("serviceToTrayPipe", PipeDirection.Out);
            // Records whether the tray connected within ten seconds of the server end appearing;
            // the first test checks it.
            ConnectedAfterServiceAppeared = Task.Run(() => Service.WaitForConnection()).Wait(10000);
        }

        /// <summary>
        /// Each message is three bytes: message type, app id and parameter.
        /// </summary>
        public void Send(byte messageType, byte appId, byte param)
        {
            Service.Write(new byte[] { messageType, appId, param }, 0, 3);
            Service.Flush();
        }

        public Defs.StatusCodes NextStatus()
        {
            Defs.StatusCodes code;
            Assert.True(Statuses.TryTake(out code, 5000), "no status reached the form");
            return code;
        }
    }

    public class ClientPipeTests : IClassFixture<TrayConnection>
    {
        readonly TrayConnection _connection;

        public ClientPipeTests(TrayConnection connection)
        {
            _connection = connection;
        }

        [Fact]
        public void ATrayStartedBeforeTheServiceConnectsOnceItsPipeAppears()
        {
            Assert.True(_connection.ConnectedAfterServiceAppeared);
        }

        [Theory]
        [InlineData(Defs.VELREVEX_APP_ID, Defs.StatusCodes.StartMonitoringVelrevex)]
        [InlineData(Defs.EMAIL_FAX_APP_ID, Defs.StatusCodes.StartMonitoringEmailFax)]
        [InlineData(Defs.HOST_APP_ID, Defs.StatusCodes.StartMonitoringHost)]
        [InlineData(Defs.LOG_RECORDER_APP_ID, Defs.StatusCodes.StartMonitoringLogRecorder)]
        public void StatusMessagesGiveTheAppsStatusCodeForEachMessageType(int appId, Defs.StatusCodes start)
        {
            // The four types map, in this order, onto consecutive status codes starting from the
            // app's start code; for example, i = 2 (AcknowledgeAndNotBusy) expects start + 2.
            Defs.MsgType[] types = { Defs.MsgType.StartMonitoring, Defs.MsgType.StopMonitoring, Defs.MsgType.AcknowledgeAndNotBusy, Defs.MsgType.AcknowledgeAndBusy };
            for (int i = 0; i < types.Length; i++)
            {
                _connection.Send((byte)Defs.PipeMsgType.UpdateStatus, (byte)appId, (byte)types[i]);
                Assert.Equal(start + i, _connection.NextStatus());
            }
            // Reserved1 gives Undefined.
            _connection.Send((byte)Defs.PipeMsgType.UpdateStatus, (byte)appId, (byte)Defs.MsgType.Reserved1);
            Assert.Equal(Defs.StatusCodes.Undefined, _connection.NextStatus());
        }

        [Fact]
        public void AfterTheServiceRestartsTheTrayConnectsAgain()
        {
            // Disconnecting stands for a service restart, and the same server end then waits for
            // the tray to connect again.
            _connection.Service.Disconnect();
            Assert.True(Task.Run(() => _connection.Service.WaitForConnection()).Wait(10000), "the tray did not connect again");
            _connection.Send((byte)Defs.PipeMsgType.UpdateStatus, Defs.HOST_APP_ID, (byte)Defs.MsgType.AcknowledgeAndBusy);
            Assert.Equal(Defs.StatusCodes.HostAcknowledgedAndBusy, _connection.NextStatus());
        }

        [Fact]
        public void AStatusOfAnUnknownAppResetsTheLabels()
        {
            // App id 7 is not one of the four apps, and it gives Undefined.
            _connection.Send((byte)Defs.PipeMsgType.UpdateStatus, 7, (byte)Defs.MsgType.StartMonitoring);
            Assert.Equal(Defs.StatusCodes.Undefined, _connection.NextStatus());
        }

        [Fact]
        public void GdInstallRaisesTheEventThatClosesTheTray()
        {
            int before = _connection.GdInstallMessages;
            _connection.Send((byte)Defs.PipeMsgType.UwmGdInstallMsg, 0, 0);
            // An alive query and the dialogs reach no status, so the next status proves they were read.
            _connection.Send((byte)Defs.PipeMsgType.UwmWdiAliveQueryMsg, 0, 0);
            _connection.Send((byte)Defs.PipeMsgType.RunRestartBatchFile, Defs.HOST_APP_ID, 0);
            _connection.Send((byte)Defs.PipeMsgType.UpdateStatus, Defs.HOST_APP_ID, (byte)Defs.MsgType.StopMonitoring);
            Assert.Equal(Defs.StatusCodes.StopMonitoringHost, _connection.NextStatus());
            // This is checked only after the status has arrived, which shows that the install
            // message sent before it was read.
            Assert.Equal(before + 1, _connection.GdInstallMessages);
        }

        [Fact]
        public void RestartScriptsAreLookedUpByAppId()
        {
            Assert.EndsWith(@"\RestartVelrevex.bat", Defs.GetRestartBatchFilePathFromAppId(Defs.VELREVEX_APP_ID));
            Assert.EndsWith(@"\RestartEmailFax.bat", Defs.GetRestartBatchFilePathFromAppId(Defs.EMAIL_FAX_APP_ID));
            Assert.EndsWith(@"\RestartHost.bat", Defs.GetRestartBatchFilePathFromAppId(Defs.HOST_APP_ID));
            Assert.EndsWith(@"\RestartLogRecorder.bat", Defs.GetRestartBatchFilePathFromAppId(Defs.LOG_RECORDER_APP_ID));
            // An unknown app id gives an empty path.
            Assert.Equal("", Defs.GetRestartBatchFilePathFromAppId(7));
        }
    }
}

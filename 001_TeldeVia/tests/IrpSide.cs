using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using NAudio.Wave;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeldeVia.Tests
{
    /// <summary>
    /// The IRP end of the pipe TeldeVia, and AudioController.Instance as the window holds it: created
    /// on a thread that runs its dispatcher, with every event written down. It starts in demo mode
    /// with one demo file, whose call it notes, and the first frame it sends has id FIRST_ID.
    /// </summary>
    public sealed class IrpSide : IDisposable
    {
        public const uint FIRST_ID = 100;

        internal readonly NamedPipeServerStream Pipe = new NamedPipeServerStream("TeldeVia", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        public AudioController Controller;
        /// <summary>
        /// The call list event the demo file gave at start.
        /// </summary>
        public readonly string DemoCall;
        public Dispatcher Dispatcher;
        readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        readonly string _demoFolder = Path.Combine(Path.GetTempPath(), "teldevia-demo-" + Guid.NewGuid());
        uint _lastId = FIRST_ID;

        public IrpSide()
        {
            Directory.CreateDirectory(_demoFolder);
            using (WaveFileWriter writer = new WaveFileWriter(Path.Combine(_demoFolder, "WS9#RADIO9#10_20_30.wav"), new WaveFormat(8000, 8, 1)))
            {
                writer.Write(new byte[8000], 0, 8000);
            }
            SetDemoMode("Enable", _demoFolder);

            ManualResetEvent created = new ManualResetEvent(false);
            Thread dispatcherThread = new Thread(() =>
            {
                Controller = AudioController.Instance;
                Controller.UpdateCallListItem += e => _events.Add(string.Join(" ", "call", e.PatchID, e.ResourceName, e.CallStartTime, e.CallEndTime));
                Controller.RemoveCallListItem += e => _events.Add("remove " + e.PatchID);
                Controller.AudioStepTime += step => _events.Add("step " + step);
                Controller.UpdateTimeLine += e => _events.Add(string.Join(" ", "timeline", e.StartTime, e.StopTime, e.SliderPosition));
                Controller.AudioPositionUpdate += e => _events.Add("position " + e.Position);
                Controller.CallExportStatus += e => _events.Add("exporting " + e.CallIsExporting);
                Controller.InfoMessage += e => _events.Add("info " + e.Message);
                Dispatcher = Dispatcher.CurrentDispatcher;
                created.Set();
                Dispatcher.Run();
            });
            dispatcherThread.IsBackground = true;
            dispatcherThread.Start();
            created.WaitOne();

            Assert.True(Task.Run(() => Pipe.WaitForConnection()).Wait(10000), "TeldeVia did not connect to its pipe");
            Send(Frames.Frame(FIRST_ID, IRPMessageHeader.MsgCmd.Status, Frames.Body(DateTime.Now, (ushort)0, 0u)));
            SetDemoMode("Disable", _demoFolder);
            DemoCall = Next("call ");
        }

        static void SetDemoMode(string mode, string folder)
        {
            string configFile = ApplicationConfig.Config.ConfigFilePath;
            XmlDocument config = new XmlDocument();
            config.Load(configFile);
            config.SelectSingleNode("/CAREpoint_Instant_Recall_Configuration/Demo_Mode").InnerText = mode;
            config.SelectSingleNode("/CAREpoint_Instant_Recall_Configuration/Demo_Files_Path").InnerText = folder;
            config.Save(configFile);
            ApplicationConfig.Config.ReloadConfigFile();
        }

        public uint NextId()
        {
            return ++_lastId;
        }

        public void Send(byte[] frame)
        {
            Pipe.Write(frame, 0, frame.Length);
            Pipe.Flush();
        }

        /// <summary>
        /// Runs the action on the controller's thread, as the window's calls do. (Mono's
        /// Dispatcher.Invoke from another thread does not return, so this waits by itself.)
        /// </summary>
        public void OnDispatcher(Action action)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { action(); done.Set(); }));
            Assert.True(done.WaitOne(5000));
        }

        /// <summary>
        /// The next event that starts with the given text, within five seconds.
        /// </summary>
        public string Next(string start)
        {
            string e;
            while (_events.TryTake(out e, 5000))
            {
                if (e.StartsWith(start))
                {
                    return e;
                }
            }
            throw new Xunit.Sdk.XunitException("no event starting with '" + start + "'");
        }

        /// <summary>
        /// Every event so far that has not been taken.
        /// </summary>
        public string Rest()
        {
            Thread.Sleep(300);
            string rest = "";
            string e;
            while (_events.TryTake(out e))
            {
                rest += e + "\n";
            }
            return rest;
        }

        public void Dispose()
        {
            Directory.Delete(_demoFolder, true);
        }
    }
}

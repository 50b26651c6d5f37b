/*
 * Drives the audio controller from the IRP end of its named pipe through the shared IrpSide
 * fixture. A test writes frames built by Frames, then either waits with Next for the controller
 * event it expects or drains pending events with Rest; the fixture writes each event down as a
 * line of text. Window calls go through OnDispatcher so they run on the controller's thread. The
 * controller, the pipe and the id counter are shared by all tests, so each test uses its own patch
 * ids and takes frame ids from NextId, which only rises.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using NAudio.Wave;
using Xunit;

namespace TeldeVia.Tests
{
    public class AudioControllerTests : IClassFixture<IrpSide>
    {
        readonly IrpSide _irp;
        static readonly DateTime Time = DateTime.Today.AddHours(10).AddMinutes(15);

        public AudioControllerTests(IrpSide irp)
        {
            _irp = irp;
        }

        /// <summary>
        /// Wraps the samples in an audio frame for the given patch and resource. Without an id, the
        /// next fixture id is used. A non-zero checksumError is added to the checksum, so the frame
        /// arrives corrupt.
        /// </summary>
        void SendAudio(uint patchId, string resource, DateTime time, byte[] samples, uint? id = null, int checksumError = 0)
        {
            _irp.Send(Frames.Frame(id ?? _irp.NextId(), IRPMessageHeader.MsgCmd.AudioData, Frames.Audio(time, resource, patchId, samples), checksumError));
        }

        [Fact]
        public void DemoFilesBecomeCalls()
        {
            // The demo file WS9#RADIO9#10_20_30.wav holds 8000 bytes of 8 kHz, 8-bit mono audio,
            // which is one second, so its call runs from 10:20:30 to 10:20:31; the patch id at the
            // start is not checked.
            Assert.EndsWith(" RADIO9 10:20:30 10:20:31", _irp.DemoCall);
        }

        [Fact]
        public void ConfigurationGivesTheStepAndBoundsTheCallsKept()
        {
            _irp.Rest();
            // The body fields are the workstation, a bound of two calls kept, a step of 7, then
            // one resource name.
            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.ConfigurationData, Frames.Body(Time, "WS1", (ushort)2, (ushort)7, (ushort)1, "RADIO1")));
            Assert.Equal("step 7", _irp.Next("step "));

            SendAudio(301, "RADIO1", Time, new byte[10]);
            SendAudio(302, "RADIO1", Time, new byte[10]);
            SendAudio(303, "RADIO1", Time, new byte[10]);
            // The third call is one over the bound of two, so the oldest, 301, is removed and 302
            // stays.
            Assert.Equal("remove 301", _irp.Next("remove 301"));
            Assert.DoesNotContain("remove 302", _irp.Rest());

            // Replaces the configuration above with one that has a zero bound and no resource
            // names. Waiting for its step event makes sure it was handled before later tests use
            // the shared controller.
            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.ConfigurationData, Frames.Body(Time, "WS1", (ushort)0, (ushort)7, (ushort)0)));
            _irp.Next("step ");
        }

        [Fact]
        public void AudioAndEndOfCallFramesFillTheCallList()
        {
            SendAudio(501, "RADIO1", Time, new byte[100]);
            SendAudio(501, "RADIO1", Time.AddSeconds(1), new byte[100]);
            // The first call event for 501 has an empty end time, hence the trailing space.
            Assert.Equal("call 501 RADIO1 10:15:00 ", _irp.Next("call 501"));

            // The end time comes from the time in the EndOfCall frame, thirty seconds on.
            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.EndOfCall, Frames.Body(Time.AddSeconds(30), "WS1", 501u)));
            Assert.Equal("call 501 RADIO1 10:15:00 10:15:30", _irp.Next("call 501"));
        }

        [Fact]
        public void SelectingACallSendsItsTimelineAndTheSliderSeeks()
        {
            // 16000 bytes at 8000 bytes a second is two seconds of audio, hence the timeline ends
            // at 10:15:02.
            SendAudio(551, "RADIO2", Time, new byte[16000]);
            _irp.Next("call 551");

            _irp.OnDispatcher(() => _irp.Controller.SetActivePatch(551));
            Assert.Equal("position 0", _irp.Next("position "));
            Assert.Equal("timeline 10:15:00 10:15:02 0", _irp.Next("timeline "));

            // Slider value 50 on the two-second call moves playback to position 1, its middle, and
            // the timeline reports the slider value back.
            _irp.OnDispatcher(() => _irp.Controller.TimeLineSliderPositionChanged(50));
            Assert.Equal("position 1", _irp.Next("position "));
            Assert.Equal("timeline 10:15:00 10:15:02 50", _irp.Next("timeline "));
        }

        [Fact]
        public void AMonitorRequestGetsAReplyTheDecoderAccepts()
        {
            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.Monitor, Frames.Body(DateTime.Now, "WS1", 77u)));

            byte[] reply = new byte[1024];
            // The reply is taken from a single read of up to 1024 bytes, which the length check
            // below expects to hold the whole frame.
            Task<int> read = _irp.Pipe.ReadAsync(reply, 0, reply.Length);
            Assert.True(read.Wait(5000), "no reply");
            int length = read.Result;
            int header = IRPMessageHeader.HeaderLength;

            // HasValidMessageHeader stores the header's fields in static properties of
            // IRPMessageHeader, which the next lines read.
            Assert.True(IRPMessageHeader.HasValidMessageHeader(reply.Take(header).ToArray()));
            Assert.Equal((uint)IRPMessageHeader.MsgCmd.Monitor, IRPMessageHeader.MessageCmd);
            byte[] body = reply.Skip(header).Take((int)IRPMessageHeader.MessageLen.Value).ToArray();
            Assert.Equal(header + body.Length + 4, length);
            Assert.Equal((uint)(body.Sum(b => b) + (int)IRPMessageHeader.MsgCmd.Monitor), BitConverter.ToUInt32(reply, header + body.Length));
            bool success;
            IRPMonitorMessage monitor = IRPMessage.IsValidMonitorMessage(body, out success);
            Assert.True(success);
            Assert.Equal(77u, monitor.RequestID);
        }

        [Fact]
        public void ResetRemovesEveryCall()
        {
            SendAudio(601, "RADIO1", Time, new byte[10]);
            SendAudio(602, "RADIO1", Time, new byte[10]);
            _irp.Next("call 602");

            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.Reset, Frames.Body(DateTime.Now, "WS1")));
            _irp.Next("remove 601");
            _irp.Next("remove 602");
            _irp.OnDispatcher(() => _irp.Controller.SetActivePatch(602));
            Assert.DoesNotContain("timeline", _irp.Rest());
        }

        [Fact]
        public void ACorruptFrameIsDroppedAndTheNextOneStillArrives()
        {
            // The checksum is one too high, so 701 is dropped. The prefix call 70 would also match
            // 701, so the first match being 702 shows that nothing came of it.
            SendAudio(701, "RADIO1", Time, new byte[] { 1, 2, 3 }, checksumError: 1);
            SendAudio(702, "RADIO1", Time, new byte[] { 1, 2, 3 });
            Assert.StartsWith("call 702", _irp.Next("call 70"));
        }

        [Fact]
        public void AFrameWhoseIdIsNotAboveTheLastIsDropped()
        {
            uint id = _irp.NextId();
            SendAudio(801, "RADIO1", Time, new byte[10], id);
            SendAudio(802, "RADIO1", Time, new byte[10], id);
            // The IRP counts again from 1: that frame is dropped, the ones after it arrive.
            SendAudio(803, "RADIO1", Time, new byte[10], 1);
            SendAudio(804, "RADIO1", Time, new byte[10], 2);
            Assert.StartsWith("call 801", _irp.Next("call 80"));
            // The prefix call 80 also matches 802 and 803, so 804 coming next shows that neither
            // of them produced a call.
            Assert.StartsWith("call 804", _irp.Next("call 80"));
        }

        [Fact]
        public void AFrameSplitAcrossTwoReadsArrivesWhole()
        {
            byte[] frame = Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.AudioData, Frames.Audio(Time, "RADIO1", 1001, new byte[] { 1, 2, 3 }));
            // Frames puts 20 bytes of header before the body, so the first 30 bytes end inside the
            // body. The pause lets the reader see this part on its own before the rest arrives.
            _irp.Send(frame.Take(30).ToArray());
            Thread.Sleep(300);
            _irp.Send(frame.Skip(30).ToArray());
            Assert.StartsWith("call 1001", _irp.Next("call "));
        }

        [Fact]
        public void AfterTheIrpDisconnectsWithAReplyPendingTheReaderConnectsAgain()
        {
            // Two requests in one read: the second reply waits for the next read, which ends when
            // the IRP disconnects, so that reply is written to a broken pipe.
            _irp.Send(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.Monitor, Frames.Body(DateTime.Now, "WS1", 1u))
                .Concat(Frames.Frame(_irp.NextId(), IRPMessageHeader.MsgCmd.Monitor, Frames.Body(DateTime.Now, "WS1", 2u))).ToArray());
            Assert.True(_irp.Pipe.ReadAsync(new byte[1024], 0, 1024).Wait(5000), "no reply");
            _irp.Pipe.Disconnect();

            // The fixture's server stream is reused. The controller must connect to it again
            // within ten seconds, and audio sent after that must still become a call.
            Assert.True(Task.Run(() => _irp.Pipe.WaitForConnection()).Wait(10000), "TeldeVia did not connect again");
            SendAudio(1101, "RADIO1", Time, new byte[10]);
            Assert.StartsWith("call 1101", _irp.Next("call "));
        }

        [Fact]
        public void ExportWritesTheCallAsWaveAndTheForwardingFile()
        {
            byte[] samples = Enumerable.Range(0, 800).Select(i => (byte)i).ToArray();
            SendAudio(901, "RADIO1", Time, samples);
            _irp.Next("call 901");
            // Built from the same workstation, resource, patch and time as the exported call, this
            // gives the wave and forwarding paths the export is expected to use.
            EnetForwardingFile expected = new EnetForwardingFile(new CPCall("WS1", "RADIO1", 901, Time), 1);
            // Under Mono, Path.GetDirectoryName does not see the backslashes of these Windows
            // paths as separators, so the export folder is made here.
            Directory.CreateDirectory(expected.WaveFileToExport.Substring(0, expected.WaveFileToExport.LastIndexOf('\\')));

            _irp.OnDispatcher(() => _irp.Controller.ExportWaveForm(901, null));
            Assert.Equal("exporting True", _irp.Next("exporting "));
            Assert.Equal("exporting False", _irp.Next("exporting "));
            Assert.Equal("info The call was exported.", _irp.Next("info "));

            string forwardingFolder = expected.XmlFileToForward.Substring(0, expected.XmlFileToForward.LastIndexOf("forwarding_info_"));
            // The newest forwarding_info_*.xml in that folder is taken as the one this export
            // wrote.
            string forwarding = Directory.GetFiles(forwardingFolder, "forwarding_info_*.xml").OrderBy(File.GetLastWriteTime).Last();
            try
            {
                using (WaveFileReader wave = new WaveFileReader(expected.WaveFileToExport))
                {
                    Assert.Equal(new WaveFormat(8000, 8, 1), wave.WaveFormat);
                    byte[] data = new byte[1000];
                    // The buffer is larger than the 800 samples, so this checks that exactly those
                    // bytes, in order, form the wave's data.
                    Assert.Equal(samples, data.Take(wave.Read(data, 0, data.Length)));
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(forwarding);
                Assert.Equal(expected.WaveFileToExport, xml.SelectSingleNode("/forwarding_info/file_to_forward").InnerText);
            }
            finally
            {
                File.Delete(expected.WaveFileToExport);
                File.Delete(forwarding);
            }
        }
    }
}

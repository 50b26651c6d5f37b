using System;
using System.Linq;
using Xunit;

namespace TeldeVia.Tests
{
    public class IRPMessageTests
    {
        static readonly DateTime Time = new DateTime(2024, 3, 5, 10, 15, 0);

        static bool Header(byte[] frame)
        {
            return IRPMessageHeader.HasValidMessageHeader(frame.Take(IRPMessageHeader.HeaderLength).ToArray());
        }

        [Fact]
        public void AHeaderNeedsTheComplementOfItsLengthAndAKnownCommand()
        {
            byte[] frame = Frames.Frame(9, IRPMessageHeader.MsgCmd.Reset, Frames.Body(Time, "WS1"));
            Assert.True(Header(frame));
            Assert.Equal(9u, IRPMessageHeader.MessageId);

            frame[12] ^= 1;
            Assert.False(Header(frame));
            Assert.Null(IRPMessageHeader.MessageId);

            Assert.False(Header(Frames.Frame(9, (IRPMessageHeader.MsgCmd)7, new byte[0])));
        }

        [Fact]
        public void BodiesAreRejectedOnAWrongLengthAnInconsistentTimeOrMissingBytes()
        {
            bool success;
            Assert.NotNull(IRPMessage.IsValidStatusMessage(Frames.Body(Time, (ushort)1, 5u), out success));
            Assert.True(success);
            IRPMessage.IsValidStatusMessage(Frames.Body(Time, (ushort)1, 5u, new byte[1]), out success);
            Assert.False(success);

            byte[] badDayOfYear = Frames.Body(Time, "WS1");
            badDayOfYear[28]++;
            Assert.Null(IRPMessage.IsValidResetMessage(badDayOfYear, out success));

            byte[] audio = Frames.Audio(Time, "RADIO1", 3, new byte[10]);
            Assert.NotNull(IRPMessage.IsValidAudioDataMessage(audio, out success));
            Assert.Null(IRPMessage.IsValidAudioDataMessage(audio.Take(audio.Length - 1).ToArray(), out success));
            Assert.Null(IRPMessage.IsValidMonitorMessage(Frames.Body(Time, "WS1", new byte[3]), out success));

            Assert.Equal("", IRPMessage.GetStringFromBuffer(Enumerable.Repeat((byte)'A', 80).ToArray(), 0));
        }
    }
}

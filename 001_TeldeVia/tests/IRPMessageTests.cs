/*
 * Feeds hand-built frames and bodies to IRPMessageHeader and the IRPMessage parsers to check what
 * they accept: header complements and known commands, exact body lengths, a time consistent with
 * its date, and names whose lengths are counted in UTF-8 bytes.
 */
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

            // Byte 12 starts the complement of the body length, so flipping one bit breaks the
            // check, and the failed header also clears MessageId.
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
            // A body one byte longer than its fields need is rejected.
            IRPMessage.IsValidStatusMessage(Frames.Body(Time, (ushort)1, 5u, new byte[1]), out success);
            Assert.False(success);

            byte[] badDayOfYear = Frames.Body(Time, "WS1");
            // Byte 28 is the day of year, which then no longer matches the date.
            badDayOfYear[28]++;
            Assert.Null(IRPMessage.IsValidResetMessage(badDayOfYear, out success));

            byte[] audio = Frames.Audio(Time, "RADIO1", 3, new byte[10]);
            Assert.NotNull(IRPMessage.IsValidAudioDataMessage(audio, out success));
            // One of the ten announced samples is missing.
            Assert.Null(IRPMessage.IsValidAudioDataMessage(audio.Take(audio.Length - 1).ToArray(), out success));
            // Three bytes cannot hold the four-byte request id that follows the name.
            Assert.Null(IRPMessage.IsValidMonitorMessage(Frames.Body(Time, "WS1", new byte[3]), out success));
        }

        [Fact]
        public void NamesAreCountedInBytesAndMustEndWithinTheirWindow()
        {
            bool success;
            // Funk-Ä is six characters but seven UTF-8 bytes, and it is still read back whole,
            // followed by the second name.
            IRPConfigurationDataMessage config = IRPMessage.IsValidConfigurationDataMessage(Frames.Body(Time, "WS1", (ushort)20, (ushort)7, (ushort)2, "Funk-\u00C4", "RADIO2"), out success);
            Assert.Equal(new[] { "Funk-\u00C4", "RADIO2" }, config.ResourceIDList);

            IRPAudioDataMessage audio = IRPMessage.IsValidAudioDataMessage(Frames.Body(Time, "B\u00FCro", "RADIO1", 3u, 2u, new byte[] { 7, 8 }), out success);
            Assert.Equal("B\u00FCro", audio.WorkstationName);
            Assert.Equal(3u, audio.CurrentActivePatchID);
            Assert.Equal(new byte[] { 7, 8 }, audio.AudioData);

            // A 70-byte workstation name that does not end within its window makes the body fail.
            Assert.Null(IRPMessage.IsValidEndOfCallMessage(Frames.Body(Time, new string('A', 70), 5u), out success));
            Assert.False(success);
        }
    }
}

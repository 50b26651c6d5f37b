/*
 * Checks that cloning a CPCall copies its audio, so audio added to the clone follows the copied
 * bytes and leaves the original unchanged.
 */
using System;
using Xunit;

namespace TeldeVia.Tests
{
    public class CPCallTests
    {
        [Fact]
        public void ACloneCopiesTheAudioAndAddsAfterIt()
        {
            CPCall call = new CPCall("WS1", "RADIO1", 1, DateTime.Today);
            Assert.Equal(0, call.AudioStream.Length);
            // A clone of a call with no audio has an empty stream.
            Assert.Equal(0, ((CPCall)call.Clone()).CPWaveStream.Length);

            call.AddAudioData(new byte[] { 1, 2, 3 }, 3);
            CPCall clone = (CPCall)call.Clone();
            clone.AddAudioData(new byte[] { 4, 5 }, 2);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, clone.CPWaveStream.ToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, call.CPWaveStream.ToArray());
        }
    }
}

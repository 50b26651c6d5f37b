using System.Security;

namespace TeldeVia.SoundTouch
{
    /// <summary>
    /// Enumeration of all available setting IDs.
    /// </summary>
    internal enum SoundTouchSettings : int
    {
        /// <summary>
        /// Enable/disable anti-alias filter in pitch transposer (0 = off, 1 = on)
        /// </summary>
        UseAaFilter,

        /// <summary>
        /// Pitch transposer anti-alias filter length (8 .. 128 taps, default = 32)
        /// </summary>
        AaFilterLength,

        /// <summary>
        /// Enable/disable quick seeking algorithm in tempo changer routine
        /// (enabling quick seeking lowers CPU utilization but causes a minor sound
        /// quality compromising).
        /// </summary>
        UseQuickSeek,

        /// <summary>
        /// Time-stretch algorithm single processing sequence length in milliseconds. This determines
        /// to how long sequences the original sound is chopped in the time-stretch algorithm.
        /// </summary>
        SequenceMs,

        /// <summary>
        /// Time-stretch algorithm seeking window length in milliseconds for algorithm that finds the 
        /// best possible overlapping location. This determines from how wide window the algorithm
        /// may look for an optimal joining location when mixing the sound sequences back together.
        /// </summary>
        SeekWindowMs,

        /// <summary>
        /// Time-stretch algorithm overlap length in milliseconds. When the chopped sound sequences
        /// are mixed back together, to form a continuous sound stream, this parameter defines over
        /// how long period the two consecutive sequences are let to overlap each other.
        /// </summary>
        OverlapMs
    }
}

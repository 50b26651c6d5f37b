/*
 * Keeps one call's identity and timing together with its raw audio. Audio bytes are appended into
 * a growing in-memory buffer, and AudioStream wraps that same buffer as an NAudio wave stream
 * using the CP_AUDIO_FORMAT sample rate, bit depth and channel count, so it sees all data appended
 * so far. The private offset marks where the next append goes, because reading through the wrapper
 * moves the shared buffer's position. Clone copies the audio bytes into a fresh buffer, so the
 * copy and the original do not share stream state.
 */
using NAudio.Wave;
using System;
using System.IO;

namespace TeldeVia
{
    public class CPCall : ICloneable
    {
        private MemoryStream _CPWaveStream;
        private WaveFormat _waveFormat = new WaveFormat((int)CP_AUDIO_FORMAT.SAMPLING_FREQUENCY, (int)CP_AUDIO_FORMAT.SAMPLE_BIT, (int)CP_AUDIO_FORMAT.CHANNEL);
        private RawSourceWaveStream _audioStream;

        private string _workstationName;
        private string _resourceID;
        private uint _patchID;
        private DateTime _startTime;
        private DateTime _stopTime;
        /// <summary>
        /// Null until a packet time is recorded; neither constructor sets a value.
        /// </summary>
        private DateTime? _lastAudioPacketTime;

        public CPCall()
        {
            this.WorkstationName = "";
            this.ResourceID = "";
            this.PatchID = 0;
            this.StartTime = DateTime.Now;
        }

        public CPCall(string workstationName, string resourceID, uint patchID, DateTime startTime)
        {
            this.WorkstationName = workstationName;
            this.ResourceID = resourceID;
            this.PatchID = patchID;
            this.StartTime = startTime;
            // Stop starts equal to start, so a call with no audio has zero length;
            // AddDemoAudioData later moves StopTime forward.
            this.StopTime = startTime;
            this.LastAudioPacketTime = null;
        }

        public DateTime StopTime
        {
            get
            {
                return _stopTime;
            }
            set
            {
                _stopTime = value;
            }
        }
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }
        public DateTime? LastAudioPacketTime
        {
            get
            {
                return _lastAudioPacketTime;
            }
            set
            {
                _lastAudioPacketTime = value;
            }
        }
        public uint PatchID
        {
            get
            {
                return _patchID;
            }
            set
            {
                _patchID = value;
            }
        }
        public string ResourceID
        {
            get
            {
                return _resourceID;
            }
            set
            {
                _resourceID = value;
            }
        }
        public string WorkstationName
        {
            get
            {
                return _workstationName;
            }
            set
            {
                _workstationName = value;
            }
        }

        public MemoryStream CPWaveStream
        {
            // Created on first use with the configured initial capacity; the buffer grows past
            // that as data is appended.
            get { return _CPWaveStream ?? (_CPWaveStream = new MemoryStream((int)CP_AUDIO_FORMAT.INITIAL_BUFFER_SIZE)); }
            set { _CPWaveStream = value; }
        }

        public RawSourceWaveStream AudioStream
        {
            get
            {
                // Built lazily over the same buffer, so it reads the bytes CPWaveStream holds
                // rather than a copy.
                if (_audioStream == null)
                    _audioStream = new RawSourceWaveStream(CPWaveStream, _waveFormat);
                return _audioStream;
            }
            protected set
            {
                _audioStream = value;
            }
        }

        /// <summary>
        /// Write position for the next append, kept equal to the buffer length after each write.
        /// Reading through AudioStream moves CPWaveStream.Position, and writing at that position
        /// would overwrite audio instead of appending.
        /// </summary>
        private long offset = 0;
        
        public void AddAudioData(byte[] data, int length)
        {
            CPWaveStream.Position = offset;
            CPWaveStream.Write(data, 0, length);
            offset = CPWaveStream.Length;

            // A new wrapper replaces the old one after every append; a caller still holding the
            // previous AudioStream keeps that earlier object.
            _audioStream = new RawSourceWaveStream(CPWaveStream, _waveFormat);
        }

        public void AddDemoAudioData(string audioFile)
        {
            CPWaveStream.Position = offset;
            int read;
            using (Stream audioStream = new WaveFileReader(audioFile))
            {
                // WaveFileReader reports only the length of the sample data, so the file's header
                // is not copied into the buffer.
                byte[] bytes = new byte[audioStream.Length];
                // A single Read is used; read, not bytes.Length, decides how much is copied and
                // how far StopTime moves.
                read = audioStream.Read(bytes, 0, bytes.Length);
                CPWaveStream.Write(bytes, 0, read);
            }
            offset = CPWaveStream.Length;

            _audioStream = new RawSourceWaveStream(CPWaveStream, _waveFormat);

            // Every 8000 bytes read add one second: a file with 24000 data bytes moves StopTime 3
            // seconds later.
            double calllenght = (double)read / 8000;
            StopTime = StopTime.AddSeconds(calllenght);
        }

        #region Clone Member

        public Object Clone()
        {
            // The constructor sets StopTime to StartTime, so the source's StopTime has to be
            // copied afterwards.
            CPCall clone = new CPCall(this.WorkstationName, this.ResourceID, this.PatchID, this.StartTime);
            clone.StopTime = this.StopTime;
            clone.LastAudioPacketTime = this.LastAudioPacketTime;

            clone._CPWaveStream = new MemoryStream((int)CP_AUDIO_FORMAT.INITIAL_BUFFER_SIZE);
            // MemoryStream.WriteTo copies the whole buffer regardless of the source's current
            // Position, so a partly read source still clones completely.
            this.CPWaveStream.WriteTo(clone._CPWaveStream);
            clone.offset = this.offset;
            // The clone gets its own wrapper over its own buffer; reading either call's audio does
            // not move the other's position.
            clone.AudioStream = new RawSourceWaveStream(clone._CPWaveStream, _waveFormat);

            return clone;
        }
        #endregion
    }
}

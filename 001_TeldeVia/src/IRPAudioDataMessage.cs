/*
 * Carries one audio message: its time, workstation, resource, active patch ID and the audio bytes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace TeldeVia
{
    public class IRPAudioDataMessage
    {
        private DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        private string _workstationName;
        public string WorkstationName
        {
            get { return _workstationName; }
            set { _workstationName = value; }
        }

        private string _resourceID;
        public string ResourceID
        {
            get { return _resourceID; }
            set { _resourceID = value; }
        }

        private uint _currentActivePatchID;
        public uint CurrentActivePatchID
        {
            get { return _currentActivePatchID; }
            set { _currentActivePatchID = value; }
        }

        private List<byte> _audioData;
        public List<byte> AudioData
        {
            get
            {
                // AudioData is created empty on first read, so it never reads as null; assigning
                // null only makes the next read create a fresh empty list.
                if (_audioData == null)
                {
                    _audioData = new List<byte>();
                }
                return _audioData;
            }
            set { _audioData = value; }
        }

    }
}

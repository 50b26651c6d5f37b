/*
 * Holds a status message: its time, the number of active patches as a 16-bit count, and the
 * current active patch ID.
 */
using System;

namespace TeldeVia
{
    public class IRPStatusMessage
    {
        private DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        private UInt16 _numberOfActivePatches;
        public UInt16 NumberOfActivePatches
        {
            get { return _numberOfActivePatches; }
            set { _numberOfActivePatches = value; }
        }

        private uint _currentActivePatchID;
        public uint CurrentActivePatchID
        {
            get { return _currentActivePatchID; }
            set { _currentActivePatchID = value; }
        }
    }
}

/*
 * Holds an end-of-call message: its time, the workstation name and the patch ID it refers to, with
 * no logic of its own.
 */
using System;

namespace TeldeVia
{
    public class IRPEndOfCallMessage
    {
        private DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }
        private String _workstationName;
        public String WorkstationName
        {
            get { return _workstationName; }
            set { _workstationName = value; }
        }

        private uint _currentActivePatchID;
        public uint CurrentActivePatchID
        {
            get { return _currentActivePatchID; }
            set { _currentActivePatchID = value; }
        }
    }
}

/*
 * Holds the time and workstation name of a reset message; it carries no logic.
 */
using System;

namespace TeldeVia
{
    public class IRPResetMessage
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
    }
}

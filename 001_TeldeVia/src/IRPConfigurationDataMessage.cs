/*
 * Holds a configuration message: its time, workstation, two 16-bit buffer settings, a resource
 * count and the resource ID list.
 */
using System;
using System.Collections.Generic;

namespace TeldeVia
{
    public class IRPConfigurationDataMessage
    {
        DateTime _time;
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        string _workstationName;
        public string WorkstationName
        {
            get { return _workstationName; }
            set { _workstationName = value; }
        }

        UInt16 _irpBufferSize;
        public UInt16 IrpBufferSize
        {
            get { return _irpBufferSize; }
            set { _irpBufferSize = value; }
        }

        UInt16 _irpStepSize;
        public UInt16 IrpStepSize
        {
            get { return _irpStepSize; }
            set { _irpStepSize = value; }
        }

        /// <summary>
        /// NumberOfResources is stored on its own; nothing here keeps it equal to
        /// ResourceIDList.Count.
        /// </summary>
        private UInt16 _numberOfResources;
        public UInt16 NumberOfResources
        {
            get { return _numberOfResources; }
            set { _numberOfResources = value; }
        }

        private List<string> _resourceIDList;
        public List<string> ResourceIDList
        {
            get
            {
                // Created empty on first read, so reading the list never gives null.
                if (_resourceIDList == null)
                {
                    _resourceIDList = new List<string>();
                }
                return _resourceIDList;
            }
            set { _resourceIDList = value; }
        }
    }
}

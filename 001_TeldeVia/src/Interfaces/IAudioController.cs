/*
 * Declares the events an audio controller offers to its listeners, one delegate per event, each
 * taking a single argument object. A listener attaches handlers to the seven IAudioController
 * events and reads the data it needs from the argument: a patch ID, a playback position, time-line
 * bounds, an export flag or info text. The argument classes hold no logic, and each property reads
 * and writes one backing field.
 */
using System;

namespace TeldeVia.Interfaces
{
    /// <summary>
    /// Handlers receive only the argument object, with no sender parameter as in the standard
    /// EventHandler pattern.
    /// </summary>
    public delegate void UpdateCallListSelectionEventHandler(UpdateCallListSelectionEventArgs e);
    /// <summary>
    /// Removal and update share CallListItemEventArgs, so both carry the same patch ID, resource
    /// name and start and end time strings.
    /// </summary>
    public delegate void RemoveCallListItemEventHandler(CallListItemEventArgs e);
    public delegate void UpdateCallListItemEventHandler(CallListItemEventArgs e);
    public delegate void UpdateTimeLineEventHandler(TimeLineEventArgs e);
    public delegate void AudioPositionUpdateEventHandler(AudioPositionUpdateEventArgs e);
    public delegate void CallExportStatusEventHandler(CallExportEventArgs e);
    public delegate void InfoMessageEventHandler(InfoMessageEventArgs e);

    /// <summary>
    /// Declares events only, with no methods; whatever implements it raises them and listeners
    /// subscribe.
    /// </summary>
    public interface IAudioController
    {
        event AudioPositionUpdateEventHandler AudioPositionUpdate;
        event RemoveCallListItemEventHandler RemoveCallListItem;
        event UpdateCallListItemEventHandler UpdateCallListItem;
        event UpdateTimeLineEventHandler UpdateTimeLine;
        event CallExportStatusEventHandler CallExportStatus;
        event InfoMessageEventHandler InfoMessage;
        event UpdateCallListSelectionEventHandler UpdateCallListSelection;
    }
    /// <summary>
    /// Carries nothing but a patch ID for the call-list selection.
    /// </summary>
    public class UpdateCallListSelectionEventArgs : EventArgs
    {
        private uint _patchID;
        public uint PatchID { get { return _patchID; } set { _patchID = value; } }
    }
    /// <summary>
    /// Enable true shows Message in the info window, false closes it.
    /// </summary>
    public class InfoMessageEventArgs : EventArgs
    {
        private bool _enable;
        private string _message;
        public bool Enable { get { return _enable; } set { _enable = value; } }
        public string Message { get { return _message; } set { _message = value; } }
    }
    public class CallExportEventArgs : EventArgs
    {
        private bool _callIsExporting;
        public bool CallIsExporting { get { return _callIsExporting; } set { _callIsExporting = value; } }
    }
    public class AudioPositionUpdateEventArgs : EventArgs
    {
        private double _position;
        public double Position { get { return _position; } set { _position = value; } }
    }
    public class CallListItemEventArgs : EventArgs
    {
        private uint _patchID;
        private string _resourceName;
        /// <summary>
        /// Call times are held as strings, so any date formatting must be done before they are set.
        /// </summary>
        private string _callStartTime;
        private string _callEndTime;
        public string ResourceName { get { return _resourceName; } set { _resourceName = value; } }
        public string CallStartTime { get { return _callStartTime; } set { _callStartTime = value; } }
        public string CallEndTime { get { return _callEndTime; } set { _callEndTime = value; } }
        public uint PatchID { get { return _patchID; } set { _patchID = value; } }
    }
    /// <summary>
    /// Pairs the start and stop time text with a numeric slider position, so one event updates the
    /// labels and the slider together.
    /// </summary>
    public class TimeLineEventArgs : EventArgs
    {
        private string _startTime;
        private string _stopTime;
        /// <summary>
        /// A double with no range check, so any value set here reaches the handler unchanged.
        /// </summary>
        private double _sliderPosition;
        public string StartTime { get { return _startTime; } set { _startTime = value; } }
        public string StopTime { get { return _stopTime; } set { _stopTime = value; } }
        public double SliderPosition { get { return _sliderPosition; } set { _sliderPosition = value; } }
    }

}

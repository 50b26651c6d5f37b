/*
 * Declares the events a client pipe raises as messages arrive, with one delegate and one argument
 * class per message kind. Each argument class wraps a single IRP message object in its Message
 * property. IClientPipe exposes five of these events: status, configuration data, audio data, end
 * of call and application exit. The monitor and reset delegates and argument classes are declared
 * here but have no matching event on the interface.
 */
using System;

namespace TeldeVia.Interfaces
{
    /// <summary>
    /// Like the audio-controller delegates, each of these takes only its argument object, with no
    /// sender.
    /// </summary>
    public delegate void ClientPipeStatusEventHandler(ClientPipeStatusEventArgs e);
    public delegate void ClientPipeConfigurationDataEventHandler(ClientPipeConfigurationDataEventArgs e);
    public delegate void ClientPipeAudioDataEventHandler(ClientPipeAudioDataEventArgs e);
    public delegate void ClientPipeEndOfCallEventHandler(ClientPipeEndOfCallEventArgs e);
    public delegate void ClientPipeApplicationExitEventHandler(ClientPipeApplicationExitEventArgs e);
    public delegate void ClientPipeMonitorEventHandler(ClientPipeMonitorEventArgs e);
    public delegate void ClientPipeResetEventHandler(ClientPipeResetEventArgs e);
    public interface IClientPipe
    {
        event ClientPipeStatusEventHandler ClientPipeStatusMessage;
        event ClientPipeConfigurationDataEventHandler ClientPipeConfigurationDataMessage;
        event ClientPipeAudioDataEventHandler ClientPipeAudioDataMessage;
        event ClientPipeEndOfCallEventHandler ClientPipeEndOfCallMessage;
        event ClientPipeApplicationExitEventHandler ClientPipeApplicationExitMessage;
    }
    /// <summary>
    /// Each wrapper keeps whatever message reference it is given; the setter has no null check.
    /// </summary>
    public class ClientPipeStatusEventArgs : EventArgs
    {
        private IRPStatusMessage _msg;
        public IRPStatusMessage Message { get { return _msg; } set { _msg = value; } }
    }
    public class ClientPipeConfigurationDataEventArgs : EventArgs
    {
        private IRPConfigurationDataMessage _msg;
        public IRPConfigurationDataMessage Message { get { return _msg; } set { _msg = value; } }
    }
    public class ClientPipeAudioDataEventArgs : EventArgs
    {
        private IRPAudioDataMessage _msg;
        public IRPAudioDataMessage Message { get { return _msg; } set { _msg = value; } }
    }
    public class ClientPipeEndOfCallEventArgs : EventArgs
    {
        private IRPEndOfCallMessage _msg;
        public IRPEndOfCallMessage Message { get { return _msg; } set { _msg = value; } }
    }
    public class ClientPipeApplicationExitEventArgs : EventArgs
    {
        private IRPApplicationExitMessage _msg;
        public IRPApplicationExitMessage Message { get { return _msg; } set { _msg = value; } }
    }
    /// <summary>
    /// The monitor and reset wrappers follow the same single-field pattern as the five event
    /// arguments above.
    /// </summary>
    public class ClientPipeMonitorEventArgs : EventArgs
    {
        private IRPMonitorMessage _msg;
        public IRPMonitorMessage Message { get { return _msg; } set { _msg = value; } }
    }
    public class ClientPipeResetEventArgs : EventArgs
    {
        private IRPResetMessage _msg;
        public IRPResetMessage Message { get { return _msg; } set { _msg = value; } }
    }
}

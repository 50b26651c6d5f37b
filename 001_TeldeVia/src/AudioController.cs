/*
 * Keeps calls in arrival order, appends each audio packet to its call by patch ID, and plays or
 * exports one selected call through NAudio. Playback positions are byte offsets into the raw
 * audio. While no player is open the offset waits in _startPosition, and OpenPlayback moves it
 * onto a stream over a copy of the call. A 200 ms timer while playing, and every seek, stop or
 * selection, push the position to the clock and timeline events. Exports run on a thread of their
 * own and post their result back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using NAudio.Wave;
using TeldeVia.Interfaces;

namespace TeldeVia
{
    /// <summary>
    /// The player's core, one per process: receives the calls over the IRP pipe, keeps them, plays
    /// the selected one and exports it. The pipe's messages arrive on its reading thread and are
    /// handled on the dispatcher of the thread that created the controller, so every event reaches
    /// its handlers there.
    /// </summary>
    public class AudioController : IAudioController
    {
        public delegate void OnReplyMonitorMessageHandler(IRPMonitorMessage replyMsg);

        /// <summary>
        /// Back and Forward step until the IRP's configuration message gives its own.
        /// </summary>
        private const int DEFAULT_STEP_SIZE_IN_SECONDS = 5;
        /// <summary>
        /// Raw audio bytes in one second of call time. It stays fixed when AudioSpeed changes the
        /// rate the device is given, so seeking, step sizes and the timeline count seconds of the
        /// recording, not of listening.
        /// </summary>
        private const int BYTES_PER_SECOND = (int)CP_AUDIO_FORMAT.SAMPLING_FREQUENCY * (int)CP_AUDIO_FORMAT.CHANNEL * (int)CP_AUDIO_FORMAT.SAMPLE_BIT / 8;
        private const string TIME_FORMAT = "HH:mm:ss";

        /// <summary>
        /// Built by the first read of Instance; the thread doing that read supplies the dispatcher
        /// that every handler and event runs on.
        /// </summary>
        private static AudioController _instance;

        private readonly Dispatcher _dispatcher;
        private readonly DispatcherTimer _positionTimer;
        private readonly ClientPipe _clientPipe;
        private readonly List<CPCall> _calls = new List<CPCall>();
        /// <summary>
        /// The selected call; null until SetActivePatch finds one, and again after a reset or when
        /// trimming removes it.
        /// </summary>
        private CPCall _activeCall;
        /// <summary>
        /// Opened together with _playbackStream by OpenPlayback and dropped by ClosePlayback; null
        /// means the next Play must open a new player.
        /// </summary>
        private IWavePlayer _waveOut;
        private WaveStream _playbackStream;
        /// <summary>
        /// Where playback of the active call starts, in bytes, while nothing is open.
        /// </summary>
        private long _startPosition;
        private int _stepSize = DEFAULT_STEP_SIZE_IN_SECONDS;
        /// <summary>
        /// The most calls kept; 0 until the configuration message sets it, and then no bound.
        /// </summary>
        private int _bufferSize;
        private float _audioSpeed = 1.0f;
        /// <summary>
        /// Raised before each monitor reply, so the first reply carries 1; only the pipe's thread
        /// touches it.
        /// </summary>
        private uint _replyMessageID;
        private int _exportSequenceNumber;

        #region Events
        public event AudioPositionUpdateEventHandler AudioPositionUpdate;
        public event RemoveCallListItemEventHandler RemoveCallListItem;
        public event UpdateCallListItemEventHandler UpdateCallListItem;
        public event UpdateTimeLineEventHandler UpdateTimeLine;
        public event CallExportStatusEventHandler CallExportStatus;
        public event InfoMessageEventHandler InfoMessage;
        public event UpdateCallListSelectionEventHandler UpdateCallListSelection;
        public event Action<PlaybackState> AudioPlayerStatus;
        public event Action<int> AudioStepTime;
        public event Action AudioSpeedChanged;
        /// <summary>
        /// Raised on the pipe's thread, so ClientPipe writes the reply in the same pass.
        /// </summary>
        public event OnReplyMonitorMessageHandler OnReplyMonitorMessage;
        #endregion

        public static AudioController Instance
        {
            get { return _instance ?? (_instance = new AudioController()); }
        }

        /// <summary>
        /// Every handler is attached before StartReceiving, and all but the monitor handler are
        /// posted to the dispatcher, so the pipe's thread never raises the UI events itself.
        /// </summary>
        private AudioController()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _positionTimer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher);
            _positionTimer.Interval = TimeSpan.FromMilliseconds(200);
            _positionTimer.Tick += (sender, e) => SendPosition();

            _clientPipe = new ClientPipe();
            _clientPipe.SetController(this);
            _clientPipe.ClientPipeStatusMessage += e => OnDispatcher(() => ClientPipe_Status(e.Message));
            _clientPipe.ClientPipeConfigurationDataMessage += e => OnDispatcher(() => ClientPipe_ConfigurationData(e.Message));
            _clientPipe.ClientPipeAudioDataMessage += e => OnDispatcher(() => ClientPipe_AudioData(e.Message));
            _clientPipe.ClientPipeEndOfCallMessage += e => OnDispatcher(() => ClientPipe_EndOfCall(e.Message));
            _clientPipe.ClientPipeApplicationExitMessage += e => OnDispatcher(() => ClientPipe_ApplicationExit(e.Message));
            _clientPipe.ClientPipeResetMessage += e => OnDispatcher(() => ClientPipe_Reset(e.Message));
            _clientPipe.ClientPipeMonitorMessage += ClientPipe_Monitor;
            _clientPipe.StartReceiving();

            // Posted rather than run here, so handlers attached to Instance right after it is
            // built still get the demo calls' list items.
            if (ApplicationConfig.Config.DemoMode)
            {
                OnDispatcher(LoadDemoCalls);
            }
        }

        private void OnDispatcher(Action action)
        {
            // Queues and returns at once; actions posted at the same priority run in the order
            // posted, so pipe messages keep their order.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        #region Pipe messages
        private void ClientPipe_Status(IRPStatusMessage msg)
        {
            Logger.Instance.AddToLog("IRP status: " + msg.NumberOfActivePatches + " active patches, current patch " + msg.CurrentActivePatchID);
        }

        private void ClientPipe_ConfigurationData(IRPConfigurationDataMessage msg)
        {
            // A buffer size smaller than the list trims the oldest calls at once.
            _stepSize = msg.IrpStepSize;
            _bufferSize = msg.IrpBufferSize;
            InvokeAudioStepTime();
            RemoveOldCalls();
        }

        private void ClientPipe_AudioData(IRPAudioDataMessage msg)
        {
            // A patch ID not yet kept starts a new call, with the packet's time as its start;
            // later packets only append.
            CPCall call = FindCall(msg.CurrentActivePatchID);
            bool isNewCall = call == null;
            if (isNewCall)
            {
                call = new CPCall(msg.WorkstationName, msg.ResourceID, msg.CurrentActivePatchID, msg.Time);
                _calls.Add(call);
            }
            // Audio reaching the active call while it plays lengthens the live call, so
            // LengthSeconds and the timeline's end grow, but the playing copy does not.
            call.AddAudioData(msg.AudioData.ToArray(), msg.AudioData.Count);
            call.LastAudioPacketTime = msg.Time;

            // Only a new call adds a list row, with no end time yet, and only then can the list
            // exceed the buffer size: with a size of 3, the fourth patch is added and then the
            // first is removed.
            if (isNewCall)
            {
                UpdateCallListItem?.Invoke(CallListItemArgs(call, ""));
                RemoveOldCalls();
            }
        }

        private void ClientPipe_EndOfCall(IRPEndOfCallMessage msg)
        {
            CPCall call = FindCall(msg.CurrentActivePatchID);
            if (call != null)
            {
                call.StopTime = msg.Time;
                UpdateCallListItem?.Invoke(CallListItemArgs(call, call.StopTime.ToString(TIME_FORMAT)));
            }
        }

        private void ClientPipe_Monitor(ClientPipeMonitorEventArgs e)
        {
            // The reply echoes the request's ID and carries this machine's name and the local
            // time.
            IRPMonitorMessage reply = new IRPMonitorMessage()
            {
                Time = DateTime.Now,
                WorkstationName = Environment.MachineName,
                RequestID = e.Message.RequestID,
                MessageID = ++_replyMessageID
            };
            OnReplyMonitorMessage?.Invoke(reply);
        }

        private void ClientPipe_Reset(IRPResetMessage msg)
        {
            // Stop runs while the old call is still active, so the display gets its position 0
            // before the selection is cleared; each list row is then removed before the list is
            // emptied.
            Stop();
            _activeCall = null;
            foreach (CPCall call in _calls)
            {
                RemoveCallListItem?.Invoke(new CallListItemEventArgs() { PatchID = call.PatchID });
            }
            _calls.Clear();
        }

        private void ClientPipe_ApplicationExit(IRPApplicationExitMessage msg)
        {
            Logger.Instance.AddToLog("Application exit requested by " + msg.WorkstationName);
            Stop();
            _clientPipe.Close();
            // Ends the dispatcher's loop, and with it the application.
            _dispatcher.InvokeShutdown();
        }
        #endregion

        #region Calls
        private CPCall FindCall(uint patchID)
        {
            return _calls.Find(call => call.PatchID == patchID);
        }

        private static CallListItemEventArgs CallListItemArgs(CPCall call, string callEndTime)
        {
            return new CallListItemEventArgs()
            {
                PatchID = call.PatchID,
                ResourceName = call.ResourceID,
                CallStartTime = call.StartTime.ToString(TIME_FORMAT),
                CallEndTime = callEndTime
            };
        }

        /// <summary>
        /// Past the configured buffer size the oldest calls go.
        /// </summary>
        private void RemoveOldCalls()
        {
            // Runs only while a limit is set: with a size of 2 and 4 calls, the two oldest go.
            // Removing the active call stops it first, which still sends its reset position, and
            // then clears the selection.
            while (_bufferSize > 0 && _calls.Count > _bufferSize)
            {
                CPCall oldest = _calls[0];
                _calls.RemoveAt(0);
                if (oldest == _activeCall)
                {
                    Stop();
                    _activeCall = null;
                }
                RemoveCallListItem?.Invoke(new CallListItemEventArgs() { PatchID = oldest.PatchID });
            }
        }

        private void LoadDemoCalls()
        {
            // Demo calls go into the list as they are, with their end times, and are not trimmed
            // to the buffer size.
            foreach (DemoCall call in DemoEngine.Instance.DemoCalls)
            {
                _calls.Add(call);
                UpdateCallListItem?.Invoke(CallListItemArgs(call, call.StopTime.ToString(TIME_FORMAT)));
            }
        }
        #endregion

        #region Playback
        public bool IsPlaying
        {
            get { return _waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing; }
        }

        /// <summary>
        /// One of the speed list's values, 0.5 to 2; playback runs at that multiple of the call's
        /// sample rate.
        /// </summary>
        public float AudioSpeed
        {
            get { return _audioSpeed; }
            set
            {
                if (value == _audioSpeed)
                {
                    return;
                }
                _audioSpeed = value;
                if (_playbackStream != null)
                {
                    // Reopened at the same place with the new rate.
                    bool wasPlaying = IsPlaying;
                    // The byte offset is kept because it does not depend on the rate; a paused
                    // call stays closed and the next Play opens it at the new speed from here.
                    long position = _playbackStream.Position;
                    ClosePlayback();
                    _startPosition = position;
                    if (wasPlaying)
                    {
                        Play();
                    }
                }
                AudioSpeedChanged?.Invoke();
            }
        }

        public void InvokeAudioStepTime()
        {
            AudioStepTime?.Invoke(_stepSize);
        }

        public void SetActivePatch(uint patchID)
        {
            CPCall call = FindCall(patchID);
            if (call == null)
            {
                return;
            }
            // Selecting the call already active keeps its playback; another call stops the old one
            // first, while it is still active, and then starts from its beginning.
            if (call != _activeCall)
            {
                Stop();
                _activeCall = call;
            }
            SendPosition();
        }

        public void Play()
        {
            if (_activeCall == null)
            {
                return;
            }
            // After Pause the player is still open and resumes where it stopped; otherwise a new
            // one opens at _startPosition.
            if (_waveOut == null)
            {
                OpenPlayback();
            }
            _waveOut.Play();
            _positionTimer.Start();
            AudioPlayerStatus?.Invoke(PlaybackState.Playing);
        }

        public void Pause()
        {
            if (_waveOut != null)
            {
                _waveOut.Pause();
            }
            _positionTimer.Stop();
            AudioPlayerStatus?.Invoke(PlaybackState.Paused);
        }

        public void Stop()
        {
            // Closing the player and zeroing _startPosition makes the next Play start the call
            // from the beginning.
            ClosePlayback();
            _startPosition = 0;
            if (_activeCall != null)
            {
                SendPosition();
            }
            AudioPlayerStatus?.Invoke(PlaybackState.Stopped);
        }

        /// <summary>
        /// Back by the step size, and play.
        /// </summary>
        public void Repeat()
        {
            // Seek clamps the target: at 3 seconds with a step of 5, playback restarts at 0.
            Seek(CurrentSeconds() - _stepSize);
            Play();
        }

        /// <summary>
        /// Forward by the step size, and play.
        /// </summary>
        public void Skip()
        {
            Seek(CurrentSeconds() + _stepSize);
            Play();
        }

        /// <summary>
        /// The slider runs from 0 to 100 over the call.
        /// </summary>
        public void TimeLineSliderPositionChanged(double sliderPosition)
        {
            // For example, 50 on a 120-second call seeks to 60 seconds.
            Seek(sliderPosition / 100 * LengthSeconds());
        }

        public void MainWindow_Activated()
        {
            // The window selects the active call again, which sends its timeline.
            if (_activeCall != null)
            {
                UpdateCallListSelection?.Invoke(new UpdateCallListSelectionEventArgs() { PatchID = _activeCall.PatchID });
            }
        }

        public void MainWindow_DeActivated()
        {
            Stop();
        }

        /// <summary>
        /// Plays a copy of the active call, so audio still arriving for it does not move the
        /// playback position.
        /// </summary>
        private void OpenPlayback()
        {
            CPCall copy = (CPCall)_activeCall.Clone();
            // The device is told the sample rate times the speed, truncated to whole hertz: at 0.5
            // the same bytes last twice as long and sound lower.
            _playbackStream = new RawSourceWaveStream(copy.CPWaveStream,
                new WaveFormat((int)((int)CP_AUDIO_FORMAT.SAMPLING_FREQUENCY * _audioSpeed), (int)CP_AUDIO_FORMAT.SAMPLE_BIT, (int)CP_AUDIO_FORMAT.CHANNEL));
            _playbackStream.Position = Math.Min(_startPosition, _playbackStream.Length);

            WaveOutEvent waveOut = new WaveOutEvent() { DeviceNumber = GetAudioDeviceNumber() };
            waveOut.PlaybackStopped += WaveOut_PlaybackStopped;
            waveOut.Init(_playbackStream);
            // The configured level is divided by 100 for NAudio's volume scale: 60 gives 0.6.
            waveOut.Volume = ApplicationConfig.Config.AudioOutputLevel / 100f;
            _waveOut = waveOut;
        }

        private void ClosePlayback()
        {
            _positionTimer.Stop();
            if (_waveOut != null)
            {
                // The handler comes off before Stop, so a player stopped here does not post a
                // second Stop that would close a player opened later.
                _waveOut.PlaybackStopped -= WaveOut_PlaybackStopped;
                _waveOut.Stop();
                _waveOut.Dispose();
                _waveOut = null;
            }
            _playbackStream = null;
        }

        /// <summary>
        /// The end of the audio: the next Play starts the call again.
        /// </summary>
        private void WaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // The event can arrive off the dispatcher thread, so Stop is posted there; an end of
            // the audio and a stop from a device error both close the player and rewind.
            OnDispatcher(Stop);
        }

        /// <summary>
        /// The output device named in the configuration, else the default device.
        /// </summary>
        private static int GetAudioDeviceNumber()
        {
            string deviceName = ApplicationConfig.Config.AudioDeviceName;
            for (int device = 0; device < WaveOut.DeviceCount; device++)
            {
                // A prefix match: the first device whose name starts with the configured name
                // wins, and an empty name matches none, falling through to -1.
                if (!string.IsNullOrEmpty(deviceName) && WaveOut.GetCapabilities(device).ProductName.StartsWith(deviceName))
                {
                    return device;
                }
            }
            return -1;
        }

        private void Seek(double seconds)
        {
            // The target is clamped between 0 and the call's length in seconds, then turned into
            // bytes; an open stream moves at once, otherwise the offset waits for the next
            // OpenPlayback.
            long position = (long)(Math.Max(0, Math.Min(seconds, LengthSeconds())) * BYTES_PER_SECOND);
            if (_playbackStream != null)
            {
                _playbackStream.Position = position;
            }
            else
            {
                _startPosition = position;
            }
            SendPosition();
        }

        private double CurrentSeconds()
        {
            return (double)(_playbackStream != null ? _playbackStream.Position : _startPosition) / BYTES_PER_SECOND;
        }

        private double LengthSeconds()
        {
            return _activeCall == null ? 0 : (double)_activeCall.CPWaveStream.Length / BYTES_PER_SECOND;
        }

        /// <summary>
        /// The clock gets the position in seconds; the timeline shows the call's start and the end
        /// of its audio, and the slider the position from 0 to 100.
        /// </summary>
        private void SendPosition()
        {
            if (_activeCall == null)
            {
                return;
            }
            double seconds = CurrentSeconds();
            double length = LengthSeconds();
            AudioPositionUpdate?.Invoke(new AudioPositionUpdateEventArgs() { Position = seconds });
            // The stop time is the start plus the audio's length, as 10:00:00 plus 95 seconds
            // gives 10:01:35; with no audio yet the slider gets 0 instead of a division by zero.
            UpdateTimeLine?.Invoke(new TimeLineEventArgs()
            {
                StartTime = _activeCall.StartTime.ToString(TIME_FORMAT),
                StopTime = _activeCall.StartTime.AddSeconds(length).ToString(TIME_FORMAT),
                SliderPosition = length > 0 ? seconds / length * 100 : 0
            });
        }
        #endregion

        #region Export
        /// <summary>
        /// Writes the call as WAV where the e-Net forwarding file expects it, then forwards it to
        /// each destination printer, or through the forwarding file when none is given. It runs on
        /// its own thread; the outcome comes back as events on the dispatcher.
        /// </summary>
        public void ExportWaveForm(uint patchID, List<Printer> destPrinterList)
        {
            // An unknown patch ID returns without any export status event.
            CPCall call = FindCall(patchID);
            if (call == null)
            {
                return;
            }
            // The thread works on a copy, so packets arriving meanwhile change neither what is
            // written nor the list's call.
            CPCall copy = (CPCall)call.Clone();
            int sequenceNumber = ++_exportSequenceNumber;
            CallExportStatus?.Invoke(new CallExportEventArgs() { CallIsExporting = true });

            Thread exportThread = new Thread(() => Export(copy, sequenceNumber, destPrinterList));
            exportThread.IsBackground = true;
            exportThread.Start();
        }

        private void Export(CPCall call, int sequenceNumber, List<Printer> destPrinterList)
        {
            string message;
            try
            {
                EnetForwardingFile forwardingFile = new EnetForwardingFile(call, sequenceNumber);
                Directory.CreateDirectory(Path.GetDirectoryName(forwardingFile.WaveFileToExport));
                // Rewound because CreateWaveFile writes from the stream's current position to its
                // end.
                call.AudioStream.Position = 0;
                WaveFileWriter.CreateWaveFile(forwardingFile.WaveFileToExport, call.AudioStream);

                // No destinations gives one forwarding file without a printer; otherwise one file
                // is made per printer, in list order.
                if (destPrinterList == null || destPrinterList.Count == 0)
                {
                    forwardingFile.CreateXMLForwardFile(null);
                }
                else
                {
                    foreach (Printer printer in destPrinterList)
                    {
                        forwardingFile.CreateXMLForwardFile(printer);
                    }
                }
                message = "The call was exported.";
            }
            catch (Exception ex)
            {
                Logger.Instance.AddToLog(ex.Message, LOG_LEVEL.ERROR);
                message = "The call could not be exported: " + ex.Message;
            }

            // Posted back so both events reach their handlers on the dispatcher's thread.
            OnDispatcher(() =>
            {
                CallExportStatus?.Invoke(new CallExportEventArgs() { CallIsExporting = false });
                InfoMessage?.Invoke(new InfoMessageEventArgs() { Enable = true, Message = message });
            });
        }
        #endregion
    }
}

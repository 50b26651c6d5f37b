/*
 * Connects to a local named pipe as a client, reads its byte stream on a background thread, splits
 * the stream into checksummed frames and raises one event for each accepted message type. The
 * constructor starts a background connect loop. StartReceiving starts the read loop, which
 * connects again when the pipe drops and, after each read, writes one reply that the
 * AudioController's monitor-reply event put in the outgoing queue. Incoming bytes gather in a
 * shared buffer that DecodeMessage locks while MessageDecode removes complete frames from its
 * front. Close sets the exit flag that ends both loops, and a simulation region builds frames in
 * the same layout and feeds them straight to DecodeMessage.
 */
using TeldeVia.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TeldeVia
{
	internal class ClientPipe : IClientPipe
	{
		private NamedPipeClientStream _pipeClient;
		/// <summary>
		/// True while a connect loop runs, either on the background thread or inline on the read
		/// thread; Connect starts no new loop until ConnectThread clears it.
		/// </summary>
		private bool _isConnecting;
		/// <summary>
		/// Set only by Close; the connect loop and the read loop each test it at the top of every
		/// pass.
		/// </summary>
		private bool _isExiting;
		private Thread _connectThread;
		private Thread _readThread;
		/// <summary>
		/// Bytes received but not yet used up as frames. The list is also the lock object in
		/// DecodeMessage, and complete frames are removed from its front.
		/// </summary>
		private List<byte> incomingMsg = new List<byte>();
		/// <summary>
		/// Serialized replies waiting to be written; the controller's reply event fills it and
		/// ReadThread drains it one entry per pass.
		/// </summary>
		private Queue<byte[]> _OutgoingIRPQueue = new Queue<byte[]>();

		/// <summary>
		/// Size of each pipe read and of every simulated datagram buffer.
		/// </summary>
		private const int PIPE_MSG_BLOCK_LEN = 8192;
		/// <summary>
		/// Tick count that sets the simulation's patch cycle; see SimulateTimer_Tick.
		/// </summary>
		private const int SYSTEM_DELAY_TIME = 10;
		private readonly DispatcherTimer simulateTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
		/// <summary>
		/// Patch id carried by simulated frames. It starts at 1 and steps after each end-of-call;
		/// at 0 the end-of-call frame is skipped.
		/// </summary>
		private uint patchSampleID;


		private Logger _logger;
		/// <summary>
		/// Id of the last frame that passed its checksum; null until the first such frame, which is
		/// then accepted whatever its id.
		/// </summary>
		private Nullable<ushort> _msgID;
		private AudioController _controller;

		public ClientPipe()
		{
			patchSampleID = 1;
			patchIDInterval = 0;
			// Asynchronous pipe options on the local machine. The server side must create a pipe
			// named TeldeVia.
			_pipeClient = new NamedPipeClientStream(".", "TeldeVia", PipeDirection.InOut, PipeOptions.Asynchronous);
			// Returns at once because the connection is tried on a background thread, so the pipe
			// may still be unconnected when the constructor ends.
			Connect(true);
			_logger = Logger.Instance;
		}

		/// <summary>
		/// Queues the reply bytes instead of writing them here; ReadThread writes them on its own
		/// thread once a read returns.
		/// </summary>
		private void AudioController_OnReplyMonitorMessage(IRPMonitorMessage replyMsg)
		{
			try
			{
				_OutgoingIRPQueue.Enqueue(replyMsg.GetByteArray());
			}
			catch (Exception ex)
			{
				// A reply whose GetByteArray throws is logged and not queued.
				_logger = Logger.Instance;
				_logger.AddToLog(ex.Message, LOG_LEVEL.ERROR);
				_logger.AddToLog(ex.StackTrace, LOG_LEVEL.ERROR);
			}
		}

		/// <summary>
		/// 尝试连接命名管道
		/// </summary>
		/// <param name="asynchronous">是否为异步连接</param>
		private void Connect(bool asynchronous)
		{
			try
			{
				if (!_isConnecting)
				{
					// Set before the loop starts, so a Connect that follows at once does not start a
					// second loop on the same stream.
					_isConnecting = true;
					// With asynchronous false, the retry loop runs on the caller's thread and
					// blocks it until the pipe connects or the client exits.
					if (asynchronous)
					{
						_connectThread = new Thread(ConnectThread);
						_connectThread.IsBackground = true;
						_connectThread.Start();
					}
					else
					{
						ConnectThread();
					}
				}
			}
			catch (Exception ex)
			{
				_logger = Logger.Instance;
				_logger.AddToLog(ex.Message, LOG_LEVEL.ERROR);
				_logger.AddToLog(ex.StackTrace, LOG_LEVEL.ERROR);
			}
		}

		private void ConnectThread()
		{
			while (!_isExiting) // 当程序退出时跳出循环
			{
				try
				{
					// Each attempt waits at most one second. A failed attempt sleeps another second
					// and retries until connected or _isExiting is set.
					_pipeClient.Connect(1000);
				}
				catch (Exception ex)
				{
					// Paces retries so that failed attempts are at least a second apart, even when
					// Connect fails at once.
					Thread.Sleep(1000);
					if (ex is TimeoutException || ex is IOException)
					{
						// Timeouts and I/O failures log only the broken-pipe line, and only while
						// still unconnected; any other exception logs its message and stack trace.
						if (!_pipeClient.IsConnected)
						{
							_logger.AddToLog("Pipe is broken!!!", LOG_LEVEL.ERROR);
						}
					}
					else
					{
						_logger.AddToLog(ex.Message, LOG_LEVEL.ERROR);
						_logger.AddToLog(ex.StackTrace, LOG_LEVEL.ERROR);
					}
					continue; // 连接失败，跳过本次循环
				}
				break; // 连接成功中断循环
			}
			// Cleared on success and on exit alike, so the next Connect call can start a fresh
			// loop.
			_isConnecting = false;
		}

		public void Close()
		{
			// Set before closing, so each loop stops at its next check instead of retrying on the
			// closed stream.
			_isExiting = true;
			_pipeClient.Close();
		}

		public void SetController(AudioController _cont)
		{
			_controller = _cont;
			// The outgoing queue is filled only through this handler, so ReadThread writes nothing
			// until this is called. Each call adds another subscription, so passing the same
			// controller twice queues every reply twice.
			_controller.OnReplyMonitorMessage += new AudioController.OnReplyMonitorMessageHandler(AudioController_OnReplyMonitorMessage);
		}


		public void StartReceiving()
		{
			// Each call starts another read loop on the same stream and buffer.
			_readThread = new Thread(ReadThread);
			_readThread.IsBackground = true;
			_readThread.Start();
		}

		private void ReadThread()
		{
			// Reused on every pass; only the bytes that the Read returns are passed on.
			byte[] rawMsgBuffer = new byte[PIPE_MSG_BLOCK_LEN];
			while (!_isExiting) // 当程序退出时跳出循环
			{
				// An exception ends only this pass: a broken pipe is connected again on the next.
				try
				{
					// ***
					// 如果管道已经连接，则进行读操作
					// ***
					if (_pipeClient.IsConnected)
					{
						// Blocks until the server sends data or closes the pipe; a return of 0 is
						// handled below.
						int rawMsgLen = _pipeClient.Read(rawMsgBuffer, 0, PIPE_MSG_BLOCK_LEN);
						if (rawMsgLen > 0)
						{
							// Take copies exactly rawMsgLen bytes, so leftovers from an earlier,
							// longer read are not decoded.
							DecodeMessage(rawMsgBuffer.Take(rawMsgLen).ToArray());
						}
						else
						{
							// 0: the server closed the pipe. A client stream connects only once,
							// so a new one is made, which the next pass connects.
							_pipeClient.Dispose();
							_pipeClient = new NamedPipeClientStream(".", "TeldeVia", PipeDirection.InOut, PipeOptions.Asynchronous);
						}
						// At most one reply is written per pass, and only after a Read returns, so
						// queued replies wait until the server has sent something.
						if (_OutgoingIRPQueue.Count > 0)
						{
							byte[] data = _OutgoingIRPQueue.Dequeue();
							_pipeClient.Write(data, 0, data.Length);
						}
					}
					else
					{
						// Runs the retry loop inline, blocking this thread until connected or
						// exiting. If the background loop is still running, _isConnecting makes
						// this call return at once and the Sleep paces the checks.
						Connect(false);
						Thread.Sleep(1000);
					}
				}
				catch (Exception ex)
				{
					// Errors are logged and the loop continues, so the read thread ends only
					// through _isExiting.
					_logger = Logger.Instance;
					_logger.AddToLog(ex.Message, LOG_LEVEL.ERROR);
					_logger.AddToLog(ex.StackTrace, LOG_LEVEL.ERROR);
				}
			}
		}

		private void DecodeMessage(byte[] rawMsg)
		{
			// Bytes are appended before the lock is tried. When another thread holds the lock,
			// they wait in the buffer for a later decode pass rather than being lost.
			incomingMsg.AddRange(rawMsg);
			if (Monitor.TryEnter(incomingMsg))
			{
				try
				{
					bool isMessageDecoded = false;
					// Repeats while frames keep completing, since one read can carry several. It
					// stops at the first incomplete or absent frame and leaves those bytes for the
					// next call.
					do
					{
						isMessageDecoded = MessageDecode();
					} while (isMessageDecoded);
				}
				finally
				{
					Monitor.Exit(incomingMsg);
				}
			}
		}

		/// <summary>
		/// Looks for one complete frame at the front of the buffer. It scans a copy from the start,
		/// feeding the growing prefix to the header parser until that parser reports a valid
		/// header, then counts on to the frame's last byte. Returns true after a frame is used up
		/// and false when the buffer holds no complete frame.
		/// </summary>
		private bool MessageDecode()
		{
			byte[] rawMsg = incomingMsg.ToArray();
			List<byte> datagram = new List<byte>();
			// The header parser keeps its own state, so it is reset before each scan.
			IRPMessageHeader.Clear();
			ushort msgID = 0, msgCmd = 0;
			uint msgLen = 0;
			int offset = 0;

			for (int i = 0; i < rawMsg.Length; ++i)
			{
				datagram.Add(rawMsg[i]);
				// Until a header is found, the whole prefix gathered so far is tested again after
				// each byte, and offset stays 0.
				if (!IRPMessageHeader.IsValid())
				{
					if (IRPMessageHeader.HasValidMessageHeader(datagram.ToArray()))
					{
						msgID = (ushort)IRPMessageHeader.MessageId.Value;
						msgLen = IRPMessageHeader.MessageLen.Value;
						msgCmd = (ushort)IRPMessageHeader.MessageCmd.Value;
						// offset is where the header starts in the scan, so bytes before it are
						// skipped. Example: 3 stray bytes before a header of H bytes complete the
						// header at i = H + 2, which gives offset 3.
						offset = i - IRPMessageHeader.HeaderLength + 1;
					}
					else
						offset = 0;
				}
				else if (i - IRPMessageHeader.HeaderLength - offset == msgLen + 3)
				{
					byte[] msg = new byte[msgLen];
					Array.Copy(datagram.ToArray(), offset + IRPMessageHeader.HeaderLength, msg, 0, msgLen);
					// The checksum is the four bytes ending at i, read with BitConverter.
					uint chkSum = BitConverter.ToUInt32(datagram.ToArray(), i - 3);
					// The frame's bytes are removed whether or not its checksum passes, and before
					// its event, so a corrupt frame or a failing handler does not stop the next one.
					incomingMsg.RemoveRange(0, i + 1);
					if (IsValidCheckSum(msg, msgCmd, chkSum))
					{
						// Messages that fail this id test are dropped without raising an event.
						// Either way the id is kept, so the next frame must rise above this one.
						if (msgID > _msgID || !_msgID.HasValue) // message id is increasing
							ParseIncomingMessage((IRPMessageHeader.MsgCmd)msgCmd, msg);
						_msgID = msgID;
					}
					// Returns true after any complete frame, valid or not, so DecodeMessage looks
					// for another one.
					return true;
				}
			}
			// No complete frame was found, so the buffer is left as it was and more bytes are
			// awaited.
			return false;
		}

		/// <summary>
		/// The checksum is the sum of the body bytes plus the command code, compared as int.
		/// Example: a body of 1, 2, 3 with command 5 needs checksum 11.
		/// </summary>
		private bool IsValidCheckSum(byte[] buffer, uint _cmd, uint chkSum)
		{
			if (buffer.Sum(x => (int)x) + (int)_cmd == (int)chkSum)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Hands the body to the IRPMessage validator for its command and raises the matching event
		/// only when that validator reports it valid. Commands not listed here are dropped without
		/// error. The method always returns true, and MessageDecode ignores the result.
		/// </summary>
		private bool ParseIncomingMessage(IRPMessageHeader.MsgCmd cmd, byte[] data)
		{
			bool isMessageValid = false;
			if (cmd == IRPMessageHeader.MsgCmd.Status)
			{
				IRPStatusMessage status = IRPMessage.IsValidStatusMessage(data, out isMessageValid);
				if (isMessageValid)
					SendStatusMessage(status);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.ConfigurationData)
			{
				IRPConfigurationDataMessage config = IRPMessage.IsValidConfigurationDataMessage(data, out isMessageValid);
				if (isMessageValid)
					SendConfigurationDataMessage(config);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.AudioData)
			{
				IRPAudioDataMessage audio = IRPMessage.IsValidAudioDataMessage(data, out isMessageValid);
				if (isMessageValid)
					SendAudioDataMessage(audio);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.EndOfCall)
			{
				IRPEndOfCallMessage endofcall = IRPMessage.IsValidEndOfCallMessage(data, out isMessageValid);
				if (isMessageValid)
					SendEndOfCallMessage(endofcall);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.ApplicationExit)
			{
				IRPApplicationExitMessage exit = IRPMessage.IsValidApplicationExitMessage(data, out isMessageValid);
				if (isMessageValid)
					SendApplicationExitMessage(exit);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.Monitor)
			{
				IRPMonitorMessage monitor = IRPMessage.IsValidMonitorMessage(data, out isMessageValid);
				if (isMessageValid)
					SendMonitorMessage(monitor);
			}
			else if (cmd == IRPMessageHeader.MsgCmd.Reset)
			{
				IRPResetMessage reset = IRPMessage.IsValidResetMessage(data, out isMessageValid);
				if (isMessageValid)
					SendResetMessage(reset);
			}
			return true;
		}

		public event ClientPipeStatusEventHandler ClientPipeStatusMessage;
		/// <summary>
		/// Each Send method wraps the message in its event args and invokes its event synchronously
		/// on the thread that called DecodeMessage, so a slow handler delays decoding of the frames
		/// behind it.
		/// </summary>
		private void SendStatusMessage(IRPStatusMessage msg)
		{
			ClientPipeStatusEventArgs e = new ClientPipeStatusEventArgs();
			e.Message = msg;
			ClientPipeStatusMessage(e);
		}

		public event ClientPipeConfigurationDataEventHandler ClientPipeConfigurationDataMessage;
		private void SendConfigurationDataMessage(IRPConfigurationDataMessage msg)
		{
			ClientPipeConfigurationDataEventArgs e = new ClientPipeConfigurationDataEventArgs();
			e.Message = msg;
			ClientPipeConfigurationDataMessage(e);
		}

		public event ClientPipeAudioDataEventHandler ClientPipeAudioDataMessage;
		private void SendAudioDataMessage(IRPAudioDataMessage msg)
		{
			ClientPipeAudioDataEventArgs e = new ClientPipeAudioDataEventArgs();
			e.Message = msg;
			ClientPipeAudioDataMessage(e);
		}

		public event ClientPipeEndOfCallEventHandler ClientPipeEndOfCallMessage;
		private void SendEndOfCallMessage(IRPEndOfCallMessage msg)
		{
			ClientPipeEndOfCallEventArgs e = new ClientPipeEndOfCallEventArgs();
			e.Message = msg;
			ClientPipeEndOfCallMessage(e);
		}

		public event ClientPipeApplicationExitEventHandler ClientPipeApplicationExitMessage;
		private void SendApplicationExitMessage(IRPApplicationExitMessage msg)
		{
			ClientPipeApplicationExitEventArgs e = new ClientPipeApplicationExitEventArgs();
			e.Message = msg;
			ClientPipeApplicationExitMessage(e);
		}

		public event ClientPipeMonitorEventHandler ClientPipeMonitorMessage;
		private void SendMonitorMessage(IRPMonitorMessage msg)
		{
			ClientPipeMonitorEventArgs e = new ClientPipeMonitorEventArgs();
			e.Message = msg;
			ClientPipeMonitorMessage(e);
		}

		public event ClientPipeResetEventHandler ClientPipeResetMessage;
		private void SendResetMessage(IRPResetMessage msg)
		{
			ClientPipeResetEventArgs e = new ClientPipeResetEventArgs();
			e.Message = msg;
			ClientPipeResetMessage(e);
		}



		#region Simulation
		/// <summary>
		/// Fills size 8-bit samples of a sine at the given frequency, sampled at the configured
		/// rate. Example: index 0 gives 128, the peak gives 191 after truncation (128 + 63.75) and
		/// the trough gives 64.
		/// </summary>
		private byte[] GenerateSineWave(double frequency, int size)
		{
			byte[] wave = new byte[size];
			// Amplitude is a quarter of the byte range, 63.75, around the 8-bit silence of 128.
			double maxValue = 255.0 / 4;
			int samplingRate = (int)CP_AUDIO_FORMAT.SAMPLING_FREQUENCY;
			for (int index = 0; index < size; index++)
			{
				wave[index] = (byte)(128 + maxValue * Math.Sin(2 * Math.PI * index * frequency / samplingRate));
			}
			return wave;
		}

		/// <summary>
		/// Builds an application-exit frame in the layout MessageDecode reads: id, ~id, length,
		/// ~length and command as 4-byte words, then time fields and the workstation name, then a
		/// checksum. The length words start as placeholders and are filled in at byte offsets 8 and
		/// 12 once the end of the body is known. Returns the whole PIPE_MSG_BLOCK_LEN buffer, and
		/// bytes past the checksum stay zero.
		/// </summary>
		private byte[] GenerateApplicationExit(uint messageID, DateTime time, string workstationName)
		{
			byte[] datagram = new byte[PIPE_MSG_BLOCK_LEN];
			int index = 0;
			Array.Copy(BitConverter.GetBytes(messageID), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(~messageID), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0u), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0xFFFFFFFF), 0, datagram, index, 4);
			index += 4;
			// The command code. The checksum below adds the same code, matching IsValidCheckSum.
			Array.Copy(BitConverter.GetBytes((uint)IRPMessageHeader.MsgCmd.ApplicationExit), 0, datagram, index, 4);
			index += 4;
			// ApplicationExitMessage
			Array.Copy(BitConverter.GetBytes(time.Second), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Minute), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Hour), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Day), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Month - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_MONTH_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Year - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes((int)time.DayOfWeek), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.DayOfYear - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_DAY_OF_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0), 0, datagram, index, 4);
			index += 4;
			// Writes one byte per character, and Convert.ToByte throws for a character above 255.
			// Skipping one extra byte leaves the buffer's zero as a terminator, so "AB" takes 3
			// bytes.
			Array.Copy(workstationName.Select(x => Convert.ToByte(x)).ToArray(), 0, datagram, index, workstationName.ToArray().Length);
			index += workstationName.ToArray().Length + 1;

			// append length and ~Length
			Array.Copy(BitConverter.GetBytes((uint)(index - IRPMessageHeader.HeaderLength)), 0, datagram, 8, 4);
			Array.Copy(BitConverter.GetBytes((uint)~(index - IRPMessageHeader.HeaderLength)), 0, datagram, 12, 4);
			// append the checksum bytes
			byte[] msgBody = new byte[index - IRPMessageHeader.HeaderLength];
			Array.Copy(datagram, IRPMessageHeader.HeaderLength, msgBody, 0, index - IRPMessageHeader.HeaderLength);
			// Checksum computed the same way as IsValidCheckSum: the byte sum of the body plus the
			// command code.
			Array.Copy(BitConverter.GetBytes((uint)(msgBody.Sum(x => (int)x) + (int)IRPMessageHeader.MsgCmd.ApplicationExit)), 0, datagram, index, 4);
			index += 4;
			return datagram;
		}

		/// <summary>
		/// Same layout as GenerateApplicationExit, with the patch id appended after the workstation
		/// name.
		/// </summary>
		private byte[] GenerateEndOfCall(uint messageID, DateTime time, string workstationName, uint patchID)
		{
			byte[] datagram = new byte[PIPE_MSG_BLOCK_LEN];
			int index = 0;
			Array.Copy(BitConverter.GetBytes(messageID), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(~messageID), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0u), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0xFFFFFFFF), 0, datagram, index, 4);
			index += 4;
			// The command code. The checksum below adds the same code.
			Array.Copy(BitConverter.GetBytes((uint)IRPMessageHeader.MsgCmd.EndOfCall), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Second), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Minute), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Hour), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Day), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Month - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_MONTH_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Year - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes((int)time.DayOfWeek), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.DayOfYear - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_DAY_OF_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0), 0, datagram, index, 4);
			index += 4;
			Array.Copy(workstationName.Select(x => Convert.ToByte(x)).ToArray(), 0, datagram, index, workstationName.ToArray().Length);
			index += workstationName.ToArray().Length + 1;
			Array.Copy(BitConverter.GetBytes(patchID), 0, datagram, index, 4);
			index += 4;

			// append length and ~Length
			Array.Copy(BitConverter.GetBytes((uint)(index - IRPMessageHeader.HeaderLength)), 0, datagram, 8, 4);
			Array.Copy(BitConverter.GetBytes((uint)~(index - IRPMessageHeader.HeaderLength)), 0, datagram, 12, 4);
			// append the checksum bytes
			byte[] msgBody = new byte[index - IRPMessageHeader.HeaderLength];
			Array.Copy(datagram, IRPMessageHeader.HeaderLength, msgBody, 0, index - IRPMessageHeader.HeaderLength);
			Array.Copy(BitConverter.GetBytes((uint)(msgBody.Sum(x => (int)x) + (int)IRPMessageHeader.MsgCmd.EndOfCall)), 0, datagram, index, 4);
			index += 4;
			return datagram;
		}

		/// <summary>
		/// Same layout again, with the resource id (also zero-terminated), patch id, audio length
		/// and audio bytes after the workstation name. Array.Copy throws if the frame plus its
		/// checksum would run past PIPE_MSG_BLOCK_LEN bytes.
		/// </summary>
		private byte[] GenerateCallAudio(uint messageID, DateTime time, string workstationName, string resourceID, uint patchID, byte[] audioData)
		{
			byte[] datagram = new byte[PIPE_MSG_BLOCK_LEN];
			int index = 0;
			Array.Copy(BitConverter.GetBytes(messageID), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(~messageID), 0, datagram, index, 4);
			index += 4;
			// Only a placeholder; both of these words are overwritten with the body length below.
			Array.Copy(BitConverter.GetBytes((uint)audioData.Length), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes((uint)~audioData.Length), 0, datagram, index, 4);
			index += 4;
			// The command code. The checksum below adds the same code.
			Array.Copy(BitConverter.GetBytes((uint)IRPMessageHeader.MsgCmd.AudioData), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Second), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Minute), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Hour), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Day), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Month - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_MONTH_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.Year - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes((int)time.DayOfWeek), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(time.Date.DayOfYear - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_DAY_OF_YEAR_INTERVAL), 0, datagram, index, 4);
			index += 4;
			Array.Copy(BitConverter.GetBytes(0), 0, datagram, index, 4);
			index += 4;
			Array.Copy(workstationName.Select(x => Convert.ToByte(x)).ToArray(), 0, datagram, index, workstationName.ToArray().Length);
			index += workstationName.ToArray().Length + 1;
			Array.Copy(resourceID.Select(x => Convert.ToByte(x)).ToArray(), 0, datagram, index, resourceID.ToArray().Length);
			index += resourceID.ToArray().Length + 1;
			Array.Copy(BitConverter.GetBytes(patchID), 0, datagram, index, 4);
			index += 4;
			// The audio length appears again inside the body, just before the samples.
			Array.Copy(BitConverter.GetBytes((uint)audioData.Length), 0, datagram, index, 4);
			index += 4;
			Array.Copy(audioData, 0, datagram, index, audioData.Length);
			index += audioData.Length;

			// append length and ~Length
			Array.Copy(BitConverter.GetBytes((uint)(index - IRPMessageHeader.HeaderLength)), 0, datagram, 8, 4);
			Array.Copy(BitConverter.GetBytes((uint)~(index - IRPMessageHeader.HeaderLength)), 0, datagram, 12, 4);
			// append the checksum bytes
			byte[] msgBody = new byte[index - IRPMessageHeader.HeaderLength];
			Array.Copy(datagram, IRPMessageHeader.HeaderLength, msgBody, 0, index - IRPMessageHeader.HeaderLength);
			Array.Copy(BitConverter.GetBytes((uint)(msgBody.Sum(x => (int)x) + (int)IRPMessageHeader.MsgCmd.AudioData)), 0, datagram, index, 4);
			index += 4;
			return datagram;
		}

		/// <summary>
		/// Ticks since the last patch change; the constructor and SimulateTimer_Tick reset it.
		/// </summary>
		private int patchIDInterval;
		/// <summary>
		/// Feeds a simulated call straight into DecodeMessage without the pipe. Traced from 0, the
		/// post-increment test sees old values 0 to 10 without firing and fires on the twelfth
		/// tick, when the old value is 11. The counter then resets to 0, so each later cycle also
		/// spans twelve ticks.
		/// </summary>
		private void SimulateTimer_Tick(object sender, EventArgs e)
		{
			if (patchIDInterval++ > SYSTEM_DELAY_TIME)
			{
				patchIDInterval = 0;
				// Ends the current patch before stepping to the next id, so the audio below
				// carries the new id. An id of 0, reached only by wrap-around, sends no
				// end-of-call.
				if (patchSampleID != 0)
					DecodeMessage(GenerateEndOfCall(1, DateTime.Now, "TESTPC.example", patchSampleID));
				patchSampleID++;
			}
			// Sends fourteen identical 800-sample audio frames per tick. The tone rises 100 Hz per
			// patch, so patch 3 plays 300 Hz.
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			DecodeMessage(GenerateCallAudio(1, DateTime.Now, "TESTPC.example", "RADIO1", patchSampleID, GenerateSineWave(patchSampleID * 100, 800)));
			// True on the tick that lifts the counter to 10, two ticks before the cycle's
			// end-of-call. That tick also sends an empty audio frame stamped ten seconds ahead.
			if (patchIDInterval == SYSTEM_DELAY_TIME)
			{
				byte[] tempAudioData = new byte[0];
				DecodeMessage(GenerateCallAudio(1, DateTime.Now.AddSeconds(10), "TESTPC.example", "RADIO1", patchSampleID, tempAudioData));
			}
		}
		#endregion
	}
}

/*
 * Checks whether the last 20 bytes of a raw buffer form a message header and records its id,
 * length and command in static state. HasValidMessageHeader marshals those bytes into a
 * MessageHeader and passes it to IsMessageHeader. IsMessageHeader accepts the header only when the
 * length matches its complement field and the command is a MsgCmd value. On success it fills
 * MessageId, MessageLen and MessageCmd; on failure it clears them. Callers read those properties
 * after the check.
 */
using System;
using System.Runtime.InteropServices;

namespace TeldeVia
{
    public static class IRPMessageHeader
    {
        // Message header definitions
        [StructLayout(LayoutKind.Sequential)]
        public struct MessageHeader
        {
            /// <summary>
            /// Five sequential UInt32 fields, 20 bytes in all, marshalled straight from the buffer.
            /// </summary>
            public UInt32 _msgId;
            public UInt32 _NmsgId;
            public UInt32 _len;
            public UInt32 _Nlen;
            public UInt32 _cmd;
        }


        #region Public Members and Functions

        // Working message header content:
        private static UInt32? _messageId;
        private static UInt32? _messageLen;
        private static UInt32? _messageCmd;

        public static UInt32? MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }

        public static UInt32? MessageLen
        {
            get { return _messageLen; }
            set { _messageLen = value; }
        }

        public static UInt32? MessageCmd
        {
            get { return _messageCmd; }
            set { _messageCmd = value; }
        }

        // message structure helpers:
        public static void Clear() {
            _messageId = null;
            _messageLen = null;
            _messageCmd = null;
        }

        public static bool IsValid() {
            return _messageId.HasValue && _messageLen.HasValue && _messageCmd.HasValue;
        }

        #endregion

        /// <summary>
        /// Valid commands are 0 through 6; IsMessageHeader rejects any other _cmd value.
        /// </summary>
        public enum MsgCmd
        {
            Status = 0,
            ConfigurationData,
            AudioData,
            EndOfCall,
            ApplicationExit,
            Monitor,
            Reset
        }

        /// <summary>
        /// Adds up the five four-byte field sizes, which comes to 20.
        /// </summary>
        public static int HeaderLength {
            get {
                MessageHeader header = new MessageHeader();
                return Marshal.SizeOf(header._msgId.GetType())
                    + Marshal.SizeOf(header._NmsgId.GetType())
                    + Marshal.SizeOf(header._len.GetType())
                    + Marshal.SizeOf(header._Nlen.GetType())
                    + Marshal.SizeOf(header._cmd.GetType());
            }
        }

        private static bool IsMessageHeader(MessageHeader header) {

            // The length field must equal the bitwise complement of _Nlen, for example 0x0000002A
            // with 0xFFFFFFD5. _NmsgId is not compared.
            if (header._len == (~header._Nlen)) {
                if ((header._cmd.CompareTo((UInt32)MsgCmd.Status) == 0)
                     || (header._cmd.CompareTo((UInt32)MsgCmd.ConfigurationData) == 0)
                     || (header._cmd.CompareTo((UInt32)MsgCmd.AudioData) == 0)
                     || (header._cmd.CompareTo((UInt32)MsgCmd.EndOfCall) == 0)
                     || (header._cmd.CompareTo((UInt32)MsgCmd.ApplicationExit) == 0) 
                     || (header._cmd.CompareTo((UInt32)MsgCmd.Monitor) == 0) 
                     || (header._cmd.CompareTo((UInt32)MsgCmd.Reset) == 0)) {

                    _messageId = header._msgId;
                    _messageLen = header._len;
                    _messageCmd = header._cmd;
                    return true;
                }
            }
            // A failed check clears the values left by any earlier header, so IsValid() returns
            // false afterwards.
            _messageId = null;
            _messageLen = null;
            _messageCmd = null;
            return false;
        }

        public static bool HasValidMessageHeader(byte[] rawMsg) {
            bool hasValidHeader = false;

            // check first four bytes - second four bytes
            int whatIsHeaderLen = HeaderLength;
            if (rawMsg.Length < whatIsHeaderLen) {
                return false;
            }

            IntPtr unmanagedMemory = Marshal.AllocHGlobal(whatIsHeaderLen);
            // Copies the bytes from the end of rawMsg, not its start.
            Marshal.Copy(rawMsg, rawMsg.Length - whatIsHeaderLen, unmanagedMemory, whatIsHeaderLen);
            if (IsMessageHeader((MessageHeader)Marshal.PtrToStructure(unmanagedMemory, typeof(MessageHeader)))) {
                hasValidHeader = true;
            }

            Marshal.FreeHGlobal(unmanagedMemory);

            return hasValidHeader;
        }
    }
}

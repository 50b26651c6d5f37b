/*
 * Parses fixed-layout binary messages into typed message objects, one IsValid…Message method per
 * message kind. Every method begins by copying the leading tm bytes into unmanaged memory,
 * marshalling them into a tm and turning that into a DateTime with GetMessageTime. It then walks
 * the buffer with a running offset, reading null-terminated UTF-8 strings through
 * GetStringFromBuffer and fixed-size integers through BitConverter, with HasBytes guarding each
 * integer read. Every method returns null with success false on the first bad field, and sets
 * success true only after the last field is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TeldeVia {
    /// <summary>
    /// Stateless: every method works only on the byte array and struct it is given, so calls need
    /// no particular order.
    /// </summary>
    public static class IRPMessage {
        // Message payload definitions
        [StructLayout(LayoutKind.Sequential)]
        public struct STATUS_MESSAGE {
            /// <summary>
            /// Occupies the first Marshal.SizeOf(tm) bytes, 36 with nine four-byte fields, as in
            /// every parsed message.
            /// </summary>
            public tm _time;

            /// <summary>
            /// IsValidStatusMessage reads these fields by adding up their sizes (2 and 4 bytes)
            /// rather than through this struct, so no padding between them is assumed.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 _numberOfActivePatches;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 _currentActivePatchID;

        }

        /// <summary>
        /// LPStr strings marshal as pointers to ANSI strings, whereas the parsers read workstation
        /// and resource names as inline null-terminated UTF-8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AUDIO_DATA_MESSAGE_HEADER {
            public tm _time;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _workstationName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _resourceID;

            public UInt16 _currentActivePatchID;
        }

        /// <summary>
        /// Mirrors the C struct tm layout: nine sequential Int32 fields, 36 bytes, filled straight
        /// from the message bytes by Marshal.PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct tm
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_sec;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_min;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_hour;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_mday;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_mon;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_year;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_wday;

            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_yday;

            /// <summary>
            /// GetMessageTime does not read this field, so its value never affects whether a
            /// message is accepted.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 _tm_istdst;
        }

        // valid message functions
        public static IRPStatusMessage IsValidStatusMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            // A status message has no strings, so its size is fixed: 36 + 2 + 4 = 42 bytes, and
            // any other length is rejected.
            int byteLength = Marshal.SizeOf(typeof(tm))
                + Marshal.SizeOf(typeof(UInt16))
                + Marshal.SizeOf(typeof(UInt32));
            if (message.Length != byteLength) {
                return null;
            }

            int timeStructLen = Marshal.SizeOf(typeof(tm));
            if (message.Length < timeStructLen) {
                return null;
            }

            // time
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            // The message bytes are copied into unmanaged memory so PtrToStructure can build a tm,
            // and the memory is freed once the time has been converted.
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            // An impossible date, or a day of year that does not match the date, rejects the
            // message before any other field is read.
            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeStructLen;

            // number of active patches
            int patchLen = Marshal.SizeOf(typeof(UInt16));
            // Bytes 36–37 in the host's byte order; the exact-length check above makes a bounds
            // check unnecessary here.
            UInt16 numPatches = BitConverter.ToUInt16(message, offset);
            offset += patchLen;

            // active patch IDs
            int patchIdLen = Marshal.SizeOf(typeof(UInt32));
            // Bytes 38–41, the last four bytes of the 42-byte message.
            UInt32 activePatchId = BitConverter.ToUInt32(message, offset);
            offset += patchIdLen;

            success = true;

            return new IRPStatusMessage() { Time = msgTime.Value, NumberOfActivePatches = numPatches, CurrentActivePatchID = activePatchId };
        }

        public static IRPConfigurationDataMessage IsValidConfigurationDataMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            // Only the time block is checked up front, because the rest has a variable length;
            // each later field has its own bounds check.
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            // Advance past the string's UTF-8 bytes plus its terminating null: "WS1" advances 4
            // bytes.
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            // buffer size:
            int whatIsIRPBufSize = Marshal.SizeOf(typeof(UInt16));
            // HasBytes has to guard every integer read, since the string lengths before it decide
            // where the integer starts.
            if (!HasBytes(message, offset, whatIsIRPBufSize)) {
                return null;
            }
            UInt16 irpBufferSize = BitConverter.ToUInt16(message, offset);
            offset += whatIsIRPBufSize;

            // buffer step size:
            int whatIsIRPStepSize = Marshal.SizeOf(typeof(UInt16));
            if (!HasBytes(message, offset, whatIsIRPStepSize)) {
                return null;
            }
            UInt16 irpStepSize = BitConverter.ToUInt16(message, offset);
            offset += whatIsIRPStepSize;

            // number of resources:
            int whatIsNumberOfResources = Marshal.SizeOf(typeof(UInt16));
            if (!HasBytes(message, offset, whatIsNumberOfResources)) {
                return null;
            }
            UInt16 numberOfResources = BitConverter.ToUInt16(message, offset);
            offset += whatIsNumberOfResources;

            // resource ID list (unknown length of IDs, resource count should be accurate):
            List<string> resourceIDList = new List<string>();
            int remainingBytes = message.Length - offset;
            // The count comes from the message itself; zero resources gives an empty list, and the
            // loop stops early only on a bad or overrunning ID.
            for (int count = 0; count < numberOfResources; count++) {
                // An empty ID comes back as "" and advances offset by 1. One with no terminator
                // within 64 bytes rejects the message.
                string resourceID = GetStringFromBuffer(message, offset);
                if (resourceID == null) {
                    return null;
                }
                resourceIDList.Add(resourceID);
                offset += Encoding.UTF8.GetByteCount(resourceID) + 1;
                // A terminator found in the last byte puts offset exactly at message.Length, which
                // is allowed; only going past the end is rejected.
                if (offset > message.Length) {
                    success = false;
                    return null;
                }
                remainingBytes -= Encoding.UTF8.GetByteCount(resourceID) + 1;
            }

            success = true;

            return new IRPConfigurationDataMessage() { 
                Time=msgTime.Value, WorkstationName= workstationName, 
                IrpBufferSize= irpBufferSize, IrpStepSize= irpStepSize, NumberOfResources= numberOfResources,
                ResourceIDList= resourceIDList
            };

        }

        public static IRPAudioDataMessage IsValidAudioDataMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;

            // Only the time block is checked here; the two strings and two integers after it each
            // carry their own checks.
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            // For example, a workstation name "PC7" starting at 36 puts offset at 40, where the
            // resource ID string starts.
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            // resource ID:
            string resourceID = GetStringFromBuffer(message, offset);
            if (resourceID == null) {
                return null;
            }
            offset += Encoding.UTF8.GetByteCount(resourceID) + 1;

            // current active patch ID:
            int IRPRIDLen = Marshal.SizeOf(typeof(UInt32));
            // The patch ID is read as four bytes here, unlike the two-byte field in
            // AUDIO_DATA_MESSAGE_HEADER.
            if (!HasBytes(message, offset, IRPRIDLen)) {
                return null;
            }
            UInt32 currentActivePatchID = BitConverter.ToUInt32(message, offset);
            offset += IRPRIDLen;

            // audio data size (in bytes):
            int audioDataSizeLen = Marshal.SizeOf(typeof(UInt32));
            if (!HasBytes(message, offset, audioDataSizeLen)) {
                return null;
            }
            UInt32 audioDataSize = BitConverter.ToUInt32(message, offset);
            offset += audioDataSizeLen;

            // Compares the declared audio size with the bytes left after the header fields; with
            // 100 bytes and offset 60, a size of 40 passes and 41 is rejected. Trailing bytes
            // beyond the declared size are ignored.
            if (audioDataSize > message.Length - offset) {
                success = false;
                return null;
            }

            // audio data:
            List<byte> audio = new List<byte>();
            // A declared size of zero yields an empty AudioData list rather than null.
            if (audioDataSize > 0) {
                byte[] audioData = new byte[audioDataSize];
                Array.Copy(message, offset, audioData, 0, audioDataSize);
                audio.AddRange(audioData);
            }
                        
            success = true;

            return new IRPAudioDataMessage() { 
                Time= msgTime.Value, WorkstationName=workstationName,
                ResourceID=resourceID, CurrentActivePatchID= currentActivePatchID, 
                AudioData= audio 
            };
        }

        /// <summary>
        /// Layout is time, workstation name, then a four-byte patch ID.
        /// </summary>
        public static IRPEndOfCallMessage IsValidEndOfCallMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            // current active patch ID:
            int IRPCAPIDLen = Marshal.SizeOf(typeof(UInt32));
            if (!HasBytes(message, offset, IRPCAPIDLen)) {
                return null;
            }
            UInt32 currentActivePatchID = BitConverter.ToUInt32(message, offset);
            offset += IRPCAPIDLen;

            success = true;

            return new IRPEndOfCallMessage() { Time = msgTime.Value, WorkstationName = workstationName, CurrentActivePatchID = currentActivePatchID };
        }

        /// <summary>
        /// Layout is time followed by the workstation name; any bytes after the name's terminator
        /// are not read.
        /// </summary>
        public static IRPApplicationExitMessage IsValidApplicationExitMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            success = true;

            return new IRPApplicationExitMessage() { Time = msgTime.Value, WorkstationName = workstationName };
        }

        /// <summary>
        /// Layout is time, workstation name, then a four-byte request ID.
        /// </summary>
        public static IRPMonitorMessage IsValidMonitorMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            // request id:
            int lenRequestId = Marshal.SizeOf(typeof(UInt32));
            if (!HasBytes(message, offset, lenRequestId)) {
                return null;
            }
            UInt32 requestId = BitConverter.ToUInt32(message, offset);
            offset += lenRequestId;

            success = true;

            return new IRPMonitorMessage() { Time = msgTime.Value, WorkstationName = workstationName, RequestID= requestId };
        }

        /// <summary>
        /// Same layout as the application-exit message: time and workstation name only.
        /// </summary>
        public static IRPResetMessage IsValidResetMessage(byte[] message, out bool success) {
            success = false;

            int offset = 0;
            if (message.Length < Marshal.SizeOf(typeof(tm))) {
                return null;
            }

            // Time:
            int timeBuffLen = Marshal.SizeOf(typeof(tm));
            IntPtr timePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(timeBuffLen);
            System.Runtime.InteropServices.Marshal.Copy(message, 0, timePtr, timeBuffLen);
            tm timeStruct = (tm)System.Runtime.InteropServices.Marshal.PtrToStructure(timePtr, typeof(tm));
            DateTime? msgTime = GetMessageTime(timeStruct);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(timePtr);

            if (!msgTime.HasValue) {
                return null;
            }

            offset += timeBuffLen;

            // workstation name:
            string workstationName = GetStringFromBuffer(message, offset);
            if (workstationName == null) {
                return null;
            }
            offset += Encoding.UTF8.GetByteCount(workstationName) + 1;

            success = true;

            return new IRPResetMessage() { Time = msgTime.Value, WorkstationName = workstationName };
        }

        private static bool HasBytes(byte[] message, int offset, int count) {
            // Subtracting instead of adding offset + count avoids integer overflow; with a 50-byte
            // message, offset 48 and count 4 give 2 >= 4, which is false.
            return offset >= 0 && count >= 0 && message.Length - offset >= count;
        }

        /// <summary>
        /// Returns null for any tm that does not give a real date or whose day-of-year field
        /// disagrees with the date. Callers treat null as a rejected message.
        /// </summary>
        public static DateTime? GetMessageTime(tm timeStruct) {
            DateTime? msgTime;
            try {
                // The tm year and month are moved into DateTime's ranges using the
                // CP_TIME_STRUCT_FORMAT offsets; the constructor throws
                // ArgumentOutOfRangeException for impossible values such as a 31st day in a 30-day
                // month.
                msgTime = new DateTime(timeStruct._tm_year + (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_YEAR_INTERVAL, timeStruct._tm_mon + (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_MONTH_INTERVAL,
                    timeStruct._tm_mday, timeStruct._tm_hour, timeStruct._tm_min, timeStruct._tm_sec);
            } catch (ArgumentOutOfRangeException) {
                return null;
            }

            // The stored day of year must match the one computed from the date after the
            // CP_TIME_STRUCT_FORMAT offset is applied, so a contradictory tm is rejected even when
            // its date fields alone are valid.
            if (timeStruct._tm_yday != msgTime.Value.DayOfYear - (int)CP_TIME_STRUCT_FORMAT.TIME_STRUCT_DAY_OF_YEAR_INTERVAL) {
                return null;
            }

            return msgTime;
        }

        /// <summary>
        /// Reads a null-terminated UTF-8 string starting at index: the string without its
        /// terminator, "" for an immediate terminator or an out-of-range index, or null when no
        /// terminator is found.
        /// </summary>
        public static string GetStringFromBuffer(byte[] buffer, int index) {
            string value = "";
            int endOfString = 0;

            Encoding enc = System.Text.Encoding.UTF8;

            // Index equal to buffer.Length is allowed. It decodes zero bytes, finds no terminator
            // and so returns null.
            if (index < 0 || index > buffer.Length) {
                // A negative index or one past the end gives the empty string, not null, so
                // callers accept it as an empty field.
                return value;
            }

            // Decodes at most 64 bytes from index. A string with no null within that window is
            // invalid and comes back as null, which its callers reject.
            value = enc.GetString(buffer, index, Math.Max(0,Math.Min(buffer.Length - index,64)));
            // The search runs on the decoded characters, so any bytes decoded after the first null
            // are dropped by the Remove below.
            endOfString = value.IndexOf('\0');

            // A null at position 0 gives the empty string.
            if (endOfString >= 0) {
                value = value.Remove(endOfString);
            } else {
                value = null;
            }
            return value;
        }
    }
}

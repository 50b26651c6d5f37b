/*
 * Test helpers that encode IRP frames byte for byte. Body writes the time and then each field in
 * order, Audio lays out an audio body, and Frame wraps a body in the header and checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TeldeVia.Tests
{
    /// <summary>
    /// Builds IRP frames by the protocol's rules: id, ~id, body length, ~body length, command, the
    /// body, then the sum of the body bytes plus the command. A body starts with a C struct tm.
    /// </summary>
    static class Frames
    {
        public static byte[] Frame(uint id, IRPMessageHeader.MsgCmd command, byte[] body, int checksumError = 0)
        {
            List<byte> frame = new List<byte>();
            frame.AddRange(BitConverter.GetBytes(id));
            frame.AddRange(BitConverter.GetBytes(~id));
            frame.AddRange(BitConverter.GetBytes((uint)body.Length));
            frame.AddRange(BitConverter.GetBytes(~(uint)body.Length));
            frame.AddRange(BitConverter.GetBytes((uint)command));
            frame.AddRange(body);
            // The checksum is the int sum of the body bytes plus the command, cast to uint. A
            // checksumError of 1 makes it one too high, which gives a corrupt frame.
            frame.AddRange(BitConverter.GetBytes((uint)(body.Sum(b => b) + (int)command + checksumError)));
            return frame.ToArray();
        }

        public static byte[] Body(DateTime time, params object[] fields)
        {
            List<byte> body = new List<byte>();
            // These are nine ints in struct tm order, 36 bytes in all: the month counts from 0,
            // the year from 1900, the day of year from 0, and the daylight flag is 0. For 5 March
            // 2024 the month is 2, the year 124 and the day of year 64, which is the int at byte
            // 28.
            foreach (int value in new[] { time.Second, time.Minute, time.Hour, time.Day, time.Month - 1, time.Year - 1900, (int)time.DayOfWeek, time.DayOfYear - 1, 0 })
            {
                body.AddRange(BitConverter.GetBytes(value));
            }
            foreach (object field in fields)
            {
                // Strings go as UTF-8 ending in a zero byte, and ushort and uint as 2 and 4 bytes
                // in machine byte order. Any other field must be a byte array, written as it is.
                if (field is string)
                {
                    body.AddRange(Encoding.UTF8.GetBytes((string)field));
                    body.Add(0);
                }
                else if (field is ushort)
                {
                    body.AddRange(BitConverter.GetBytes((ushort)field));
                }
                else if (field is uint)
                {
                    body.AddRange(BitConverter.GetBytes((uint)field));
                }
                else
                {
                    body.AddRange((byte[])field);
                }
            }
            return body.ToArray();
        }

        public static byte[] Audio(DateTime time, string resource, uint patchId, byte[] samples)
        {
            return Body(time, "WS1", resource, patchId, (uint)samples.Length, samples);
        }
    }
}

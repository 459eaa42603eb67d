/*
 * Static helpers for byte arrays: equality, slicing, in-place reversal and hex text, plus
 * conversions between primitive values and bytes. The first conversion group calls BitConverter
 * and so uses the machine's native byte order. The Network group builds on that group: on
 * little-endian machines it reverses produced bytes so the most significant byte comes first, and
 * it copies incoming bytes and reverses them into native order before decoding. The FromLong and
 * FromInteger variants truncate a value to a narrower width, and the FromShort and FromInteger
 * readers zero-extend a narrower value.
 */
using System;
using System.Text;

namespace VALMEBEX
{
    public class BitAssistant
    {
        /// <summary>
        ///     Prüft, ob die aktuelle CPU die BIG- oder LITTLE-ENDIAN-Architektur verwendet.
        ///     Gibt true zurück, wenn die Architektur LITTLE-ENDIAN ist, ansonsten false.
        /// </summary>
        /// <returns></returns>
        public static bool IsLittleEndian()
        {
            // Every width-changing and Network method branches on this flag to decide where the
            // low-order bytes sit or whether to reverse.
            return BitConverter.IsLittleEndian;
        }

        #region byte
        /// <summary>
        ///     Bestimmt, ob zwei angegebene Bytefolgen gleich sind.
        /// </summary>
        /// <param name="array1">Eine Folge von Bytes</param>
        /// <param name="array2">Eine Folge von Bytes</param>
        /// <returns>true, wenn die Länge von array1 gleich der Länge von array2 ist und alle entsprechenden Bytes in den zwei Folgen übereinstimmen; andernfalls false.</returns>
        public static bool SequencesAreEqual(byte[] array1, byte[] array2)
        {
            // Two nulls count as equal and exactly one null as unequal, so neither case reaches
            // Length.
            if (array1 == null && array2 == null)
            {
                return true;
            }

            if (array1 == null || array2 == null)
            {
                return false;
            }

            // Checking length first keeps the loop's indexes in range for both arrays and stops a
            // prefix from matching a longer array.
            if (array1.Length != array2.Length)
            {
                return false;
            }

            // Returns at the first differing byte; two empty arrays skip the loop and compare
            // equal.
            for (int index = 0; index < array1.Length; index++)
            {
                if (array1[index] != array2[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Gibt alle Bytes im array ab dem spezifizierten offset zurück.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static byte[] SubArray(byte[] array, int offset)
        {
            // Takes everything after offset: length 10 with offset 3 gives 7 bytes, offset equal
            // to length gives an empty array, and a larger offset makes the count negative so the
            // allocation throws.
            return SubArray(array, offset, array.Length - offset);
        }

        /// <summary>
        ///     Gibt die ersten count Bytes im array ab dem spezifizierten offset zurück.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static byte[] SubArray(byte[] array, int offset, int count)
        {
            // The result is a new array filled element by element; if offset plus count runs past
            // the source, the loop throws IndexOutOfRangeException partway through.
            byte[] result = new byte[count];

            for (int index = 0; index < count; index++)
            {
                result[index] = array[offset + index];
            }

            return result;
        }

        /// <summary>
        /// Reversiert die Reihenfolge der angegebenen Bytes im Array.
        /// </summary>
        /// <param name="array"></param>
        public static void Reverse(byte[] array)
        {
            // Swaps pairs from both ends in place, for length / 2 iterations: for length 5 it
            // swaps 0 with 4 and 1 with 3, leaving index 2 untouched.
            for (int index = 0; index < array.Length / 2; index++)
            {
                byte swap = array[array.Length - index - 1];
                array[array.Length - index - 1] = array[index];
                array[index] = swap;
            }
        }

        /// <summary>
        ///     Gibt die hexadezimale Repräsentation der übergebenen Bytes als einen String zurück.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string GetHexString(byte[] array)
        {
            // Two lowercase hex digits per byte with no separator, e.g. { 0x0A, 0xFF } gives
            // "0aff"; an empty array gives an empty string.
            StringBuilder sb = new StringBuilder();

            foreach (byte b in array)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gibt die Bytes des hexadezimalen Strings.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static byte[] GetHexBytes(string s)
        {
            // An odd-length string returns an empty array instead of throwing; "0aff" gives two
            // bytes, 0x0A and 0xFF.
            if (s.Length % 2 == 0)
            {
                byte[] bytes = new byte[s.Length / 2];

                for(int index = 0; index < bytes.Length; index++)
                {
                    // Each pair is parsed in base 16, upper or lower case; a pair that is not hex
                    // makes Convert.ToByte throw.
                    bytes[index] = Convert.ToByte(s.Substring(index * 2, 2), 16);
                }

                return bytes;
            }

            return new byte[0];
        }
        #endregion

        #region 'little endian' architecture
        /// <summary>
        /// This group calls BitConverter directly, so bytes follow the machine's native order,
        /// which is little-endian only where IsLittleEndian is true.
        /// </summary>
        public static byte[] GetBooleanBytes(bool value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetDoubleBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetFloatBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetIntegerBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Keeps the low 32 bits of value: 0x0000000100000002 has native little-endian bytes 02 00
        /// 00 00 01 00 00 00, and the first four give 2.
        /// </summary>
        public static byte[] GetIntegerBytesFromLong(long value)
        {
            byte[] bytes = GetLongBytes(value);

            if (IsLittleEndian())
            {
                return SubArray(bytes, 0, 4);
            }

            // On a big-endian machine the low-order four bytes are the last four, at indexes 4 to
            // 7.
            return SubArray(bytes, 4, 4);
        }

        public static byte[] GetLongBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetShortBytes(short value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Keeps the low 16 bits: 70000 is 0x00011170, whose little-endian bytes 70 11 01 00 start
        /// with 70 11, giving 0x1170 = 4464.
        /// </summary>
        public static byte[] GetShortBytesFromInteger(int value)
        {
            byte[] bytes = GetIntegerBytes(value);

            if (IsLittleEndian())
            {
                return SubArray(bytes, 0, 2);
            }

            return SubArray(bytes, 2, 2);
        }

        public static bool ToBoolean(byte[] value, int startIndex)
        {
            // BitConverter treats any nonzero byte as true.
            return BitConverter.ToBoolean(value, startIndex);
        }

        public static double ToDouble(byte[] value, int startIndex)
        {
            return BitConverter.ToDouble(value, startIndex);
        }

        public static float ToFloat(byte[] value, int startIndex)
        {
            return BitConverter.ToSingle(value, startIndex);
        }

        public static int ToInteger(byte[] value, int startIndex)
        {
            return BitConverter.ToInt32(value, startIndex);
        }

        /// <summary>
        /// Zero-extends two native-order bytes into an int, so bytes FF FF give 65535, not -1.
        /// </summary>
        public static int ToIntegerFromShort(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[4];

            // The two source bytes go where the low-order half lives for this byte order, and the
            // high half is zeroed.
            if (IsLittleEndian())
            {
                bytes[0] = value[startIndex];
                bytes[1] = value[startIndex + 1];
                bytes[2] = 0;
                bytes[3] = 0;
            }
            else
            {
                bytes[0] = 0;
                bytes[1] = 0;
                bytes[2] = value[startIndex];
                bytes[3] = value[startIndex + 1];
            }

            return ToInteger(bytes, 0);
        }

        public static long ToLong(byte[] value, int startIndex)
        {
            return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Zero-extends four native-order bytes into a long, so FF FF FF FF gives 4294967295, not
        /// -1.
        /// </summary>
        public static long ToLongFromInteger(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[8];

            if (IsLittleEndian())
            {
                bytes[0] = value[startIndex];
                bytes[1] = value[startIndex + 1];
                bytes[2] = value[startIndex + 2];
                bytes[3] = value[startIndex + 3];
                bytes[4] = 0;
                bytes[5] = 0;
                bytes[6] = 0;
                bytes[7] = 0;
            }
            else
            {
                bytes[0] = 0;
                bytes[1] = 0;
                bytes[2] = 0;
                bytes[3] = 0;
                bytes[4] = value[startIndex];
                bytes[5] = value[startIndex + 1];
                bytes[6] = value[startIndex + 2];
                bytes[7] = value[startIndex + 3];
            }

            return ToLong(bytes, 0);
        }

        public static short ToShort(byte[] value, int startIndex)
        {
            return BitConverter.ToInt16(value, startIndex);
        }
        #endregion

        #region 'big endian' architecture ('network order')
        /// <summary>
        /// Each Network getter takes the native bytes and reverses them on little-endian machines,
        /// so output is always most significant byte first.
        /// </summary>
        public static byte[] GetBooleanBytesNetwork(bool value)
        {
            byte[] bytes = GetBooleanBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetDoubleBytesNetwork(double value)
        {
            byte[] bytes = GetDoubleBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetFloatBytesNetwork(float value)
        {
            byte[] bytes = GetFloatBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetIntegerBytesNetwork(int value)
        {
            byte[] bytes = GetIntegerBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        /// <summary>
        /// Truncation happens in native order before the reversal: 258 (0x102) gives native 02 01
        /// 00 00, sent as 00 00 01 02.
        /// </summary>
        public static byte[] GetIntegerBytesFromLongNetwork(long value)
        {
            byte[] bytes = GetIntegerBytesFromLong(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetLongBytesNetwork(long value)
        {
            byte[] bytes = GetLongBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetShortBytesNetwork(short value)
        {
            byte[] bytes = GetShortBytes(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        public static byte[] GetShortBytesFromIntegerNetwork(int value)
        {
            byte[] bytes = GetShortBytesFromInteger(value);

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return bytes;
        }

        /// <summary>
        /// With a single byte, the reversal leaves the value unchanged.
        /// </summary>
        public static bool ToBooleanNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[1];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToBoolean(bytes, 0);
        }

        /// <summary>
        /// Each Network reader copies its fixed-width slice first, so reversing never alters the
        /// caller's array; too few bytes after startIndex throws IndexOutOfRangeException during
        /// the copy.
        /// </summary>
        public static double ToDoubleNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[8];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToDouble(bytes, 0);
        }

        public static float ToFloatNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[4];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToFloat(bytes, 0);
        }

        public static int ToIntegerNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[4];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToInteger(bytes, 0);
        }

        /// <summary>
        /// The reversed pair is in native order before zero-extension: network bytes 01 02 become
        /// 02 01 on a little-endian machine and decode to 258.
        /// </summary>
        public static int ToIntegerFromShortNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[2];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToIntegerFromShort(bytes, 0);
        }

        public static long ToLongNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[8];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToLong(bytes, 0);
        }

        /// <summary>
        /// Same pattern with four bytes: network 00 00 01 02 decodes to 258, and FF FF FF FF to
        /// 4294967295.
        /// </summary>
        public static long ToLongFromIntegerNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[4];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToLongFromInteger(bytes, 0);
        }

        public static short ToShortNetwork(byte[] value, int startIndex)
        {
            byte[] bytes = new byte[2];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = value[startIndex + index];
            }

            if (IsLittleEndian())
            {
                Reverse(bytes);
            }

            return ToShort(bytes, 0);
        }
        #endregion
    }
}

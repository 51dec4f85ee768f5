using Newtonsoft.Json;
using System;
using System.Linq;

namespace ConfigurationManagement.Tool
{
    public static class Extend
    {
        public static byte[] SubArray(this byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// XOR of all bytes, the checksum of a Package.
        /// </summary>
        public static byte GetXor(this byte[] data)
        {
            byte xor = 0;
            foreach (var b in data)
                xor ^= b;
            return xor;
        }

        /// <summary>
        /// Two upper-case hex digits a byte, no separators: {0x0A, 0x1B} gives "0A1B".
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// The inverse of ToHexString; lower-case digits parse too.
        /// </summary>
        public static byte[] ToArray(this string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Four bytes in BitConverter's order; ToFloat reads them back.
        /// </summary>
        public static byte[] ToBytes(this float value)
        {
            return BitConverter.GetBytes(value);
        }

        public static float ToFloat(this byte[] data)
        {
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// A deep copy through Newtonsoft.Json.
        /// </summary>
        public static T JsonClone<T>(this T obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }
    }
}

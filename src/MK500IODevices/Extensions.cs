/*
 * Helpers for the device parser: slicing arrays, turning a decimal 48-bit number into MAC hex
 * digits, comparing dotted versions and stepping an address's last part. IncreaseIp keeps its
 * working buffers in static fields shared by all calls.
 */
using System;
using System.Globalization;
using System.Text;

namespace MK500IODevices
{
    public static class Extensions
    {
        private static string[] octetsArray;

        /// <summary>
        /// Throws when offset plus length runs past the array.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int offset, int length)
        {
            T[] result = new T[length];
            Array.Copy(array, offset, result, 0, length);
            return result;
        }
        /// <summary>
        /// Accepts decimal text below 2^48 and returns twelve uppercase hex digits, most
        /// significant byte first: 1108152157446 gives 010203040506. Larger values throw
        /// OverflowException.
        /// </summary>
        public static String ParseUInt48(string inputVal)
        {
            UInt64 result;
            try
            {
                result = UInt64.Parse(inputVal, NumberStyles.Integer, CultureInfo.CurrentCulture.NumberFormat);
                if (result >> 48 != 0)
                {
                    throw new OverflowException();
                }
            }
            catch (OverflowException)
            {
                throw new OverflowException("Value was either too large or too small for a UInt48");
            }

            String res = String.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                (byte)(result >> 40),
                (byte)(result >> 32),
                (byte)(result >> 24),
                (byte)(result >> 16),
                (byte)(result >> 8),
                (byte)(result));
            return res;
        }

        public static bool VersionIsFreshEnough(this String ver, String minVersion)
        {
            var minParts = minVersion.Split('.');
            var verParts = ver.Split('.');
            for (int i = 0; i < 4; i++)
            {
                if (Int32.Parse(verParts[i]) > Int32.Parse(minParts[i])) {
                    return true;
                }
                
                if (Int32.Parse(verParts[i]) < Int32.Parse(minParts[i]))
                {
                    return false;
                }
            }
            return true;
        }

        static StringBuilder sb = new StringBuilder();
        public static String IncreaseIp(this String sourceIp)
        {
            sb.Clear();

            octetsArray = sourceIp.Split('.');
            for (int i = 0; i < (octetsArray.Length- 1); i++)
            {
                sb.Append(octetsArray[i]);
                sb.Append(".");
            }
            sb.Append((int.Parse(octetsArray[octetsArray.Length - 1]) + 1));
            return sb.ToString();
        }
    }
}

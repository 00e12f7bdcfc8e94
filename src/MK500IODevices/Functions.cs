/*
 * Validates IPv4 host addresses and subnet masks given as text, packing dotted IPv4 text into a
 * 32-bit value with the first octet highest.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MK500IODevices
{
    public class Functions
    {
        public Functions() { }

        public bool isIpAcceptible(string ip_text, out uint ip_value)
        {
            // Set before validation, so the out value is the packed address, or 0 for non-IPv4
            // text, even when false is returned.
            ip_value = convertIptoULong(ip_text);

            if (IPAddress.TryParse(ip_text, out var ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                var address = ipAddress.GetAddressBytes();

                // Rejects first octets 0, 127 (loopback) and 224 or above (multicast and
                // reserved).
                if (address[0] == 0 || address[0] == 127 || address[0] >= 224)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public bool isIpMaskAcceptible(string mask_text, out uint mask_value)
        {
            mask_value = convertIptoULong(mask_text);

            if (mask_value == 0)
            {
                return false;
            }
            else
            {
                var reverse_mask = ~mask_value;
                return (reverse_mask & (reverse_mask + 1)) == 0;
            }
        }

        public uint convertIptoULong(string iptext)
        {
            if (IPAddress.TryParse(iptext, out var ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                var address = ipAddress.GetAddressBytes();
                return (((uint)address[0]) << 24) + ((uint)address[1] << 16) +
                    ((uint)address[2] << 8) + address[3];
            }

            // Unparsable text yields 0, the same value as 0.0.0.0.
            return 0;
        }
        public string convetIptoULongAsString(string iptext)
        {
            var res_ip = convertIptoULong(iptext);

            return Convert.ToString(res_ip);
        }
    }
}

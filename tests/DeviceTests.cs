/*
 * Builds an LLDP datagram from type-length-value records and feeds it to CPU50x_LLDPDevice, then
 * checks which datagrams it accepts and which fields it parses. The other tests check the IP and
 * mask validators, numeric version comparison, IANA and Windows time zone conversion, the password
 * rule, and password hashing per controller. FromLldp is the shared helper: tests vary its port
 * description, product code or serial to get each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using fallover;
using MK500IODevices;
using TimeZoneConverter;
using Xunit;

namespace fallover.Tests
{
    public class DeviceTests
    {
        private static readonly PhysicalAddress Mac = PhysicalAddress.Parse("02-00-00-05-03-01");

        private static CPU50x_LLDPDevice FromLldp(string portDescription = "eth0", string productCode = CPU50x_LLDPDevice.CPU503,
            string serial = "5030012345")
        {
            var datagram = new List<byte>();
            // Each record gets a two-byte header: the type shifted left by one, then the value
            // length. For example, type 4 with "eth0" gives 0x08 0x04 and then the four
            // characters. This holds only for values under 256 bytes, so the ninth length bit
            // stays zero.
            void Tlv(int type, IEnumerable<byte> value)
            {
                var bytes = value.ToArray();
                datagram.AddRange(new[] {(byte) (type << 1), (byte) bytes.Length}.Concat(bytes));
            }

            // Chassis ID subtype 4 and port ID subtype 3 both mark the value that follows as a MAC
            // address.
            Tlv(1, new byte[] {4}.Concat(Mac.GetAddressBytes()));
            Tlv(2, new byte[] {3}.Concat(Mac.GetAddressBytes()));
            // The TTL is two big-endian bytes, so 0 and 120 give 120 seconds, as asserted below.
            Tlv(3, new byte[] {0, 120});
            Tlv(4, Encoding.ASCII.GetBytes(portDescription));
            Tlv(6, Encoding.ASCII.GetBytes($"VendorID=0x000001B5 ProductCode={productCode} RevisionNumber=0x00010000 SerialNumber={serial}"));
            Tlv(8, new byte[] {5, 1, 192, 168, 1, 10, 2, 0, 0, 0, 1, 0});
            // A type 0 record with no value ends the datagram.
            Tlv(0, new byte[0]);
            return new CPU50x_LLDPDevice(datagram.ToArray(), Mac, false);
        }

        [Fact]
        public void LldpDatagramOfAControllerIsAccepted()
        {
            var cpu = FromLldp();

            Assert.True(cpu.IsValid);
            Assert.Equal(CPU50x_LLDPDevice.CPU503, cpu.ProductCode);
            Assert.Equal("5030012345", cpu.SerialNumber);
            Assert.Equal(120, cpu.TTL);
            // The key is the MAC's hex digits with no separators, followed by the management
            // address from the type 8 record.
            Assert.Equal("020000050301192.168.1.10", cpu.tableKey);
        }

        [Theory]
        [InlineData("eth2", CPU50x_LLDPDevice.CPU503)]
        [InlineData("eth0", CPU50x_LLDPDevice.MK544)]
        public void LldpDatagramIsRefusedForAPortOrProductItDoesNotTake(string portDescription, string productCode)
        {
            Assert.False(FromLldp(portDescription, productCode).IsValid);
        }

        [Theory]
        [InlineData("192.168.1.1", true)]
        [InlineData("127.0.0.1", false)]
        [InlineData("not an ip", false)]
        public void IpAddressCheck(string ip, bool acceptable)
        {
            Assert.Equal(acceptable, new Functions().isIpAcceptible(ip, out _));
        }

        [Theory]
        [InlineData("255.255.255.0", true)]
        [InlineData("255.0.255.0", false)]
        [InlineData("0.0.0.0", false)]
        public void MaskCheck(string mask, bool acceptable)
        {
            Assert.Equal(acceptable, new Functions().isIpMaskAcceptible(mask, out _));
        }

        [Theory]
        [InlineData("1.3.6.0", "1.3.6.0", true)]
        [InlineData("1.3.5.9", "1.3.6.0", false)]
        [InlineData("1.10.0.0", "1.9.0.0", true)]
        public void VersionIsFreshEnoughComparesEachPartAsANumber(string version, string minimum, bool fresh)
        {
            Assert.Equal(fresh, version.VersionIsFreshEnough(minimum));
        }

        [Theory]
        [InlineData("Europe/Moscow", "Russian Standard Time")]
        [InlineData("Asia/Kolkata", "India Standard Time")]
        [InlineData("Asia/Calcutta", "India Standard Time")]
        public void IanaNameAndAliasConvertToWindows(string iana, string windows)
        {
            Assert.Equal(windows, TZConvert.IanaToWindows(iana));
        }

        [Fact]
        public void WindowsIdConvertsToCanonicalIanaName()
        {
            // "001" asks for the default, world-wide mapping of a Windows zone.
            Assert.Equal("Europe/Moscow", TZConvert.WindowsToIana("Russian Standard Time", "001"));
            Assert.Equal("Asia/Kolkata", TZConvert.WindowsToIana("India Standard Time", "001"));
            Assert.Throws<InvalidTimeZoneException>(() => TZConvert.IanaToWindows("Nowhere/Town"));
        }

        [Theory]
        [InlineData("Abcdefgh12", true)]
        [InlineData("Abcd12!", false)]
        [InlineData("abcdefghij12", false)]
        public void PasswordRuleNeedsTenCharactersOfThreeGroups(string password, bool valid)
        {
            Assert.Equal(valid, PasswordManager.PasswordIsValid(password));
        }

        [Fact]
        public void OnePasswordHashesDifferentlyOnTwoControllers()
        {
            var first = PasswordManager.HashValue(FromLldp(), "Abcdefgh12");
            // Only the serial differs between the two controllers, yet the hashes differ. Hashing
            // the same inputs again gives the same bytes.
            var second = PasswordManager.HashValue(FromLldp(serial: "5030099999"), "Abcdefgh12");

            Assert.Equal(StaticNames.OthersParameters.KEY_LEN, first.Length);
            Assert.Equal(first, PasswordManager.HashValue(FromLldp(), "Abcdefgh12"));
            Assert.NotEqual(first, second);
        }
    }
}

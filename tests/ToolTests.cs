/*
 * Checks the helpers without a port: Package and FreqPackage round trips through their bytes,
 * Package's rejection of broken frames, the positions in SerialPortHelper's lists that the device
 * uses as codes, and Extend's hex conversions.
 */
using ConfigurationManagement.Library.Package;
using ConfigurationManagement.Tool;
using System;
using Xunit;

namespace ConfigurationManagement.Tests
{
    public class ToolTests
    {
        [Fact]
        public void Package_ParsesBackFromItsBytes_AndRejectsBrokenFrames()
        {
            var bytes = new Package(0x51, new byte[] { 0x04, 0xEC, 0xED, 0x7F }).ToBytes();
            // Checksum 51 ^ 04 ^ EC ^ ED ^ 7F = 2B; the EC ED inside the data is sent as is.
            Assert.Equal("CEDE5104ECED7F2BECED", bytes.ToHexString());

            var parsed = new Package(bytes);
            Assert.Equal(0x51, parsed.Frame);
            Assert.Equal(new byte[] { 0x04, 0xEC, 0xED, 0x7F }, parsed.Data);

            var badChecksum = (byte[])bytes.Clone();
            // Index 7 holds the check byte 2B; flipping its low bit gives 2A.
            badChecksum[7] ^= 0x01;
            // xUnit's Throws<Exception> needs exactly Exception, not a subclass, so these also pin
            // the type Package throws.
            Assert.Throws<Exception>(() => new Package(badChecksum));
            // Without the leading CE, and then without the final ED, the frame is rejected as
            // well.
            Assert.Throws<Exception>(() => new Package(bytes.SubArray(1, bytes.Length - 1)));
            Assert.Throws<Exception>(() => new Package(bytes.SubArray(0, bytes.Length - 1)));
        }

        [Fact]
        public void FreqPackage_BytesParseBackToBothValues()
        {
            var bytes = new FreqPackage(-12.5f, 85.25f).ToBytes();
            Assert.Equal(8, bytes.Length);

            var parsed = new FreqPackage(bytes);
            // -12.5 and 85.25 are exact in a float, so exact equality holds after the round trip.
            Assert.Equal(-12.5f, parsed.StartFreq);
            Assert.Equal(85.25f, parsed.EndFreq);
        }

        [Fact]
        public void DeviceCodes_AreThePositionsInTheSerialPortLists()
        {
            // Baud codes are one-based, as Service_RcvEvent decodes 0x40 and Button_Click_3 writes it.
            Assert.Equal(4, SerialPortHelper.GetAllBaudRate().IndexOf(9600) + 1);
            // 115200 is the eleventh and last entry, so the highest baud code is 11.
            Assert.Equal(11, SerialPortHelper.GetAllBaudRate().IndexOf(115200) + 1);
            // Parity codes 0 to 4 are None, Odd, Even, Mark, Space, and the names parse back.
            Assert.Equal(new[] { "None", "Odd", "Even", "Mark", "Space" }, SerialPortHelper.GetAllParityName());
            Assert.Equal(System.IO.Ports.Parity.Even, System.Enum.Parse(typeof(System.IO.Ports.Parity), SerialPortHelper.GetAllParityName()[2]));
        }

        [Fact]
        public void Hex_ConvertsBothWays_LowerCaseIncluded()
        {
            Assert.Equal("0A1B", new byte[] { 0x0A, 0x1B }.ToHexString());
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, Extend.ToArray("AABBCC"));
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, Extend.ToArray("aabbcc"));
            // All sixteen hex digits go in lower-case and come back upper-case.
            Assert.Equal("00112233445566778899AABBCCDDEEFF", Extend.ToHexString(Extend.ToArray("00112233445566778899aabbccddeeff")));
        }
    }
}

using System;
using Xunit;

namespace SmartFlow.Tests
{
    public class CRCTests
    {
        private static byte[] WireBytes(byte[] frame, uint len)
        {
            byte[] crc = BitConverter.GetBytes(CRC.crc16tablefast(frame, len));
            return new[] { crc[0], crc[1] };
        }

        [Fact]
        public void Crc16_GivesModbusWireBytes()
        {
            Assert.Equal(new byte[] { 0xC5, 0xCD }, WireBytes(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }, 6));
            // The init read the program sends; bytes past len are left out of the sum.
            Assert.Equal(new byte[] { 0x75, 0xC6 }, WireBytes(new byte[] { 0x01, 0x03, 0x00, 0x03, 0x00, 0x11, 0xFF, 0xFF }, 6));
        }
    }
}

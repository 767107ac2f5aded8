/*
 * Folds each of the first len bytes into a 16-bit remainder in two table steps of four bits each,
 * so a 16-entry table is enough where a whole-byte table would need 256 entries.
 */
namespace SmartFlow
{
    /// <summary>
    /// Modbus RTU 校验：CRC-16，初值0xFFFF，反向多项式0xA001
    /// </summary>
    public static class CRC
    {
        /// <summary>
        /// 半字节查表：每个值是4位数据移出后的余式
        /// </summary>
        private static readonly uint[] crc_table = new uint[16]
        {
            0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
            0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400
        };

        /// <summary>
        /// 计算前len个字节的CRC，先发低字节
        /// </summary>
        /// <param name="ptr">数据</param>
        /// <param name="len">参与计算的长度</param>
        /// <returns></returns>
        public static uint crc16tablefast(byte[] ptr, uint len)
        {
            uint crc = 0xFFFF;
            // With len 0 the start value 0xFFFF comes back unchanged, and a len above ptr.Length
            // throws IndexOutOfRangeException.
            for (uint i = 0; i < len; i++)
            {
                // 先低4位，再高4位
                crc = crc_table[(ptr[i] ^ crc) & 0x0F] ^ (crc >> 4);
                // This step reads the remainder left by the low-nibble step, so the two lines
                // cannot be swapped.
                crc = crc_table[((uint)(ptr[i] >> 4) ^ crc) & 0x0F] ^ (crc >> 4);
            }
            // The value stays below 0x10000 because every step shifts right by four bits and XORs
            // with a table entry below 0x10000.
            return crc;
        }
    }
}

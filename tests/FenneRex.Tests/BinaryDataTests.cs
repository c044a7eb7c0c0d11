/*
 * Checks BinaryData's download packaging and its sequential field readers against fixed byte
 * arrays.
 */
using System;
using FenneRex;
using Xunit;

namespace FenneRex.Tests
{
    public class BinaryDataTests
    {
        [Fact]
        public void PackagedForDownloadPutsLengthFirstAndChecksumLast()
        {
            BinaryData objData = new BinaryData();
            objData.AddBinary(new byte[] { 0xF0, 0x20, 0x05 });

            // Checksum: (3 + 0xF0 + 0x20 + 0x05) mod 256
            Assert.Equal(new byte[] { 3, 0xF0, 0x20, 0x05, 0x18 }, objData.PackagedForDownload());
        }

        [Fact]
        public void GetReadersDecodeFieldsInOrderAndFlagAReadPastTheEnd()
        {
            BinaryData objData = new BinaryData();
            // The values are little-endian: FE FF reads as -2, 34 12 as 0x1234, and 04 03 02 01 as
            // 0x01020304.
            objData.AddBinary(new byte[] { 0xFE, 0xFF, 0x34, 0x12, 0x04, 0x03, 0x02, 0x01 });
            objData.AddBinary(BitConverter.GetBytes(1.5f));
            objData.AddBinary(new byte[] { (byte)'A', (byte)'B', 0, 0 });
            objData.AddBinary(new byte[] { (byte)'H', 0, (byte)'i', 0, 0, 0 });

            // The arrays add up to 8 + 4 + 4 + 6 = 22 bytes.
            Assert.Equal(22, objData.UnprocessedBytes);
            Assert.Equal((short)-2, objData.GetInt16());
            Assert.Equal((short)0x1234, objData.GetInt16());
            Assert.Equal(0x01020304, objData.GetInt());
            // Two 2-byte reads and one 4-byte read have consumed 8 bytes, which leaves 14.
            Assert.Equal(14, objData.UnprocessedBytes);
            Assert.Equal(1.5, objData.GetFloat());
            // The trailing zero bytes are dropped from the ASCII text, and the Unicode read takes
            // 6 bytes as three two-byte characters.
            Assert.Equal("AB", objData.GetAsciiString(4));
            Assert.Equal("Hi", objData.GetUnicodeString(6));
            Assert.Equal(0, objData.UnprocessedBytes);
            Assert.False(objData.IsCorrupt);

            // Reading past the end returns 0 and sets IsCorrupt rather than throwing.
            Assert.Equal((short)0, objData.GetInt16());
            Assert.True(objData.IsCorrupt);
        }
    }
}

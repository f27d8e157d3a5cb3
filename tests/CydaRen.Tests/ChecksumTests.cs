/*
 * Checks the checksum code against fixed known answers. The CRC presets and the default algorithm
 * from HashAlgorithm.Create are hashed over the ASCII string "123456789". MainForm.ComputeChecksum
 * must give the Fletcher check bytes, and MainForm.FixRawChecksum must repair an N24V3 memory
 * block in place. A resource string is also read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CydaRen.Checksums;
using Xunit;
using DraveFenIO = DraveFen.SDK.DraveFenIO;

namespace CydaRen.Tests
{
    public class ChecksumTests
    {
        /// <summary>
        /// Shared read-only input: every hash test here computes over these nine bytes, and no test
        /// writes to the array.
        /// </summary>
        private static readonly byte[] CheckInput = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void CreateWithoutNameComputesCrc32()
        {
            System.Security.Cryptography.HashAlgorithm crc = DraveFenIO.HashAlgorithm.Create();

            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, crc.ComputeHash(CheckInput));
            // ToString lists the parameters of the created CRC, so this also pins the default's
            // width, polynomial, init value, final XOR and reflection.
            Assert.Equal("CydaRen.Checksums.CrcAlgorithm (CrcParameters: Width=32, Polynomial=0x4C11DB7, Init=0xFFFFFFFF, XorOut=0xFFFFFFFF, Reflect=True)", crc.ToString());
        }

        [Fact]
        public void CreateByNameFindsThisAssemblysAlgorithmOrFallsBackToTheFramework()
        {
            // A namespace-relative name resolves to this assembly's FletcherAlgorithm, while the
            // plain framework name "SHA1" still gives a framework SHA1.
            Assert.IsType<FletcherAlgorithm>(DraveFenIO.HashAlgorithm.Create("Checksums.FletcherAlgorithm"));
            Assert.IsAssignableFrom<System.Security.Cryptography.SHA1>(DraveFenIO.HashAlgorithm.Create("SHA1"));
        }

        [Theory]
        [InlineData(13, "B4C8")]             // reflected, CRC-16/USB
        [InlineData(11, "29B1")]             // not reflected, CRC-16/CCITT-FALSE
        [InlineData(30, "62EC59E3F1A4F00A")] // 64 bit, CRC-64/WE
        [InlineData(32, "E9C6D914C4B8D9CA")] // 64 bit reflected
        public void PresetsGiveTheirCheckValues(int preset, string check)
        {
            // The int from InlineData is cast to CrcPreset. The hash bytes are joined as two-digit
            // upper-case hex, in the order ComputeHash returns them, to match the check strings.
            CrcAlgorithm crc = new CrcAlgorithm(CrcParameters.FromPreset((CrcPreset)preset));

            Assert.Equal(check, string.Concat(crc.ComputeHash(CheckInput).Select(b => b.ToString("X2"))));
        }

        [Fact]
        public void ComputeChecksumGivesTheFletcher16CheckBytes()
        {
            // Fletcher-16 of "abcde" is C8 F0; the check bytes bring both sums to zero
            Assert.Equal(new byte[] { 0x46, 0xC8 }, MainForm.ComputeChecksum(Encoding.ASCII.GetBytes("abcde")));
        }

        [Fact]
        public void FixRawChecksumRepairsOnlyFailedN24V3Memory()
        {
            List<byte> data = new List<byte>(new byte[1280]);
            // 1280 zero bytes with byte 194 set to 1, which the test treats as a failed N24V3
            // block.
            data[194] = 0x01;

            // The same data under another model is left alone and returns false, and a 1279-byte
            // N24V3 block is refused too.
            Assert.False(MainForm.FixRawChecksum(DraveFenIO.DEVICE_TYPE.N24C16IA3, data));
            Assert.False(MainForm.FixRawChecksum(DraveFenIO.DEVICE_TYPE.N24V3, new List<byte>(new byte[1279])));
            Assert.True(MainForm.FixRawChecksum(DraveFenIO.DEVICE_TYPE.N24V3, data));
            // The repair writes into the list itself, at bytes 194-195 and 526-527. The final call
            // on the repaired list returns false.
            Assert.Equal(new byte[] { 0x00, 0x3F }, data.GetRange(194, 2));
            Assert.Equal(new byte[] { 0xF3, 0xCC }, data.GetRange(526, 2));
            Assert.False(MainForm.FixRawChecksum(DraveFenIO.DEVICE_TYPE.N24V3, data));
        }

        [Fact]
        public void ResourcesAreReadThroughTheStringTable()
        {
            Assert.Equal("Please wait...", Properties.Resources.PleaseWait);
        }
    }
}

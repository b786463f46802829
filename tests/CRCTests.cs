/*
 * xUnit tests for the CRC class. Most feed the ASCII digits "123456789" through crcNext one byte
 * at a time and compare the crc field with a known value. Others check that the stream, reader and
 * file methods match the default result, and that Init and InitCustom throw Exception for
 * unsupported choices.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public class CRCTests
{
    static readonly byte[] check = Encoding.ASCII.GetBytes("123456789");

    /// <summary>
    /// Reads crc right after the last byte, so each expected value is what the field holds with no
    /// further call.
    /// </summary>
    static uint Feed(CRC c)
    {
        foreach (byte b in check)
        {
            c.crcNext(b);
        }
        return c.crc;
    }

    [Fact]
    public void DefaultIsCrc32()
    {
        Assert.Equal(0xCBF43926u, Feed(new CRC()));
    }

    // Plain engine unreflected at widths 16 and 24, CRC_CCITT engine with and without reflection; Init resets a used object
    [Theory]
    [InlineData(CRC.CRCalgorithm.CRC16_ccitt_29B1, 0x29B1u)]
    [InlineData(CRC.CRCalgorithm.CRC24, 0x21CF02u)]
    [InlineData(CRC.CRCalgorithm.CRC16_kermit, 0x2189u)]
    [InlineData(CRC.CRCalgorithm.CRC16_ccitt, 0xE5CCu)]
    public void PredefinedAlgorithms(CRC.CRCalgorithm a, uint expected)
    {
        CRC c = new CRC(CRC.CRCalgorithm.CRC32);
        c.crcNext(0x55);
        c.Init(a);
        Assert.Equal(expected, Feed(c));
    }

    [Fact]
    public void Iso13239()
    {
        Assert.Equal(0x906Eu, Feed(new CRC(CRC.CRCalgorithm.CRC16_ISO_13239)));
    }

    [Theory]
    [InlineData(1, 0x1021u, 0u, 0xE5CCu)]
    [InlineData(2, 0x1021u, 0u, 0x29B1u)]
    [InlineData(3, 0x8408u, 0xFFFFu, 0x906Eu)]
    public void CustomVariants(int variant, uint poly, uint xorout, uint expected)
    {
        CRC c = new CRC();
        // Each variant must give the same value as a predefined algorithm: 1 gives 0xE5CC like
        // CRC16_ccitt, 2 gives 0x29B1 like CRC16_ccitt_29B1, and 3, with 0x8408 and xorout 0xFFFF,
        // gives 0x906E like CRC16_ISO_13239.
        c.InitCustom(variant, 16, poly, false, false, xorout, 0xFFFF);
        Assert.Equal(expected, Feed(c));
    }

    [Theory]
    [InlineData(CRC.CRCalgorithm.CRC_custom)]
    [InlineData(CRC.CRCalgorithm.CRC_custom2)]
    [InlineData(CRC.CRCalgorithm.CRC_custom3)]
    public void InitRefusesCustomValues(CRC.CRCalgorithm a)
    {
        // Assert.Throws matches the exact type, so throwing a subclass of Exception would fail
        // this test.
        Assert.Throws<Exception>(() => new CRC().Init(a));
    }

    [Fact]
    public void InitCustomRefusesOtherVariants()
    {
        Assert.Throws<Exception>(() => new CRC().InitCustom(4, 16, 0x1021, false, false, 0, 0xFFFF));
    }

    [Fact]
    public void StreamAndBinaryReader()
    {
        Assert.Equal(0xCBF43926u, new CRC().GetStreamCrc(new MemoryStream(check)));
        Assert.Equal(0xCBF43926u, new CRC().GetStreamCrc(new BinaryReader(new MemoryStream(check))));
    }

    [Fact]
    public void File()
    {
        string path = Path.GetTempFileName();
        // File is qualified because the method named File hides the type here; the finally block
        // deletes the temp file even when the assertion fails.
        System.IO.File.WriteAllBytes(path, check);
        try
        {
            Assert.Equal(0xCBF43926u, new CRC().GetFileCrc(path));
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }
}

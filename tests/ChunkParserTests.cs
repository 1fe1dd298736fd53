/*
 * Checks the chunk parser's byte helpers: big-endian integer reads that tolerate short data, and
 * text decoding whose encoding is detected from the bytes as ASCII, UTF-8, Shift_JIS (code page
 * 932) or UTF-16, or reported as null when none fits.
 */
using System.Text;
using ChunkParsing;
using Xunit;

namespace DTXEditor.Tests;

public class ChunkParserTests
{
    static ChunkParserTests()
    {
        // As the start does: .NET has no Shift_JIS or EUC-JP until the provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    [Fact]
    public void BigEndianIntegersStopAtTheEndOfTheData()
    {
        var bytes = new byte[] { 0x4D, 0x54, 0x01, 0xE0 };
        // The bytes 0x01 and 0xE0 read big-endian give 0x01E0 = 480.
        Assert.Equal(480, ChunkParser.ReadBigEndianInt(bytes, 2, 2));
        Assert.Equal(0x4D5401E0, ChunkParser.ReadBigEndianInt(bytes, 0, 4));
        // Reading four bytes from offset 2 finds only two; they still shift left as if zeros
        // followed, giving 0x01E00000, and a zero length gives 0.
        Assert.Equal(0x01E00000, ChunkParser.ReadBigEndianInt(bytes, 2, 4));
        Assert.Equal(0, ChunkParser.ReadBigEndianInt(bytes, 0, 0));
    }

    [Fact]
    public void TextIsReadInTheEncodingThatIsDetected()
    {
        var sjis = Encoding.GetEncoding(932);
        Assert.Equal("Drums", ChunkParser.ReadText(Encoding.ASCII.GetBytes("Drums"), 0, 5));
        var kana = sjis.GetBytes("ドラムス");
        Assert.Equal("ドラムス", ChunkParser.ReadText(kana, 0, kana.Length));
        var utf8 = Encoding.UTF8.GetBytes("鼓");
        Assert.Equal("鼓", ChunkParser.ReadText(utf8, 0, utf8.Length));
        Assert.Equal("", ChunkParser.ReadText(utf8, 0, 0));
    }

    [Fact]
    public void EncodingDetectionTellsTheInputsApart()
    {
        Assert.Equal(Encoding.ASCII, ChunkParser.DetectEncoding(Encoding.ASCII.GetBytes("Snare")));
        Assert.Equal(Encoding.UTF8, ChunkParser.DetectEncoding(Encoding.UTF8.GetBytes("ドラム")));
        // The Shift_JIS result is compared by code page rather than by encoding instance.
        Assert.Equal(932, ChunkParser.DetectEncoding(Encoding.GetEncoding(932).GetBytes("ドラム")).CodePage);
        Assert.Equal(Encoding.Unicode, ChunkParser.DetectEncoding(Encoding.Unicode.GetBytes("HH")));
        Assert.Null(ChunkParser.DetectEncoding(new byte[] { 0x41, 0x7F, 0x42 }));
    }
}

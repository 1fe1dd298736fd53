/*
 * Loads a chart file into memory, checks its first four bytes against an expected signature, then
 * scans for section headers and hands each section to a MidiTrackReader that parses it. Each
 * reader receives this parser and its own index, so it can reach Resolution and the shared note
 * lists. The constructor has to run before ParseSections, which does nothing when the signature
 * check failed. Static helpers turn bytes into hex text, read big-endian integers and decode
 * strings by guessing their encoding from byte patterns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DTXEditor;
using MidiParsing;
using NoteModel;
using ResourceStrings;

namespace ChunkParsing;

/// <summary>
/// 谱面的封装。
/// </summary>
internal class ChunkParser
{
    /// <summary>
    /// 谱面的文件路径。
    /// </summary>
    public string FilePath;

    /// <summary>
    /// 谱面文件的字节码。
    /// </summary>
    public byte[] FileBytes;

    public bool HasValidSignature;

    public List<MidiTrackReader> Sections;

    public List<Note> Notes;

    public float InitialBpm;

    public string Label;

    public int[] NoteCounts;

    public int[] ChannelNoteCounts;

    public int Resolution;

    public MainWindow EditorWindow;

    public List<Note> PendingNotes;

    public int LastPosition;

    public System.Windows.Forms.DataGridView GridView;

    public bool[] EnabledChannels;

    public int SectionCount()
    {
        return Sections.Count;
    }

    public ChunkParser(string path)
    {
        FilePath = path;
        FileBytes = File.ReadAllBytes(FilePath);
        // Formats bytes 0 to 3 with FormatBytes and compares the text with a looked-up string; a
        // file shorter than four bytes gives a shorter string and so fails.
        HasValidSignature = (FormatBytes(FileBytes, 0, 4) == Lookup.DecryptString(982693805 ^ 971113337 ^ 57714544));

        Sections = new List<MidiTrackReader>();
        Notes = new List<Note>();
        // NoteCounts has one slot per possible byte value, 0 to 255.
        NoteCounts = new int[256];
        PendingNotes = new List<Note>();

        InitialBpm = 0f;
        LastPosition = 0;
        ChannelNoteCounts = new int[17];
        GridView = null;
        EnabledChannels = new bool[64];
        // Only index 9 starts enabled; the other 63 entries are false.
        EnabledChannels[9] = true;
    }

    public void ParseSections()
    {
        // Without a matching signature no section is read, Sections stays empty and Resolution
        // keeps its default of zero.
        if (!HasValidSignature)
            return;

        // Only PendingNotes is replaced here; Sections and Notes keep their contents, so a second
        // call appends the same sections again after the first ones.
        PendingNotes = new List<Note>();

        // Resolution is the two-byte big-endian value at offsets 12 and 13, e.g. bytes 0x01 0xE0
        // give 480.
        Resolution = ReadBigEndianInt(FileBytes, 12, 2);


        // 遍历全部数据，然后按——[当前数据头] [当前数据长度int] [数据内容](4+4+x)——这样的结构解析数据。
        for (int i = 0; i < FileBytes.Length; i++)
        {
            // 如果没有与当前数据头匹配的数据头，则啥也不做。
            if (FormatBytes(FileBytes, i, 4) != Lookup.DecryptString(unchecked(656376408 + -1961964564) ^ -1305584134))
                continue;

            // 读取数据长度，长度超出文件剩余部分时不作为片段处理。
            var 当前片段长度 = ReadBigEndianInt(FileBytes, i + 4, 4);
            // For a header at i=100 in a 1000-byte file the largest accepted length is 892, so
            // header, length field and content end exactly at the file end. Negative values come
            // from a four-byte length whose top byte is 0x80 or more.
            if (当前片段长度 < 0 || 当前片段长度 > FileBytes.Length - i - 8)
                continue;

            // 获取到数据内容（长度：加上标头和长度值的8字节）
            var 当前片段数据 = new byte[当前片段长度 + 8 + 8];
            // Copies header, length field and content; the extra 8 bytes at the end of the buffer
            // stay zero.
            Array.Copy(FileBytes, i, 当前片段数据, 0, 当前片段长度 + 8);

            // 把读到的数据片段加到片段表中
            Sections.Add(new MidiTrackReader(this, SectionCount(), 当前片段数据));

            // 该片段的数据的索引为：【片段表.Count - 1】，然后解析该片段。
            Sections[^1].ParseEvents();
        }
    }

    #region 数据读取处理
    /// <summary>
    /// 从指定位置以16进制的格式读取数据内容。
    /// </summary>
    public static string FormatBytes(byte[] bytes, int offset, int count)
    {
        var str = "";
        // A zero or negative count returns an empty string without touching the array.
        if (count <= 0)
            return "";
        for (int i = offset; i < offset + count; i++)
        {
            // Running past the array end stops early, so a short read yields fewer byte groups.
            if (i >= bytes.Length)
                break;
            // 每次获取一个byte转成16进制字符串连起来最后用 - 进行拼接
            str += bytes[i].ToString(Lookup.DecryptString(-610994509 ^ -610998933)) + Lookup.DecryptString(510230334 ^ 510229760);
        }
        if (str.Length == 0)
            return "";
        // Removes the final character, the end of the separator appended after the last byte.
        return str.Substring(0, str.Length - 1);
    }

    /// <summary>
    /// 从指定位置读取字节，检测编码后转换出字符串内容（无法判断时按UTF16LE处理）。
    /// </summary>
    public static string ReadText(byte[] bytes, int offset, int count)
    {
        // 进行长度检查
        if (count <= 0) return "";
        // 这里的byte数组应该通过new byte[count+1]来创建
        byte[] strBytes = new byte[count + 1];
        // The extra zero byte at index count lets DetectEncoding trim one trailing zero and lets the
        // later Trim remove NULs.
        for (int i = offset; i < offset + count; i++)
        {
            // Bytes past the array end are skipped, leaving those slots zero.
            if (i >= bytes.Length)
                break;
            strBytes[i - offset] = bytes[i];
        }

        var encoding = DetectEncoding(strBytes);
        if (encoding == null)
            encoding = Encoding.Unicode;

        // 最后将 trim 掉前后的 '\0'，构造字符串返回
        return encoding.GetString(strBytes).Trim('\0');
    }

    /// <summary>
    /// 通过指定的偏移量，按照大端格式转换出整数数据。
    /// </summary>
    public static int ReadBigEndianInt(byte[] bytes, int offset, int count)
    {
        var num = 0;
        if (count <= 0)
            return 0;
        // Weights each byte by 256 to the power of its distance from the last byte: 0x01 0x02 0x03
        // with count 3 gives 65536 + 512 + 3 = 66051.
        for (var i = offset; i < offset + count; i++)
        {
            // If the array ends early the bytes already read keep their high weights, so a count
            // of 2 with only 0x01 left gives 256.
            if (i >= bytes.Length)
                break;
            // With a count of 4 and a first byte of 0x80 or above, the int product overflows and the
            // result turns negative, which the caller's length check rejects.
            num += bytes[i] * (int)Math.Pow(0x100, count - (i - offset) - 1);
        }
        return num;
    }
    #endregion

    /// <summary>
    /// Returns ASCII, UTF-16LE, ISO-2022-JP, EUC-JP, Shift_JIS or UTF-8 by running its checks in
    /// order, or null when none decides; data must hold at least one byte because its last index is
    /// read.
    /// </summary>
    public static Encoding DetectEncoding(byte[] data)
    {
        byte b, b2, b3, b4;

        var len = data.Length;

        // Checks if the last byte is 0 and add the removed character.
        if (data[len - 1] == 0)
            len--;

        // 1a. US-ASCIIかを調べる
        var string_ascii = true;
        for (var i2 = 0; i2 < len; ++i2)
        {
            var b5 = data[i2];
            // 印字可能US-ASCII文字のみ含んでいる場合はASCII
            if (b5 < 0x20 || b5 > 0x7E)
            {
                string_ascii = false;
                break;
            }
        }
        // Printable bytes only, or nothing left after the trailing zero is dropped, counts as
        // ASCII.
        if (string_ascii)
            return Encoding.ASCII;

        // 1b. C0制御符号及び、UTF-8で用いられないバイトを含むなら別のエンコードである。
        var isNotUtf8 = false;
        // Example: 0x41 0x00 0x00 trims to length 2, fails the ASCII pass at the NUL, and that NUL
        // has no following byte within len, so the result is null; 0x00 0x41 0x00 returns UTF-16LE
        // at once.
        for (var i3 = 0; i3 < len; ++i3)
        {
            var code = data[i3];
            if (code <= 0x06 ||
                code == 0x7F ||
                code == 0xFF)
            {
                isNotUtf8 = true;
                if (code == 0x00)
                {
                    // NUL文字&次がUS-ASCII = UTF-16
                    if (i3 < len - 1 && data[i3 + 1] <= 0x7F) return Encoding.Unicode;
                }
            }
        }
        if (isNotUtf8)
            return null; // みとめないよ

        // 1c. ESCも0x80以上のバイトも含まない場合はASCII
        var isJP = true;
        for (var i4 = 0; i4 < len; ++i4)
        {
            var code = data[i4];
            if (code == 0x1B || 0x80 <= code)
            {
                isJP = false;
                break;
            }
        }
        // Reaching here with neither ESC nor high bytes means the text holds control bytes from
        // 0x07 to 0x1F other than ESC, such as tab or newline, and it still counts as ASCII.
        if (isJP)
        {
            return Encoding.ASCII;
        }

        // 1d. ISO-2022-JPエスケープシーケンスを含んでいればISO2022-JPである
        for (var i5 = 0; i5 < len - 2; ++i5)
        {
            b = data[i5];
            b2 = data[i5 + 1];
            b3 = data[i5 + 2];

            if (b != 0x1B)
                continue;

            // 	ESC $ @ or ESC $ B
            if (b2 == 0x24 && b3 == 0x40)
            {
                return Encoding.GetEncoding(50220);
            }
            if (b2 == 0x24 && b3 == 0x42)
            {
                return Encoding.GetEncoding(50220);
            }
            // ESC ( B, ESC ( J
            if (b2 == 0x28)
            {
                if (b3 == 0x42 || b3 == 0x4A)
                {
                    return Encoding.GetEncoding(50220);
                }
            }
            // ESC ( I
            if (b2 == 0x28 && b3 == 0x49)
            {
                return Encoding.GetEncoding(50220);
            }
            if (i5 < len - 3)
            {
                b4 = data[i5 + 3];
                // ESC $ ( D
                if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44)
                {
                    return Encoding.GetEncoding(50220);
                }
                // ESC & @ ESC $ B
                if ((i5 < len - 5) &&
                    (b2 == 0x26 && b3 == 0x40 && b4 == 0x1B && data[i5 + 4] == 0x24 && data[i5 + 5] == 0x42))
                {
                    return Encoding.GetEncoding(50220);
                }
            }
        }

        // Each counter adds the bytes of every pair or triple that fits that encoding's lead and
        // trail ranges, and a match skips over its trail bytes.
        var ujis_first = 0;
        var utf8_first = 0;
        var sjis_first = 0;

        // Shift_JISの日本語文字部分を数える
        for (var i6 = 0; i6 < len - 1; ++i6)
        {
            b = data[i6];
            b2 = data[i6 + 1];
            //  81..9F,  E0..FC
            if ((0x81 <= b && b <= 0x9F || 0xE0 <= b && b <= 0xFC) &&
                //  40..7E, 80..FC
                (0x40 <= b2 && b2 <= 0x7E || 0x80 <= b2 && b2 <= 0xFC))
            {
                sjis_first += 2;
                ++i6;
            }
        }

        // EUC-JPの日本語文字部分を数える
        for (var i7 = 0; i7 < len - 1; ++i7)
        {
            b = data[i7];
            b2 = data[i7 + 1];
            if (0xA1 <= b && b <= 0xFE && 0xA1 <= b2 && b2 <= 0xFE ||
                b == 0x8E && 0xA1 <= b2 && b2 <= 0xDF)
            {
                ujis_first += 2;
                ++i7;
                continue;
            }
            if (i7 >= len - 2) continue;
            b3 = data[i7 + 2];
            if (b == 0x8F && 0xA1 <= b2 && b2 <= 0xFE && 0xA1 <= b3 && b3 <= 0xFE)
            {
                ujis_first += 3;
                i7 += 2;
            }
        }

        // UTF-8の日本語文字部分を数える
        for (var i8 = 0; i8 < len - 1; ++i8)
        {
            b = data[i8];
            b2 = data[i8 + 1];
            if (0xC0 <= b && b <= 0xDF && 0x80 <= b2 && b2 <= 0xBF)
            {
                utf8_first += 2;
                ++i8;
                continue;
            }
            if (i8 >= len - 2) continue;
            b3 = data[i8 + 2];
            if (0xE0 <= b && b <= 0xEF && 0x80 <= b2 && b2 <= 0xBF && 0x80 <= b3 && b3 <= 0xBF)
            {
                utf8_first += 3;
                i8 += 2;
            }
        }

        // The strictly highest count wins. Example: E3 81 82 scores Shift_JIS 2 (E3 81 as a pair),
        // EUC-JP 0 and UTF-8 3, so UTF-8 is returned.
        if (ujis_first > sjis_first && ujis_first > utf8_first)
        {
            // EUC-JP
            return Encoding.GetEncoding(51932);
        }
        if (sjis_first > ujis_first && sjis_first > utf8_first)
        {
            // Shift_JIS
            return Encoding.GetEncoding(932);
        }
        if (utf8_first > ujis_first && utf8_first > sjis_first)
        {
            // UTF-8
            return Encoding.UTF8;
        }

        // A tie for the highest count, including all counts at zero, returns null.
        return null;
    }
}

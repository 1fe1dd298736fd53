/*
 * Pins down the chart model: CC变换's number-to-code conversions, CC小节's scaling, numbering and
 * ordering, and CC音符's copying, ordering and channel checks. Out-of-range input is expected to
 * yield "ERR" or -1, while an out-of-range number assigned to a bar must throw.
 */
using DTXEditor.Source;
using Xunit;

namespace DTXEditor.Tests;

public class CC变换Tests
{
    [Fact]
    public void TwoCharacterNumbersConvertBothWays()
    {
        // 71 is 1×36+35, so the base-36 pair is "1" then "Z"; 1295 (35×36+35) is the largest value
        // two characters can hold.
        Assert.Equal("1Z", CC变换.数值转为两位三十六进制数(71));
        Assert.Equal(71, CC变换.两位三十六进制转整数("1Z"));
        Assert.Equal("ZZ", CC变换.数值转为两位三十六进制数(1295));
        Assert.Equal("1F", CC变换.数值转为两位十六进制数(31));
        Assert.Equal(31, CC变换.两位十六进制转整数("1F"));
    }

    [Fact]
    public void BarNumbersUseABase36LeadAndTwoDecimalDigits()
    {
        // The lead character is base 36 and the last two are decimal: 1234 splits into 12 (C) and
        // 34, and "Z09" gives 35×100+9 = 3509; "0A0" fails because its tail is not decimal.
        Assert.Equal("C34", CC变换.小节编号转为三字符返回(1234));
        Assert.Equal(1234, CC变换.小节编号三字符转整数("C34"));
        Assert.Equal(3509, CC变换.小节编号三字符转整数("Z09"));
        Assert.Equal(-1, CC变换.小节编号三字符转整数("0A0"));
    }

    [Fact]
    public void OutOfRangeValuesAnswerErrOrMinusOne()
    {
        Assert.Equal("ERR", CC变换.数值转为两位三十六进制数(1296));
        Assert.Equal("ERR", CC变换.数值转为两位十六进制数(256));
        Assert.Equal("ERR", CC变换.小节编号转为三字符返回(3600));
        Assert.Equal("ERR", CC变换.小节编号转为三字符返回(-1));
        Assert.Equal(-1, CC变换.两位三十六进制转整数("1"));
        Assert.Equal(-1, CC变换.两位十六进制转整数("G0"));
        // Lower-case digits are rejected, just like a one-character or non-hexadecimal input.
        Assert.Equal(-1, CC变换.两位三十六进制转整数("a0"));
    }
}

public class CC小节Tests
{
    [Fact]
    public void ScaledHeightsAndPositionConversionsFollowTheBarScale()
    {
        // Both scaled heights and the count-to-grid conversion follow 小节缩放, while the static
        // point/grid conversions take no scale and map 96 to 96.
        var bar = new CC小节(0) { 小节缩放 = 0.75f };
        Assert.Equal(144, bar.乘上倍率之后的Grid高度);
        Assert.Equal(144, bar.乘上倍率之后的Dot高度);
        Assert.Equal(72, bar.位置转换计数到网格(192));
        Assert.Equal(192, bar.位置转换网格到计数(72));
        Assert.Equal(96, CC小节.位置转换点到网格(96));
        Assert.Equal(96.0, CC小节.位置转换网格到点(96));
    }

    [Fact]
    public void BarNumbersAreCheckedAndOrdered()
    {
        var bar = new CC小节(5);
        // Assert.Throws demands exactly System.Exception, so a setter throwing a derived type
        // would fail these checks.
        Assert.Throws<Exception>(() => bar.小节编号0至3599 = 3600);
        Assert.Throws<Exception>(() => bar.小节编号0至3599 = -1);
        bar.小节编号0至3599 = 3599;

        var bars = new List<CC小节> { new(7), new(2), new(4) };
        // List.Sort with no comparer relies on CC小节's own comparison, here ordering bars by bar
        // number.
        bars.Sort();
        Assert.Equal(new[] { 2, 4, 7 }, bars.Select(b => b.小节编号0至3599));
    }

    [Fact]
    public void ClearingTheSelectionTouchesOnlySelectedNotes()
    {
        var bar = new CC小节(0);
        var selected = new CC音符 { 已选择 = true, 拖动选择 = true };
        var dragging = new CC音符 { 拖动选择 = true };
        bar.音符列表.AddRange(new[] { selected, dragging });

        bar.取消小节中所有音符的选择();

        Assert.False(selected.已选择);
        Assert.False(selected.拖动选择);
        // The clear resets both flags only on notes marked 已选择, so a note flagged only by dragging
        // keeps 拖动选择.
        Assert.True(dragging.拖动选择);
    }
}

public class CC音符Tests
{
    [Fact]
    public void CopyTakesEveryField()
    {
        var source = new CC音符
        {
            通道编号00至FF = 18, 轨道编号0至 = 10, 位置Grid = 48, 导入时分辨率 = 4, 值1至1295 = 35, 值 = 1.5f,
            是里面 = true, 已选择 = true, 拖动选择 = true, 已移动 = true, 已播放 = true, 边框外通道数 = -2,
            移动开始时小节编号 = 3, 移动开始时轨道编号 = 9, 移动开始时小节内网格位置 = 96,
        };
        var copy = new CC音符();
        copy.复制自(source);

        // Each public instance field is compared through reflection, and the source sets each one
        // to a non-default value, so any field that 复制自 skips fails here; a newly added field is
        // only checked once it gets a non-default value above.
        foreach (var field in typeof(CC音符).GetFields().Where(f => !f.IsStatic))
        {
            Assert.Equal(field.GetValue(source), field.GetValue(copy));
        }
    }

    [Fact]
    public void ABarSortsItsNotesByPositionThenLane()
    {
        var bar = new CC小节(0);
        bar.音符列表.AddRange(new[]
        {
            new CC音符 { 位置Grid = 96, 轨道编号0至 = 7 },
            new CC音符 { 位置Grid = 0, 轨道编号0至 = 9 },
            new CC音符 { 位置Grid = 0, 轨道编号0至 = 8 },
        });
        bar.音符列表.Sort();
        Assert.Equal(new[] { (0, 8), (0, 9), (96, 7) }, bar.音符列表.Select(n => (n.位置Grid, n.轨道编号0至)));
    }

    [Fact]
    public void TheChannelIndexerMatchesTheNoteChannel()
    {
        var bpm = new CC音符 { 通道编号00至FF = 8 };
        Assert.True(bpm[EChannel.BPMEx]);
        Assert.False(bpm[EChannel.BPM]);
        Assert.True(new CC音符 { 通道编号00至FF = 1 }[EChannel.BGM]);
    }
}

/*
 * Abstract base for chart entries: subclasses set Kind and the fields they use, and Apply writes
 * the entry into the editor window using the chart's resolution.
 */
using DTXEditor;
using ResourceStrings;

namespace NoteModel;

/// <summary>
/// 谱面中的一个音符
/// </summary>
internal abstract class Note
{
    public enum NoteKind
    {
        音符 = 0,
        BPM = 0x1,
        小节 = 2,
        未定义 = 3,
    }

    /// <summary>
    /// Kind stays 未定义 unless a subclass constructor sets it.
    /// </summary>
    public NoteKind Kind = NoteKind.未定义;

    public int Channel;

    public uint Tick;

    public int Span;

    public int NoteNumber;

    public bool 是否半身;

    public bool 伴奏;

    public string Text;

    public int Value;

    public int 净小节数;

    public int MidiChannel;

    public int Payload;

    public int Parameter;

    public abstract void Apply(MainWindow mainWindow, int resolution);

    /// <summary>
    /// Joins NoteNumber and 净小节数 with a separator string between them.
    /// </summary>
    public string PositionText()
    {
        // Both integers are converted with their default string form.
        return NoteNumber + Lookup.DecryptString(-1856653402 ^ -1856658362) + 净小节数;
    }
}

/*
 * Builds a note from tick, note number, velocity and MIDI channel on editor channel 2 with span 1;
 * Apply places it at Tick*48/resolution, so tick 960 at resolution 480 lands at 96.
 */
using DTXEditor;
using NoteModel;

namespace PositionedNotes;

internal class PositionedNote : Note
{
    public PositionedNote(
        uint tick,
        int noteNumber,
        int velocity,
        int midiChannel
    )
    {
        Kind = NoteKind.音符;
        Channel = 2;
        Tick = tick;
        Span = 1;
        伴奏 = false;

        Value = velocity;
        净小节数 = velocity;
        MidiChannel = midiChannel;
        this.NoteNumber = noteNumber;
    }

    public override void Apply(MainWindow mainWindow, int resolution)
    {
        mainWindow.主管理器.谱面管理.配置或置换音符(
                Channel,
                (int)(Tick * 48) / resolution,
                Span,
                0f,
                伴奏
            );
    }
}

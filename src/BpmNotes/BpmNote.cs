using DTXEditor;
using NoteModel;

namespace BpmNotes;

internal class BpmNote : Note
{
    private float BPM值;

    public BpmNote(uint tick, float bpm)
    {
        Channel = 2;
        Tick = tick;
        Span = 1;
        BPM值 = bpm;
        Kind = NoteKind.BPM;
    }

    public override void Apply(MainWindow mainWindow, int resolution)
    {
        // Uses the same Tick*48/resolution scaling as positioned notes; a resolution of zero throws.
        mainWindow.主管理器.编辑模式管理.t配置BPM音符((int)(Tick * 48) / resolution, BPM值);
    }
}

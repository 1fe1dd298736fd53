using DTXEditor;
using NoteModel;

namespace PlaceholderNotes;

internal class PlaceholderNote : Note
{
    public PlaceholderNote(uint tick, int payload, int parameter)
    {
        Tick = tick;
        Payload = payload;
        Parameter = parameter;
        // This kind is stored as 小节 but Apply places nothing in the editor.
        Kind = NoteKind.小节;
    }

    public override void Apply(MainWindow mainWindow, int resolution)
    {
    }
}

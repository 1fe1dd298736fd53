/*
 * Records a tick with numerator in Payload and denominator in Parameter, tagged 小节; Apply does
 * nothing.
 */
using DTXEditor;
using NoteModel;

namespace PlaceholderNotes;

internal class PlaceholderNote : Note
{
    public PlaceholderNote(uint tick, int numerator, int denominator)
    {
        Tick = tick;
        Payload = numerator;
        Parameter = denominator;
        Kind = NoteKind.小节;
    }

    public override void Apply(MainWindow mainWindow, int resolution)
    {
    }
}

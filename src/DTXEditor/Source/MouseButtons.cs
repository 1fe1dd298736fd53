/*
 * Lists mouse buttons as distinct single-bit values, with None as zero.
 */
namespace DTXEditor.Source
{
	public enum MouseButtons
	{
		None = 0,
		Left = 1048576,
		Right = 2097152,
	}
}

/*
 * Declares a generic undo callback that receives the before and after values.
 */
namespace DTXEditor.Source.UndoRedo
{
	public delegate void DGUndoExecute<T>(T before, T after);
}

/*
 * Declares a generic redo callback that receives the before and after values.
 */
namespace DTXEditor.Source.UndoRedo
{
	public delegate void DGRedoExecute<T>(T before, T after);
}

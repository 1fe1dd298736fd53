/*
 * Lists three modes, valued zero to two in declaration order.
 */
namespace DTXEditor.Source
{
	public enum 编辑器模式
	{
		选择模式,
		编辑模式,
		游戏模式,
	}
}

/*
 * Keeps detached copies of the selected notes and places them again at a chosen bar and grid
 * position. Copying makes each position absolute by adding its bar's top, then shifts every copy
 * so the earliest is at 0. Pasting adds the target's absolute start, so a selection that spans
 * bars keeps its spacing. Copying with nothing selected empties the list, and a paste after that
 * does nothing.
 */
namespace DTXEditor.Source
{
	/// <summary>
	/// 谱面内的剪贴板：保存选中音符的副本，位置以最早的音符为0，可跨小节。
	/// </summary>
	public class CClipboard
	{
		private readonly C主管理器 _主管理器;
		private readonly List<CC音符> _音符副本 = new();

		public CClipboard( C主管理器 主管理器 )
		{
			_主管理器 = 主管理器;
		}

		public void t将当前选中的音符复制到剪贴板()
		{
			CC谱面管理 谱面管理 = _主管理器.谱面管理;
			_音符副本.Clear();
			foreach ( var kvp小节 in 谱面管理.小节字典 )
			{
				int 小节顶部 = 谱面管理.获取小节网格顶部位置( kvp小节.Key );
				foreach ( CC音符 音符 in kvp小节.Value.音符列表 )
				{
					if ( 音符.已选择 )
					{
						CC音符 副本 = new CC音符();
						副本.复制自( 音符 );
						副本.位置Grid = 小节顶部 + 音符.位置Grid;
						_音符副本.Add( 副本 );
					}
				}
			}
			if ( _音符副本.Count == 0 )
			{
				return;
			}
			// For example, copies at 400 and 448 become 0 and 48.
			int 最早位置 = _音符副本.Min( n => n.位置Grid );
			foreach ( CC音符 副本 in _音符副本 )
			{
				副本.位置Grid -= 最早位置;
			}
			// Placing in order lets each paste into the last bar append the bars the later notes need.
			_音符副本.Sort();
		}

		public void t将音符从指定位置粘贴( CC小节 小节, int 小节内网格位置 )
		{
			if ( _音符副本.Count == 0 )
			{
				return;
			}
			CC谱面管理 谱面管理 = _主管理器.谱面管理;
			int 粘贴开始位置 = 谱面管理.获取小节网格顶部位置( 小节.小节编号0至3599 ) + 小节内网格位置;

			_主管理器.撤销重做管理.t开始事务记录();
			foreach ( CC音符 副本 in _音符副本 )
			{
				谱面管理.配置或置换音符( 副本.轨道编号0至, 粘贴开始位置 + 副本.位置Grid, 副本.值1至1295, 副本.值, 副本.是里面 );
			}
			_主管理器.撤销重做管理.t结束事务记录();

			_主管理器.需要保存 = true;
			_主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
		}
	}
}

/*
 * Holds one note's channel, lane, grid position, values and editing flags, orders notes for
 * sorting, and draws a note box with its label. The clipboard copies notes with 复制自 and sorts them
 * with CompareTo. Every static drawing overload passes its label text to one routine, which picks
 * front or back styling.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace DTXEditor.Source
{
	/// <summary>
	/// 谱面上的一个音符。位置Grid 从所在小节的下边开始计算。
	/// </summary>
	public class CC音符 : IComparable<CC音符>
	{
		public static readonly int 音符高度Dot = 5;

		public int 通道编号00至FF;
		public int 轨道编号0至;
		public int 位置Grid;
		/// <summary>
		/// 读入时该行的分辨率（一个小节的格数），TransformWait 用它换算 位置Grid。
		/// </summary>
		public int 导入时分辨率;
		public int 值1至1295;
		/// <summary>
		/// BPM 等需要小数的值。
		/// </summary>
		public float 值;
		public bool 是里面;
		public bool 已选择;
		public bool 拖动选择;
		public bool 已移动;
		public bool 已播放;
		/// <summary>
		/// 拖到轨道列表左侧时为负数，右侧时为正数，在轨道内时为0。
		/// </summary>
		public int 边框外通道数;
		public int 移动开始时小节编号;
		public int 移动开始时轨道编号;
		public int 移动开始时小节内网格位置;

		/// <summary>
		/// True when the note's channel number equals the enum's value; for example,
		/// note[EChannel.BPM] is true on a note of channel 3.
		/// </summary>
		public bool this[ EChannel 通道 ] => this.通道编号00至FF == (int) 通道;

		/// <summary>
		/// Copies every field, including the selection, move-start and played flags, so the copy
		/// starts in the same editing state; a caller that needs another position sets 位置Grid
		/// afterwards.
		/// </summary>
		public void 复制自( CC音符 源 )
		{
			this.通道编号00至FF = 源.通道编号00至FF;
			this.轨道编号0至 = 源.轨道编号0至;
			this.位置Grid = 源.位置Grid;
			this.导入时分辨率 = 源.导入时分辨率;
			this.值1至1295 = 源.值1至1295;
			this.值 = 源.值;
			this.是里面 = 源.是里面;
			this.已选择 = 源.已选择;
			this.拖动选择 = 源.拖动选择;
			this.已移动 = 源.已移动;
			this.已播放 = 源.已播放;
			this.边框外通道数 = 源.边框外通道数;
			this.移动开始时小节编号 = 源.移动开始时小节编号;
			this.移动开始时轨道编号 = 源.移动开始时轨道编号;
			this.移动开始时小节内网格位置 = 源.移动开始时小节内网格位置;
		}

		/// <summary>
		/// 先按小节内位置，再按轨道排序；同一位置同一轨道的表里音符按通道排，使保存的顺序固定。
		/// </summary>
		public int CompareTo( CC音符 其他 )
		{
			int 差 = this.位置Grid.CompareTo( 其他.位置Grid );
			if ( 差 == 0 )
			{
				差 = this.轨道编号0至.CompareTo( 其他.轨道编号0至 );
			}
			// For example, two notes at grid 96 in lane 2 with channels 0x13 and 0x14 are ordered
			// by channel, and a note at grid 48 comes ahead of both whatever its lane.
			return 差 != 0 ? 差 : this.通道编号00至FF.CompareTo( 其他.通道编号00至FF );
		}

		/// <summary>
		/// BPM 轨道：显示 BPM 值。
		/// </summary>
		public static void 绘制表音符( DrawingContext dc, Rect 矩形, float BPM, Color 颜色 )
			=> 绘制音符( dc, 矩形, BPM.ToString( "0.##", CultureInfo.InvariantCulture ), 颜色, false );

		/// <summary>
		/// 其他轨道：以两位三十六进制显示音符编号，-1 表示不显示编号。
		/// </summary>
		public static void 绘制表音符( DrawingContext dc, Rect 矩形, int 编号, Color 颜色, CC轨道.E轨道类型 轨道类型 = CC轨道.E轨道类型.WAV )
			=> 绘制音符( dc, 矩形, 编号文字( 编号 ), 颜色, false );

		public static void 绘制里音符( DrawingContext dc, Rect 矩形, float BPM, Color 颜色 )
			=> 绘制音符( dc, 矩形, BPM.ToString( "0.##", CultureInfo.InvariantCulture ), 颜色, true );

		public static void 绘制里音符( DrawingContext dc, Rect 矩形, int 编号, Color 颜色, CC轨道.E轨道类型 轨道类型 = CC轨道.E轨道类型.WAV )
			=> 绘制音符( dc, 矩形, 编号文字( 编号 ), 颜色, true );

		public static void 绘制音符边框( DrawingContext dc, Rect 矩形 )
		{
			dc.DrawRectangle( null, new Pen( Brushes.White, 2 ), 矩形 );
		}

		/// <summary>
		/// A negative number gives an empty label, and 绘制音符 then draws the box only.
		/// </summary>
		private static string 编号文字( int 编号 ) => 编号 < 0 ? "" : CC变换.数值转为两位三十六进制数( 编号 );

		/// <summary>
		/// 表音符以轨道颜色填充、黑字；里音符以暗色填充、轨道颜色描边、白字。
		/// </summary>
		private static void 绘制音符( DrawingContext dc, Rect 矩形, string 文字, Color 颜色, bool 是里面 )
		{
			// Building the colour from RGB alone makes the fill opaque whatever alpha was passed
			// in.
			Color 实色 = Color.FromRgb( 颜色.R, 颜色.G, 颜色.B );
			if ( !是里面 )
			{
				dc.DrawRectangle( new SolidColorBrush( 实色 ), null, 矩形 );
			}
			else
			{
				// Each component is divided by 3 with integer division; for example, 200,150,90
				// becomes 66,50,30.
				Color 暗色 = Color.FromRgb( (byte) ( 颜色.R / 3 ), (byte) ( 颜色.G / 3 ), (byte) ( 颜色.B / 3 ) );
				dc.DrawRectangle( new SolidColorBrush( 暗色 ), new Pen( new SolidColorBrush( 实色 ), 1 ), 矩形 );
			}
			if ( 文字.Length == 0 )
			{
				return;
			}
			var 文本 = new FormattedText( 文字, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface( "Arial" ), 7, 是里面 ? Brushes.White : Brushes.Black, 1.0 );
			dc.DrawText( 文本, new Point( 矩形.X + 2, 矩形.Y + ( 矩形.Height - 文本.Height ) / 2 ) );
		}
	}
}

/*
 * Holds the layout and channel data for one lane of the chart, set once through the constructor
 * and read as public fields. The two allocated-note fields are not constructor parameters, so they
 * stay 0 until they are assigned directly. The constructor sets a lane's type and its display type
 * separately.
 */
using System.Windows.Media;

namespace DTXEditor.Source
{
	/// <summary>
	/// 轨道：谱面上的一列，带有表/里两个通道编号和轨道分配音符。
	/// </summary>
	public class CC轨道
	{
		public enum E轨道类型
		{
			BPM,
			BEAT,
			LRHands,
			SHSound,
			LinkLine,
			WAV,
			FI,
			AVI,
			BMP,
		}

		public enum E轨道显示类型
		{
			BPM,
			BEAT,
			左右手,
			轻重音,
			连音,
			符杆,
			鼓面,
			踩镲踏板,
			BGM,
			SE1_5,
			AVI,
			背景图,
		}

		public string 轨道名称;
		public int 宽度点;
		public int 位置X点;
		public int 通道编号_表00至FF;
		public int 通道编号_里00至FF;
		public int 轨道分配音符_表0或1至1295;
		public int 轨道分配音符_里0或1至1295;
		public E轨道类型 轨道类型;
		public E轨道显示类型 轨道显示类型;
		public bool 是否可见;
		public bool 左侧线为粗线;
		public Color 背景颜色;

		public CC轨道( E轨道类型 轨道类型, string 轨道名称, int 通道编号_表00至FF, int 通道编号_里00至FF, bool 左侧线为粗线, Color 背景颜色, int 位置X点, int 宽度点, E轨道显示类型 轨道显示类型, bool 是否可见 )
		{
			this.轨道类型 = 轨道类型;
			this.轨道名称 = 轨道名称;
			this.通道编号_表00至FF = 通道编号_表00至FF;
			this.通道编号_里00至FF = 通道编号_里00至FF;
			this.左侧线为粗线 = 左侧线为粗线;
			this.背景颜色 = 背景颜色;
			this.位置X点 = 位置X点;
			this.宽度点 = 宽度点;
			this.轨道显示类型 = 轨道显示类型;
			this.是否可见 = 是否可见;
		}
	}
}

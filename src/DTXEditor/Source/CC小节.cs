/*
 * One bar of the chart, holding its number, height scale, beat resolution and notes. It converts
 * between note counts (384 per unscaled bar), grid units and screen dots. The dot height is
 * static, so changing it resizes every bar at once.
 */
using System;
using System.Collections.Generic;

namespace DTXEditor.Source
{
	public class CC小节 : IComparable<CC小节>
	{
		public static readonly int 标准高度Grid = 192; // 在[Pattern]小节中的高度

		public static int 标准高度Dot = 192; // 这个值可以通过配置进行调整。
		/// <summary>
		/// Integer division: 192 dots over 192 grid units gives 1, a dot height of 384 gives 2, and
		/// anything below 192 gives 0.
		/// </summary>
		public static int 一格的高度Dot => CC小节.标准高度Dot / CC小节.标准高度Grid;
		public int 乘上倍率之后的Dot高度 => (int) ( CC小节.标准高度Dot * this.小节缩放 );
		public int 乘上倍率之后的Grid高度 => (int) ( CC小节.标准高度Grid * this.小节缩放 );
		
		private int _小节编号0至3599 = 0;
		public int 小节编号0至3599
		{
			get => this._小节编号0至3599;
			set
			{
				if( value < 0 || value > 3599 )
					throw new Exception( $"小节{ value }的编号不在有效范围内（0～3599）。" );

				this._小节编号0至3599 = value;
			}
		}
		public float 小节缩放 = 1f;

		public int 基础节拍 = 8; // 用于控制拍子线的划分，限制光标移动的分辨率等。8表示1拍（当4分音符数为4时，就是四分音符），4表示2拍，16表示半拍，以此类推。

		public List< CC音符 > 音符列表 = new List< CC音符 >();

		public CC小节( int 小节编号0至3599 )
        {
            // Writes the field directly, so the property's 0–3599 check is not applied here.
            this._小节编号0至3599 = 小节编号0至3599;
        }

		public int CompareTo( CC小节 其他 )
		{
			return this._小节编号0至3599 - 其他._小节编号0至3599;
		}

		public int 位置转换计数到网格( int 计数 )
		{
			// With scale 1, a count of 96 gives 192*96/384 = 48 grid units; results are truncated
			// toward zero.
			return (int) ( CC小节.标准高度Grid * this.小节缩放 * 计数 / 384f );
		}
		
		public static int 位置转换点到网格( int 点数 )
		{
			return 点数 * CC小节.标准高度Grid / CC小节.标准高度Dot;
		}
		
		public int 位置转换网格到计数( int 网格 )
		{
			return (int) ( 网格 * 384f / ( CC小节.标准高度Grid * this.小节缩放 ) );
		}
		
		public static double 位置转换网格到点( double 网格 )
		{
			return 网格 * CC小节.标准高度Dot / CC小节.标准高度Grid;
		}
		
		public void 重置小节内所有音符的移动标志()
		{
			foreach( var a in this.音符列表 )
			{
				a.已移动 = false;
			}
		}
		
		public void 取消小节中所有音符的选择()
		{
			foreach( CC音符 a in this.音符列表 )
            {
				if( a.已选择 )
                {
					a.拖动选择 = false;
					a.已选择 = false;
                }
            }
		}
	}
}

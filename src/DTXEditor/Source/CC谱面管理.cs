/*
 * Keeps the chart being edited: a dictionary of bars keyed by bar number, a BPM dictionary and an
 * ordered track list whose widths lay out the canvas columns from left to right. Vertical
 * positions are grid units counted upward from the start of bar 0. A bar's start is the sum of the
 * scaled grid heights of all lower-numbered bars, and screen Y follows from that and the
 * bottom-of-view grid 当前乐谱下边开头的位置Grid. Placing and deleting notes wrap their changes in an
 * undo/redo transaction on the main manager and register the Undo/Redo handlers defined here,
 * which find notes again by bar, track and in-bar grid. Drawing walks the bars bottom-up, skipping
 * bars below the view and stopping above it, then paints the track assignment lane and the track
 * names on top. 初始化 must run first, because it builds the tracks, ten empty bars, the background
 * band bitmap and the scroll positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DTXEditor.Source;
using DTXEditor.Source.UndoRedo;

namespace DTXEditor.Source
{
	/// <summary>
	/// Each editing method reports back to the owning C主管理器 by setting 需要保存, invalidating its
	/// canvas and feeding its undo manager.
	/// </summary>
	public class CC谱面管理
	{
		private readonly C主管理器 主管理器;
		/// <summary>
		/// One pixel high, with one pixel per dot of track width, so each column gets its track's
		/// background colour. It is rebuilt whenever track widths change.
		/// </summary>
		private WriteableBitmap mBitmap背景図;
		/// <summary>
		/// Cleared by 初始化 but not read by any method in this class; BPM lookups use BPMEx notes
		/// instead.
		/// </summary>
		public Dictionary<Int32, float> BPM字典;
		/// <summary>
		/// Lookups go by key while layout loops go by each bar's 小节编号0至3599. The bar insert and
		/// delete handlers keep key and number equal, and any code that adds bars must do the same.
		/// Missing numbers are skipped in every height sum.
		/// </summary>
		public Dictionary<Int32, CC小节> 小节字典;
		/// <summary>
		/// List order is column order, and a note's 轨道编号0至 is its index in this list, so reordering
		/// tracks re-targets every existing note.
		/// </summary>
		private readonly List<CC轨道> m轨道列表;
		/// <summary>
		/// Spacing of guide lines and of snapping, in grid units; it starts at a sixteenth of a
		/// standard bar. 绘制导线 draws nothing when it is 1 or less.
		/// </summary>
		private Int32 mt一格の高さ = CC小节.标准高度Grid / 16;
		/// <summary>
		/// Grid position shown at the bottom edge of the canvas; every Y conversion adds or
		/// subtracts it.
		/// </summary>
		private Int32 m現在の譜面先頭;
		private String m音频文件路径 = "";

		/// <summary>
		/// Height of the assignment lane that 绘制谱面 paints across the top of the drawing area.
		/// </summary>
		public static readonly Int32 轨道分配音符显示高度点 = 10;
		public static readonly Int32 轨道编号显示高度点 = 32;
	
		/// <summary>
		/// Only creates empty collections. Tracks, bars and the background bitmap exist only after
		/// 初始化.
		/// </summary>
		public CC谱面管理( C主管理器 主管理器 ) {
			this.主管理器 = 主管理器;
			BPM字典 = new Dictionary<int, float>();
			小节字典 = new Dictionary<int, CC小节>();
			m轨道列表 = new List<CC轨道>();
		}
		public WriteableBitmap 背景图像 { get => mBitmap背景図; set => mBitmap背景図 = value; }
		public List<CC轨道> 轨道列表 { get => m轨道列表; }
		public Int32 当前引导格一格的高度 { get => mt一格の高さ; set => mt一格の高さ = value; }
		public Int32 当前乐谱下边开头的位置Grid { get => m現在の譜面先頭; set => m現在の譜面先頭 = value; }
		public String 音频文件路径 { get => m音频文件路径; set => m音频文件路径 = value; }

		/// <summary>
		/// Order matters: the bitmap width is the sum of the track widths, so tracks come first,
		/// and the vertical scroll setup sums bar heights, so bars must exist before it runs.
		/// </summary>
		public void 初始化() {
			BPM字典.Clear();
			t全トラックを初期化();
			t全小節を初期化();

			背景バンドビットマップを作成する();
			txt全コンポーネント初期化();
		}

		/// <summary>
		/// Returns at the first note that is selected or being drag-selected; an empty chart gives
		/// false.
		/// </summary>
		public Boolean 有选中的音符() {
			foreach ( KeyValuePair<int, CC小节> 小節KVP in this.小节字典 ) {
				foreach ( CC音符 音符 in 小節KVP.Value.音符列表 ) {
					if ( 音符.已选择 || 音符.拖动选择 ) {
						return true;
					}
				}
			}
			return false;
		}

		//-----------------
		#region [public]
		/// <summary>
		/// 指定网格位置のBPMを返す。
		/// </summary>
		/// <returns></returns>
		public decimal 获取网格顶部BPM( Int32 网格顶部位置 ) {
			// The manager's current BPM is the fallback when no BPMEx note lies at or below the
			// position, or when the position is past every bar.
			decimal num = this.主管理器.当前BPM;
			CC小节 n = this.获取网格顶部小节(网格顶部位置);
			if (n != null) {
				// Bars are scanned from 0 up to the bar holding the position, so a qualifying
				// BPMEx note in a later bar replaces the value from an earlier bar. Within a bar
				// the list order decides.
				for (Int32 i = 0; i <= n.小节编号0至3599; i++) {
					CC小节 s = this.获取小节(i);
					if (s != null) {
						Int32 num2 = this.获取小节网格顶部位置(i);
						foreach (CC音符 chChip in s.音符列表) {
							if (chChip[EChannel.BPMEx] && num2 + chChip.位置Grid <= 网格顶部位置) {
								num = (Decimal)chChip.值;
							}
						}
					}
				}
			}
			return num;
		}


		/// <summary>
		/// 指定格子里面的最大小节长度
		/// </summary>
		public Single 获取网格顶部小节长度( Int32 网格顶部位置 ) {
			// 1 is returned when the position lies outside every bar.
			Single num = 1f;
			CC小节 n = this.获取网格顶部小节(网格顶部位置);
			if (n != null) {
				num = n.小节缩放;
			}
			return num;
		}

		/// <summary>
		/// 指定格子里面最大的小节的节拍
		/// 但是8分音符为8
		/// </summary>
		public Int32 获取网格顶部基础节拍( Int32 网格顶部位置 ) {
			// 8 is returned when the position lies outside every bar.
			Int32 num = 0x08;
			CC小节 n = this.获取网格顶部小节(网格顶部位置);
			if (n != null) {
				num = n.基础节拍;
			}
			return num;
		}

		/// <summary>
		/// 指定座標的轨道编号
		/// </summary>
		public Int32 返回X坐标点所处的轨道编号( Int32 x坐标点 ) {
			// Accumulates track widths until x falls below the running right edge. With widths 30,
			// 0, 30 and x = 45 it returns 2. A zero-width (collapsed) track can never match, and a
			// negative x or one past the total width gives -1.
			if (x坐标点 >= 0) {
				Int32 num = 0;
				Int32 num2 = 0;
				foreach (CC轨道 n in this.轨道列表) {
					num += n.宽度点;
					if (x坐标点 < num) {
						return num2;
					}
					num2++;
				}
			}
			return -1;
		}

		/// <summary>
		/// 指定Y座標的网格上端位置
		/// </summary>
		public Int32 返回Y坐标点所在的网格_引导宽度单位( Int32 y坐标 ) {
			// Snaps down to a guide line counted from the start of the bar holding the point, not
			// from grid 0.
			Int32 num = this.返回Y坐标点所在的网格_最高分辨率( y坐标 );
			// A point above the last bar snaps within the highest-numbered bar.
			CC小节 cBar = this.获取网格顶部小节(num) ?? this.获取小节(this.获取最大小节编号());
			Int32 num2 = this.获取小节网格顶部位置(cBar.小节编号0至3599);
			// Integer division does the snapping. With the bar starting at 384, a guide step of 12
			// and a raw grid of 400, (400 - 384) / 12 * 12 = 12, so the result is 396.
			Int32 num3 = (num - num2) / this.当前引导格一格的高度 * this.当前引导格一格的高度;
			return num2 + num3;
		}

		/// <summary>
		/// 指定座標点的最大网格上端位置
		/// 配置音符时，会用到
		/// </summary>
		public Int32 返回Y坐标点所在的网格_最高分辨率( Int32 y坐标 ) {
			// The canvas Y grows downward, so ActualHeight - y is the distance from the bottom in
			// dots. Dividing by 一格的高度Dot truncates it to whole grids, and the view's bottom grid
			// is added.
			return ((Int32)(this.主管理器._画布.ActualHeight - y坐标) / CC小节.一格的高度Dot) + this.当前乐谱下边开头的位置Grid;
		}

		/// <summary>
		/// 指定轨道的左端X坐标点
		/// </summary>
		/// <param name="轨道编号0至"></param>
		/// <returns></returns>
		public Int32 返回轨道左端X坐标点( int 轨道编号0至 ) {
			// Out-of-range indexes give -1 instead of throwing.
			if ( 轨道编号0至 >= 0 && 轨道编号0至 < this.轨道列表.Count ) {
				return this.轨道列表[ 轨道编号0至 ].位置X点;
			} else {
				return -1;
			}
		}

		/// <summary>
		/// 指定した轨道名を持つトラックの番号を返す。
		/// 見つからなければ-1を返す。
		/// </summary>
		/// <param name="轨道名称"></param>
		/// <returns></returns>
		public int 获取轨道编号从名称( string 轨道名称 ) {
			// Exact string comparison; the first track with the name wins, and -1 means no match.
			// 是鼓音符 and 是背景图 build their ranges from this.
			int トラック番号 = 0;
			foreach ( CC轨道 トラック in this.轨道列表 ) {
				if ( トラック.轨道名称.Equals( 轨道名称 ) ) {
					return トラック番号;
				}
				トラック番号++;
			}
			return -1;
		}

		/// <summary>
		/// 现在谱面中的最大小节编号を返す。
		/// </summary>
		/// <returns></returns>
		public Int32 获取最大小节编号() {
			// Reads each bar's own number rather than the key and returns -1 for an empty
			// dictionary.
			Int32 index = -1;
			foreach ( KeyValuePair<int, CC小节> KVP in this.小节字典 ) {
				if ( KVP.Value.小节编号0至3599 > index ) {
					index = KVP.Value.小节编号0至3599;
				}
			}
			return index;
		}

		/// <summary>
		/// 现在設定されている譜面の、すべての小節の高さ合計を得る
		/// </summary>
		/// <returns></returns>
		public Int32 返回所有小节高度Dot的总和() {
			// Sum of all bars' scaled heights in dots, in any key order.
			Int32 ret = 0;
			foreach ( KeyValuePair<int, CC小节> KVP in this.小节字典 ) {
				ret += KVP.Value.乘上倍率之后的Dot高度;
			}
			return ret;
		}

		/// <summary>
		/// 现在設定されている譜面の、すべての小節のグリッド単位の高さ合計を得る
		/// </summary>
		/// <returns></returns>
		public Int32 返回所有小节高度Grid的总和() {
			// Total chart height in grid units; the vertical scroll setup uses it as the upper
			// limit.
			Int32 ret = 0;
			foreach ( KeyValuePair<int, CC小节> KVP in this.小节字典 ) {
				ret += KVP.Value.乘上倍率之后的Grid高度;
			}
			return ret;
		}

		/// <summary>
		/// 指定网格位置に対応する描画領域内のY座標点を得る
		/// </summary>
		public Int32 从谱面开头网格位置返回绘图区域内Y坐标点( Int32 谱面开头网格位置, Size 绘图区域尺寸点 ) {
			// Inverse of 返回Y坐标点所在的网格_最高分辨率, but it uses the given area height. A grid 10 above the
			// view bottom maps to Height - 10 * 一格的高度Dot.
			Int32 num = 谱面开头网格位置 - this.当前乐谱下边开头的位置Grid;
			return (Int32)(绘图区域尺寸点.Height - (num * CC小节.一格的高度Dot));
		}

		/// <summary>
		/// 指定小節の网格単位开始位置を返す
		/// </summary>
		/// <param name="小节编号0至3599"></param>
		/// <returns></returns>
		public Int32 获取小节网格顶部位置( Int32 小节编号0至3599 ) {
			// Returns -1 for a negative number or one above the highest bar. Otherwise it sums the
			// scaled heights of all lower bars, so bar 0 starts at 0, and with two 384-grid bars
			// below it, bar 2 starts at 768.
			Int32 カウント = 小节编号0至3599;
			if ( カウント < 0 || カウント > this.获取最大小节编号() ) {
				return -1;
			}
			Int32 num = 0;
			for ( Int32 i = 0; i < 小节编号0至3599; i++ ) {
				CC小节 小節 = this.获取小节( i );
				if ( 小節 != null ) {
					num += 小節.乘上倍率之后的Grid高度;
				}
			}
			return num;
		}

		/// <summary>
		/// 指定した音符が所属している小節オブジェクトを返す。
		/// </summary>
		/// <returns></returns>
		public CC小节 获取音符所在小节( CC音符 音符 ) {
			// Matching uses List.Contains, so it follows CC音符's equality. null means the note is
			// in no bar.
			foreach ( KeyValuePair<int, CC小节> 小節KVP in this.小节字典 ) {
				CC小节 小節 = 小節KVP.Value;
				if ( 小節.音符列表.Contains( 音符 ) ) {
					return 小節;
				}
			}
			return null;
		}

		/// <summary>
		/// 指定座標点における音符を返す。
		/// </summary>
		/// <param name="x坐标"></param>
		/// <param name="y坐标"></param>
		/// <returns></returns>
		public CC音符 获取指定坐标点处的音符( Int32 x坐标, Int32 y坐标 ) {
			// Hit test: the point must fall in a track column and in a bar.
			Int32 トラック番号 = this.返回X坐标点所处的轨道编号( x坐标 );
			if ( トラック番号 >= 0 ) {
				Int32 int_grid = this.返回Y坐标点所在的网格_最高分辨率( y坐标 );
				CC小节 小節 = this.获取网格顶部小节(int_grid);
				if ( 小節 == null ) {
					return null;
				}
				Int32 num2 = this.获取小节网格顶部位置(小節.小节编号0至3599);
				foreach ( CC音符 音符 in 小節.音符列表 ) {
					Int32 音符の網格位置 = num2 + 音符.位置Grid;
					// Note height is converted from dots to grids, so a note is hit from its grid
					// position up to and including that position plus its height.
					Int32 音符の高さ = CC小节.位置转换点到网格(CC音符.音符高度Dot);
					if ( ( 音符.轨道编号0至 == トラック番号 ) && ( 音符の網格位置 <= int_grid ) && ( int_grid <= ( 音符の網格位置 + 音符の高さ ) ) ) {
						return 音符;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 指定小節、轨道、小節内网格位置の音符を返す。
		/// </summary>
		/// <returns></returns>
		public CC音符 获取指定位置的音符( Int32 小节编号0至, Int32 轨道编号0至, Int32 小节内网格位置 ) {
			// Exact match on bar, track and in-bar grid, first hit in list order. Every selection,
			// renumber and flip handler uses this to find its note again.
			CC小节 小節 = this.获取小节( 小节编号0至 );
			if ( 小節 != null ) {
				foreach ( CC音符 音符 in 小節.音符列表 ) {
					if ( ( 音符.位置Grid == 小节内网格位置 ) && ( 音符.轨道编号0至 == 轨道编号0至 ) ) {
						return 音符;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 指定番号の小節への参照を返す
		/// </summary>
		/// <param name="小节编号0至3599"></param>
		/// <returns></returns>
		public CC小节 获取小节( Int32 小节编号0至3599 ) {
			// A missing number gives null rather than a KeyNotFoundException.
			if (! 小节字典.TryGetValue( 小节编号0至3599, out CC小节 小節 ) ) {
				return null;
			}
			return 小節;
		}

		/// <summary>
		/// 网格顶部位置を含むあたりの小節を返す。
		/// </summary>
		/// <param name="网格顶部位置"></param>
		/// <returns></returns>
		public CC小节 获取网格顶部小节( Int32 网格顶部位置 ) {
			// Finds the bar whose span [start, start + height) contains the position by adding
			// heights upward. A negative position returns the first existing bar, and one past the
			// top returns null.
			Int32 num = 0;
			Int32 最大小節編号 = this.获取最大小节编号();
			for ( Int32 i = 0; i <= 最大小節編号; i++ ) {
				CC小节 小節 = this.获取小节( i );
				if ( 小節 != null ) {
					num += 小節.乘上倍率之后的Grid高度;
					if ( 网格顶部位置 < num ) {
						return 小節;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 指定した位置にある音符を削除する。
		/// </summary>
		/// <param name="轨道编号0至"></param>
		/// <param name="谱面开头网格位置"></param>
		public void 删除音符( Int32 轨道编号0至, Int32 谱面开头网格位置 ) {
			// Deletes or flips the notes at one grid row of one track, recorded as a single undo
			// transaction.
			Int32 トラック番号 = 轨道编号0至;
			CC小节 delBar = this.获取网格顶部小节(谱面开头网格位置);
			if ( delBar != null ) {
				Boolean 削除成功;
				// Offset of the row inside the bar; notes store positions relative to their bar's
				// start.
				Int32 int_row = 谱面开头网格位置 - this.获取小节网格顶部位置(delBar.小节编号0至3599);

				//-----------------
				// Undo/Redo用 処理開始
				this.主管理器.撤销重做管理.t开始事务记录();

				// Each pass handles at most one matching note and then breaks, because the note
				// list may change. The loop iterates over a ToList snapshot. On a normal track, a
				// removal sets 削除成功 to false so the scan runs again, and every note stacked on the
				// same track and row is removed. Each removed note gets its own undo node, holding
				// a copy taken before removal, and a flipped 拍子 note a flip node, inside one
				// transaction.
				int 拍子トラック番号 = this.获取轨道编号从名称( "拍子" );
				do {
					削除成功 = true;
					foreach ( CC音符 音符 in delBar.音符列表.ToList() ) {
						if ( ( 音符.位置Grid == int_row ) && ( 音符.轨道编号0至 == トラック番号 ) ) {
							// Undo/Redo用
							//Chipの状態記録
							CC音符 Chip = new CC音符();
							Chip.复制自( 音符 );

							CChipUndoRedo undoRedo = new CChipUndoRedo( delBar.小节编号0至3599, Chip );
							//-----------------

							if ( 音符.轨道编号0至 != 拍子トラック番号 ) {
								// 通常のChipトラックでの処理
								this.主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipUndoRedo>( null, new DGUndoExecute<CChipUndoRedo>( this.ChipDeleteUndo ), new DGRedoExecute<CChipUndoRedo>( this.ChipDeleteRedo ), undoRedo, undoRedo ) );
								delBar.音符列表.Remove( 音符 );
								削除成功 = false;
							} else {
								// 拍子トラックでの処理
								Int32 インデックス = delBar.音符列表.IndexOf( 音符 );

								// Notes on the 拍子 track are not removed. Their channel and 是里面
								// flag are switched in place, as 音符表里反转Redo does, and the do loop
								// ends after that single note.
								CChipPositionUndoRedo l = new CChipPositionUndoRedo( delBar.小节编号0至3599, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );
								this.主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, this.音符表里反转Undo, this.音符表里反转Redo, l, l ) );
								// 0xF8 and 0xF3 are 248 and 243, the two channel numbers given to
								// the 拍子 track in t全トラックを初期化. A back-side note gets 0xF8 and
								// becomes front, and a front note gets 0xF3 and becomes back.
								音符.通道编号00至FF = ( 音符.是里面 ) ? 0xF8 : 0xF3;
								音符.是里面 = !音符.是里面;
								delBar.音符列表[ インデックス ] = 音符;
							}
							// Set inside the match branch, so a call that found nothing leaves the
							// dirty flag unchanged.
							this.主管理器.需要保存 = true;
							break;
						}
					}
				} while ( !削除成功 );


				// The undo/redo buttons are refreshed before the transaction is closed.
				this.主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
				this.主管理器.撤销重做管理.t结束事务记录();
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// 指定した位置に音符を配置（または置き換え）する。
		/// </summary>
		/// <param name="轨道编号0至"></param>
		/// <param name="谱面开头网格位置"></param>
		/// <param name="音符值_整数"></param>
		/// <param name="音符值_浮点">BPMの場合に使用</param>
		/// <param name="是否反面"></param>
		public void 配置或置换音符( Int32 轨道编号0至, Int32 谱面开头网格位置, Int32 音符值_整数, float 音符值_浮点, Boolean 是否反面 ) {
			// Positions outside every bar are ignored, and no transaction is opened for them.
			CC小节 配置小节 = this.获取网格顶部小节(谱面开头网格位置);
			if ( 配置小节 != null ) {
				// Undo/Redo管理用
				this.主管理器.撤销重做管理.t开始事务记录();
				// Clears the target spot first, so placement replaces a note instead of stacking
				// on it. On the 拍子 track the old note is flipped rather than removed, so it stays
				// beside the new one.
				this.删除音符( 轨道编号0至, 谱面开头网格位置 );
				// The track index is used directly as a list index; the side flag picks the
				// track's 里 or 表 channel.
				var トラック = this.轨道列表[ 轨道编号0至 ];
				CC音符 自动生成音符 = new CC音符() {
					通道编号00至FF = ( 是否反面 ) ? トラック.通道编号_里00至FF : トラック.通道编号_表00至FF,
					轨道编号0至 = 轨道编号0至,
					位置Grid = 谱面开头网格位置 - this.获取小节网格顶部位置( 配置小节.小节编号0至3599 ),
					值1至1295 = 音符值_整数, 值 = 音符值_浮点,
					是里面 = 是否反面
				};
				// Appended to the end of the list; 绘制音符 sorts the list before drawing.
				配置小节.音符列表.Add( 自动生成音符 );

				//-----------------
				// Undo/Redo用 
				CC音符 Chip = new CC音符();
				// The undo record holds its own copy, so later edits to the live note do not
				// change what undo restores.
				Chip.复制自( 自动生成音符 );
				CChipUndoRedo undoRedo = new CChipUndoRedo( 配置小节.小节编号0至3599, Chip );
				this.主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipUndoRedo>( null, new DGUndoExecute<CChipUndoRedo>( this.t音符配置Undo ), new DGRedoExecute<CChipUndoRedo>( this.t音符配置Redo ), undoRedo, undoRedo ) );
				//-----------------

				Int32 最大小節編号 = this.获取最大小节编号();

				// Placing into the highest bar appends eight empty bars, each with its own insert
				// undo node in the same transaction. With bars 0 to 9, placing in bar 9 adds 10 to
				// 17.
				if ( 配置小节.小节编号0至3599 == 最大小節編号 ) {
					for ( Int32 i = 最大小節編号 + 1; i <= 最大小節編号 + 8; i++ ) {
						this.小节字典.Add( i, new CC小节( i ) );
						this.主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<int>( null, new DGUndoExecute<int>( this.t小节插入Undo ), new DGRedoExecute<int>( this.t小节插入Redo ), i, i ) );
					}
				}

				// Undo/Redo管理用
				this.主管理器.撤销重做管理.t结束事务记录();
				this.主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
				//-----------------

				this.主管理器.需要保存 = true;
				// The chart may have grown, so the scroll range is recomputed while keeping the
				// view in place.
				this.主管理器._画布.重置滚动条高度并停留在当前位置();
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// Hides every visible track of the given display type. Width 0 removes its column, because
		/// positions and the bitmap are built from widths.
		/// </summary>
		public void 折叠轨道( CC轨道.E轨道显示类型 轨道显示类型 ) {
			foreach ( var トラック in this.轨道列表 ) {
				if ( ( トラック.轨道显示类型 == 轨道显示类型 ) && ( トラック.是否可见 ) ) {
					トラック.是否可见 = false;
					トラック.宽度点 = 0;
				}
			}

			// Recomputes X positions, the background bitmap and horizontal scrolling for the new
			// widths.
			トラック表示を更新する();
			this.主管理器._画布.InvalidateVisual();
		}

		/// <summary>
		/// Shows hidden tracks of the given type at a fixed 30 dots, whatever width they were
		/// created with; the 拍子 track starts at 0 and gets 30 here.
		/// </summary>
		public void 展开轨道( CC轨道.E轨道显示类型 轨道显示类型 ) {
			foreach ( var トラック in this.轨道列表 ) {
				if ( ( トラック.轨道显示类型 == 轨道显示类型 ) && ( トラック.是否可见 == false ) ) {
					トラック.是否可见 = true;
					トラック.宽度点 = 30;
				}
			}

			トラック表示を更新する();
			this.主管理器._画布.InvalidateVisual();
		}

		/// <summary>
		/// 指定した轨道が伝統的な意味合いでの「ドラムトラック」かどうかを取得する。
		/// </summary>
		/// <param name="音符"></param>
		/// <returns></returns>
		public Boolean 是鼓音符( CC音符 音符 ) {
			// A drum note is any note whose track index lies between the HH and RD tracks
			// inclusive, by list order. With the tracks from t全トラックを初期化 that is HH, LC, HHO/HHC踏板,
			// SD, HT, LT, FT, CY and RD.
			int min = this.获取轨道编号从名称( "HH" );
			int max = this.获取轨道编号从名称( "RD" );
			return ( ( 音符.轨道编号0至 >= min ) && ( !( 音符.轨道编号0至 > max ) ) );
		}

		/// <summary>
		/// 指定した轨道が伝統的な意味合いでの「BG画」トラックかどうかを取得する。
		/// </summary>
		/// <param name="音符"></param>
		/// <returns></returns>
		public Boolean 是背景图( CC音符 音符 ) {
			// Same range rule from 背景图 to BMP拡張, which with the tracks from t全トラックを初期化 covers 背景图,
			// 背景图红 and BMP拡張.
			int min = this.获取轨道编号从名称( "背景图" );
			int max = this.获取轨道编号从名称( "BMP拡張" );
			return ( ( 音符.轨道编号0至 >= min ) && ( !( 音符.轨道编号0至 > max ) ) );
		}
	
		/// <summary>
		/// 指定した轨道が伝統的な意味合いでの「可演奏音符」かどうかを取得する。
		/// </summary>
		/// <param name="音符"></param>
		/// <returns></returns>
		public Boolean 是可演奏音符( CC音符 音符 ) {
			// Drum-range notes plus any note whose channel is BPM, BPMEx or BGM, checked through
			// CC音符's channel indexer.
			return 
				this.是鼓音符( 音符 ) || 
				音符[ EChannel.BPM ] ||
				音符[ EChannel.BPMEx ] ||
				音符[ EChannel.BGM ];
		}

		/// <summary>
		/// 全乐谱总 音符 数を返す
		/// ※BGM数を含んだ数字ではない。
		/// </summary>
		/// <returns></returns>
		public Int32 获取音符总数() {
			// Counts only drum-range notes, so BPM and BGM notes are left out even though 是可演奏音符
			// accepts them.
			int ret = 0;
			foreach (KeyValuePair<int, CC小节> 小節KVP in 小节字典) {
				foreach (CC音符 音符 in 小節KVP.Value.音符列表) {
					if (是鼓音符( 音符 )) { ret++; }
				}
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Mainwindowのやってる処理
		/// </summary>
		public void 垂直滚动条和乐谱可见区域的上下位置的调整() {
			// Scrolls to the total grid height minus one minus the number of grids that fit in the
			// viewport, then puts the view bottom back at grid 0 and redraws.
			var scrlVwer = this.主管理器._主窗体.ScrollViewer;
			double スクロール上限値 = this.返回所有小节高度Grid的总和() - 1;
			double 現在の画面に入る格子数 = scrlVwer.ViewportHeight / CC小节.一格的高度Dot;
			scrlVwer.ScrollToVerticalOffset( スクロール上限値 - 現在の画面に入る格子数 );
			this.当前乐谱下边开头的位置Grid = 0;

			this.主管理器._画布.InvalidateVisual();
		}

		/// <summary>
		/// Mainwindowやってる処理のパクリ
		/// </summary>
		public void 水平滚动条和乐谱面板左右位置的调整() {
			// Always scrolls back to the left edge.
			var scrlVwer = this.主管理器._主窗体.ScrollViewer;

			Double sum = 0;
			foreach ( CC轨道 track in this.轨道列表 ) {
				sum += track.宽度点;
			}

			scrlVwer.ScrollToHorizontalOffset( 0 );
			this.主管理器._画布.InvalidateVisual();
		}

		/// <summary>
		/// Works in dots measured upward from the start of bar 0. A bar is drawn only if its top
		/// lies above the view start and its bottom lies below the view start plus the visible
		/// height.
		/// </summary>
		public void 绘制谱面( DrawingContext dc, Size 绘图尺寸点, Rect 可视范围点 ) {
			Int32 次の小節の下辺Dot = 0;
			Int32 これから描画する小節の下辺Dot = 0;
			Int32 現在画面開始位置Dot = this.当前乐谱下边开头的位置Grid * CC小节.一格的高度Dot;
			Int32 lastBarBottom = 現在画面開始位置Dot + (Int32)可视范围点.Height;
			Int32 最大の小節番号 = this.获取最大小节编号();

			for ( Int32 小節番号 = 0; 小節番号 <= 最大の小節番号; 小節番号++ ) {
				CC小节 このループの小節 = this.获取小节( 小節番号 );
				if ( このループの小節 != null ) {
					次の小節の下辺Dot = これから描画する小節の下辺Dot + このループの小節.乘上倍率之后的Dot高度;
					// Bars are stacked in ascending order, so once a bar starts at or above the
					// visible top every later bar does too, and the loop ends.
					if ( これから描画する小節の下辺Dot >= lastBarBottom ) {
						break;          // このバンド ループを抜ける
					}
					if ( 次の小節の下辺Dot > 現在画面開始位置Dot ) {
						// Converts the bar to canvas Y, which grows downward. With view start 0,
						// drawing height 600 and a bar spanning dots 0 to 200, the rectangle has Y
						// 400 and height 200.
						Rect 小節枠網形 = new Rect( 0f, 绘图尺寸点.Height - ( 次の小節の下辺Dot - 現在画面開始位置Dot ), 绘图尺寸点.Width, ( 次の小節の下辺Dot - これから描画する小節の下辺Dot ) );
						Rect 小節矩形 = new Rect( 可视范围点.X, 小節枠網形.Y, 可视范围点.Width, 小節枠網形.Height );
						// A fresh three-character bar label per bar: 50 points, translucent white,
						// right-aligned across the visible width.
						FormattedText fText = new FormattedText(CC变换.小节编号转为三字符返回( このループの小節.小节编号0至3599 ),
								System.Globalization.CultureInfo.CurrentCulture,
								System.Windows.FlowDirection.LeftToRight,
								new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ),
								50,
								new SolidColorBrush( Color.FromArgb( 80, 255, 255, 255 ) ),
								1.00f
								);
						fText.TextAlignment = TextAlignment.Right;
						fText.MaxTextWidth = 可视范围点.Width;
						fText.MaxTextHeight = 可视范围点.Height;

						this.小節1個分を描画する( dc, このループの小節, 小節枠網形, 小節矩形, fText );

					}
				}
				// For a missing bar number, 次の小節の下辺Dot still holds the previous bottom, so a gap
				// adds no height.
				これから描画する小節の下辺Dot = 次の小節の下辺Dot;
			}

			// ----------
			// 轨道分配音符のレーン描画
			Rect レーン矩形 = new Rect( 0f, 0f, 绘图尺寸点.Width, 轨道分配音符显示高度点 );
			FormattedText fText2 = new FormattedText( "", 
						System.Globalization.CultureInfo.CurrentCulture,
						System.Windows.FlowDirection.LeftToRight,
						new Typeface( ResourceStrings.Lookup.DecryptString( 1284 ) ),
						7,
						Brushes.Transparent,
						1.00f
						);
			fText2.MaxTextWidth = 可视范围点.Width;
			fText2.MaxTextHeight = 可视范围点.Height;
			this.绘制轨道分配音符( dc, レーン矩形, fText2 );
			Rect 轨道矩形 = new Rect(0f, 8, 绘图尺寸点.Width, 15 );
			this.绘制轨道名称( dc, 轨道矩形 );
		}

		#region [Undo/Redo処理]
		/// <summary>
		/// Removes the first note in the recorded bar at the same in-bar grid and track, not the
		/// same object. It returns right after RemoveAt, so the foreach never continues over the
		/// changed list.
		/// </summary>
		public void ChipDeleteRedo( CChipUndoRedo 变更前, CChipUndoRedo 变更后 ) {
			// Chipの削除
			CC小节 小節 = this.获取小节( 变更前.小节编号0至 );
			if ( 小節 != null ) {
				Int32 ループ = 0;
				foreach ( CC音符 音符 in 小節.音符列表 ) {
					if ( ( 音符.位置Grid == 变更前.音符.位置Grid ) && ( 音符.轨道编号0至 == 变更前.音符.轨道编号0至 ) ) {
						小節.音符列表.RemoveAt( ループ );
						this.主管理器.需要保存 = true;
						this.主管理器._画布.InvalidateVisual();
						return;
					} else {
						ループ++;
					}
				}
			}
		}
		/// <summary>
		/// Adds a fresh copy of the stored snapshot, so repeated undo and redo never puts the
		/// snapshot object itself into the bar.
		/// </summary>
		public void ChipDeleteUndo( CChipUndoRedo 变更前, CChipUndoRedo 变更后 ) {
			// Chipを戻す（再挿入する）
			CC小节 小節 = this.获取小节( 变更前.小节编号0至 );
			if ( 小節 != null ) {
				CC音符 音符 = new CC音符();
				音符.复制自( 变更前.音符 );
				小節.音符列表.Add( 音符 );
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// Selection handlers locate the note by its recorded position and do nothing if it is
		/// gone; selection changes do not set 需要保存.
		/// </summary>
		public void 音符选择Redo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if( 音符 != null ) {
				音符.已选择 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		public void 音符选择Undo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if ( 音符 != null ) {
				音符.已选择 = false;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		/// <summary>
		/// The inverse pair of 音符选择Redo/Undo, used when a selection is cancelled.
		/// </summary>
		public void 音符选择取消Redo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if ( 音符 != null ) {
				音符.已选择 = false;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		public void 音符选择取消Undo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if ( 音符 != null ) {
				音符.已选择 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// Redo locates the note by the before-state position and writes the after value; Undo
		/// searches by the after-state position.
		/// </summary>
		public void 音符编号置换Redo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if ( 音符 != null ) {
				音符.值1至1295 = 变更后.值_整数1至1295;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		public void 音符编号置换Undo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			// こちら側は 変更後の位置で探す。
			CC音符 音符 = this.获取指定位置的音符( 变更后.小节编号0至, 变更后.轨道编号0至, 变更后.位置Grid );

			if ( 音符 != null ) {
				音符.值1至1295 = 变更前.值_整数1至1295;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// Flipping is its own inverse, so Undo has the same body. Each call swaps the note between
		/// its track's 表 and 里 channel and toggles 是里面.
		/// </summary>
		public void 音符表里反转Redo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );

			if ( 音符 != null ) {
				音符.通道编号00至FF = ( 音符.是里面 ) ? this.m轨道列表[ 音符.轨道编号0至 ].通道编号_表00至FF : this.m轨道列表[ 音符.轨道编号0至 ].通道编号_里00至FF;
				音符.是里面 = !音符.是里面;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		public void 音符表里反转Undo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 ) {
			CC音符 音符 = this.获取指定位置的音符( 变更前.小节编号0至, 变更前.轨道编号0至, 变更前.位置Grid );
			if ( 音符 != null ) {
				音符.通道编号00至FF = ( 音符.是里面 ) ? this.m轨道列表[ 音符.轨道编号0至 ].通道编号_表00至FF : this.m轨道列表[ 音符.轨道编号0至 ].通道编号_里00至FF;
				音符.是里面 = !音符.是里面;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}

		/// <summary>
		/// Placement redo and undo mirror the delete handlers: one adds a copy, the other removes
		/// the first note at the same grid and track.
		/// </summary>
		public void t音符配置Redo( CChipUndoRedo 变更前, CChipUndoRedo 变更后 ) {
			// Chip挿入
			CC小节 小節 = this.获取小节( 变更前.小节编号0至 );
			// 見つからなければnullが返る
			if ( 小節 != null ) {
				CC音符 音符 = new CC音符();
				音符.复制自( 变更前.音符 );
				小節.音符列表.Add( 音符 );
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}
		public void t音符配置Undo( CChipUndoRedo 变更前, CChipUndoRedo 变更后 ) {
			// 見つかったChipを削除する。
			CC小节 小節 = this.获取小节( 变更前.小节编号0至 );
			// 見つからなければnullが返る
			if ( 小節 != null ) {
				Int32 ループ = 0;
				foreach ( CC音符 音符 in 小節.音符列表 ) {
					if ( ( 音符.位置Grid == 变更前.音符.位置Grid ) && ( 音符.轨道编号0至 == 变更前.音符.轨道编号0至 ) ) {
						小節.音符列表.RemoveAt( ループ );
						this.主管理器.需要保存 = true;
						this.主管理器._画布.InvalidateVisual();
						return;
					} else {
						ループ++;
					}
				}
			}
		}

		/// <summary>
		/// After removing the bar, higher bars are shifted down one by one in ascending order, so
		/// key i - 1 is always already free. Deleting bar 3 of 0 to 9 renumbers 4 to 9 as 3 to 8.
		/// </summary>
		public void t小节删除Redo( Int32 哑元, Int32 删除小节编号0至 ) {
			// 削除対象小節番号の小節を削除してから、ソートしていく
			小节字典.Remove( 删除小节编号0至 );
			Int32 最大の小節番号 = this.获取最大小节编号();
			for ( Int32 i = 删除小节编号0至 + 1; i <= 最大の小節番号; i++ ) {
				CC小节 このループで検査する小節 = this.获取小节( i );
				if ( このループで検査する小節 != null ) {
					小节字典.Remove( i );
					このループで検査する小節.小节编号0至3599 = i - 1;
					小节字典.Add( このループで検査する小節.小节编号0至3599, このループで検査する小節 );
				}
			}

			this.主管理器.需要保存 = true;
			this.主管理器._画布.InvalidateVisual();
			return;
		}
		/// <summary>
		/// Higher bars are shifted up in descending order so key i + 1 is always free, and then a
		/// new empty bar fills the restored number. Unlike Redo, the bar number comes in the first
		/// argument.
		/// </summary>
		public void t小节删除Undo( Int32 已删除小节编号0至, Int32 哑元 ) {
			//削除した小節番号より大きな小節番号の小節を、小節番号＋１してソートし直していく
			Int32 最大の小節番号 = this.获取最大小节编号();
			for ( Int32 i = 最大の小節番号; i >= 已删除小节编号0至; i-- ) {
				CC小节 このループで検査する小節 = this.获取小节( i );
				if ( このループで検査する小節 != null ) {
					小节字典.Remove( i );
					このループで検査する小節.小节编号0至3599 = i + 1;
					小节字典.Add( このループで検査する小節.小节编号0至3599, このループで検査する小節 );
				}
			}
			//新規の小節を元小節番号に挿入する
			小节字典.Add( 已删除小节编号0至, new CC小节( 已删除小节编号0至 ) );

			this.主管理器.需要保存 = true;
			this.主管理器._画布.InvalidateVisual();
			return;
		}
		/// <summary>
		/// Same shift as 小节删除Undo, so inserting bar 5 moves 5 upward to 6 upward before adding the
		/// empty bar 5. 配置或置换音符 passes the same number in both arguments.
		/// </summary>
		public void t小节插入Redo( Int32 哑元, Int32 插入小节编号0至 ) {
			// 挿入する小節番号以降の小節を順送りしてから、小節を挿入する
			Int32 最大の小節番号 = this.获取最大小节编号();
			for ( Int32 i = 最大の小節番号; i >= 插入小节编号0至; i-- ) {
				CC小节 このループで検査する小節 = this.获取小节( i );
				if ( このループで検査する小節 != null ) {
					小节字典.Remove( i );
					このループで検査する小節.小节编号0至3599 = i + 1;
					小节字典.Add( このループで検査する小節.小节编号0至3599, このループで検査する小節 );
				}
			}
			//新規の小節を元小節番号に挿入する
			小节字典.Add( 插入小节编号0至, new CC小节( 插入小节编号0至 ) );

			this.主管理器.需要保存 = true;
			this.主管理器._画布.InvalidateVisual();
			return;

		}
		/// <summary>
		/// Reverses the insert: it removes the bar and shifts higher bars down in ascending order,
		/// as 小节删除Redo does.
		/// </summary>
		public void t小节插入Undo( Int32 已插入小节编号0至, Int32 哑元 ) {
			// 挿入した小節を削除してから、挿入した小節番号より大きな小節番号の小節を、小節番号マイナス１してソートし直していく
			小节字典.Remove( 已插入小节编号0至 );
			Int32 最大の小節番号 = this.获取最大小节编号();
			for ( Int32 i = 已插入小节编号0至 + 1; i <= 最大の小節番号; i++ ) {
				CC小节 xBar = this.获取小节(i);
				if ( xBar != null ) {
					小节字典.Remove( i );
					xBar.小节编号0至3599 = i - 1;
					小节字典.Add( xBar.小节编号0至3599, xBar );
				}
			}

			this.主管理器.需要保存 = true;
			this.主管理器._画布.InvalidateVisual();
			return;
		}
		/// <summary>
		/// Redo applies the after scale to the after bar number, and Undo the before scale to the
		/// before number; the bar's grid height follows the scale.
		/// </summary>
		public void t小节长度变更Redo( CBarUndoRedo 变更前, CBarUndoRedo 变更后 ) {
			CC小节 小節 = this.获取小节( 变更后.小节编号0至 );
			if ( 小節 != null ) {
				小節.小节缩放 = 变更后.倍率;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}

		}
		public void t小节长度变更Undo( CBarUndoRedo 变更前, CBarUndoRedo 变更后 ) {
			CC小节 小節 = this.获取小节( 变更前.小节编号0至 );
			if ( 小節 != null ) {
				小節.小节缩放 = 变更前.倍率;
				this.主管理器.需要保存 = true;
				this.主管理器._画布.InvalidateVisual();
			}
		}


		#endregion
		#region [private]
		//-----------------
		private void トラック表示を更新する() {
			this.トラックの位置XDotを更新する();
			this.背景バンドビットマップを作成する();
			this.水平滚动条和乐谱面板左右位置的调整();
			this.主管理器._画布.InvalidateVisual();
		}

		/// <summary>
		/// Running prefix sum of widths; widths 30, 0, 30 give X positions 0, 30 and 30.
		/// </summary>
		private void トラックの位置XDotを更新する() {
			Int32 tPos = 0;
			foreach ( CC轨道 トラック in this.轨道列表 ) {
				トラック.位置X点 = tPos;
				tPos += トラック.宽度点;
			}
		}

		/// <summary>
		/// List order fixes each track's index. 是鼓音符 needs HH through RD to be contiguous and 是背景图
		/// needs 背景图 through BMP拡張 to be contiguous, so insertions belong outside those runs.
		/// </summary>
		private void t全トラックを初期化() {
			this.轨道列表.Clear();
			// Default column width, the same 30 that 展开轨道 restores.
			Int32 ノーマルの幅Dot = 30;
			// Alpha for the grey background of non-drum tracks; the drum tracks use fully opaque
			// colours.
			Byte 背景透過 = 25;

			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.BPM, "BPM", 8, 3, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.BPM, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.BEAT, "拍子", 248, 243, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.BEAT, false ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.LRHands, "左右背景", 76, 76, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.左右手, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.SHSound, "轻重音背景", 77, 77, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.轻重音, true ) );	
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.LinkLine, "连音左背景", 74, 74, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.连音, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.LinkLine, "连音右背景", 75, 75, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.连音, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.LinkLine, "符杆背景", 238, 238, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, 0, CC轨道.E轨道显示类型.符杆, true ) );
			#region [WAV]
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "HH", 26, 12, true, Color.FromArgb( 255, 0, 175, 255 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "LC", 17, 24, false, Color.FromArgb( 255, 0, 255, 255 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "HHO/HHC踏板", 27, 28, false, Color.FromArgb( 255, 255, 127, 175 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.踩镲踏板, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "SD", 18, 13, false, Color.FromArgb( 255, 255, 255, 0 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "HT", 19, 19, false, Color.FromArgb( 255, 255, 127, 127 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "LT", 20, 14, false, Color.FromArgb( 255, 0, 255, 0 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "FT", 21, 15, false, Color.FromArgb( 255, 255, 0, 0 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "CY", 23, 16, false, Color.FromArgb( 255, 255, 0, 255 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "RD", 22, 25, false, Color.FromArgb( 255, 0, 175, 255 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.FI, "Fi", 83, 83, true, Color.FromArgb( 255, 255, 255, 0 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.鼓面, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "BGM", 1, 1, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.BGM, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.WAV, "SE1～5", 97, 97, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.SE1_5, false ) );
			#endregion
			#region [AVI]
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.AVI, "AVI", 84, 90, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.AVI, true ) );
			#endregion
			#region [BMP]
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.BMP, "背景图", 4, 196, true, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.背景图, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.BMP, "背景图红", 7, 199, false, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.背景图, true ) );
			this.轨道列表.Add( new CC轨道( CC轨道.E轨道类型.BMP, "BMP拡張", 85, 213, false, Color.FromArgb( 背景透過, 160, 160, 160 ), 0, ノーマルの幅Dot, CC轨道.E轨道显示类型.背景图, true ) );
			#endregion

			// Positions are derived only after every track has been added.
			トラックの位置XDotを更新する();
		}
		/// <summary>
		/// 小節を全初期化する
		/// </summary>
		private void t全小節を初期化() {
			// A new chart starts with ten empty bars, numbered and keyed 0 to 9.
			this.小节字典.Clear();
			for ( Int32 i = 0; i < 10; i++ ) {
				this.小节字典.Add( i, new CC小节( i ) );
			}
		}

		/// <summary>
		/// Builds the one-row band that tiles the track background colours; the canvas width is set
		/// to the same total width.
		/// </summary>
		private void 背景バンドビットマップを作成する() {
			Int32 轨道总宽度Dot = 0;
			foreach ( CC轨道 トラック in this.轨道列表 ) {
				轨道总宽度Dot += トラック.宽度点;
			}
			mBitmap背景図 = new WriteableBitmap( 轨道总宽度Dot, 1, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null );

			Int32[] pixels = new Int32[ 轨道总宽度Dot ];
			Int32 pos = 0;
			foreach ( CC轨道 トラック in this.轨道列表 ) {
				Color col = トラック.背景颜色;
				// Packs A, R, G, B into one Int32. On a little-endian machine this puts the bytes
				// in memory as B, G, R, A, the order Pbgra32 uses.
				Int32 drawColor = col.A << 24 | col.R << 16 | col.G << 8 | col.B;

				for ( Int32 i = 0; i < トラック.宽度点; i++ ) {
					pixels[ pos + i ] = drawColor;
				}
				pos += トラック.宽度点;
			}

			// Stride is the width times 4 bytes, because each pixel is one Int32.
			mBitmap背景図.WritePixels( new Int32Rect( 0, 0, 轨道总宽度Dot, 1 ), pixels, 轨道总宽度Dot * 4, 0 );

			this.主管理器._画布.Width = mBitmap背景図.PixelWidth;
			this.主管理器._画布.InvalidateVisual();

		}

		/// <summary>
		/// Vertical scrolling runs before horizontal.
		/// </summary>
		private void txt全コンポーネント初期化() {
			this.垂直滚动条和乐谱可见区域的上下位置的调整();
			this.水平滚动条和乐谱面板左右位置的调整();
		}

		/// <summary>
		/// Drawing order sets the layering: bar number, then guide lines, beat lines, track and bar
		/// borders, and notes last on top.
		/// </summary>
		private void 小節1個分を描画する( DrawingContext dc, CC小节 drawingBar, Rect 枠矩形, Rect 小節矩形, FormattedText 字符格式 ) {
			// 目次
			//   1) 小節番号の描画
			this.绘制小节编号( dc, drawingBar, 小節矩形, 字符格式 );

			//   2) 導線の描画
			this.绘制导线( dc, drawingBar, 枠矩形 );

			//   3) 拍線の描画
			this.绘制拍线( dc, drawingBar, 枠矩形 );
			
			//   4) 小節の左右端線の描画
			this.t绘制谱面_绘制1小节_绘制轨道区分线( dc, drawingBar, 枠矩形 );
			this.t绘制谱面_绘制1小节_绘制小节线( dc, drawingBar, 枠矩形 );

			//   5) チップの描画
			this.绘制音符( dc, drawingBar, 枠矩形 );
		}

		/// <summary>
		/// 小節の中に入る導線を描画する
		/// </summary>
		public void 绘制导线( DrawingContext dc, CC小节 小节, Rect 绘制范围 ) {
			if( 当前引导格一格的高度 <= 1 ) { // 0個では描けないのも当たり前だが、１個分の導線もこの手法では描けない？からここで弾く
				return;
			}

			Pen drawPen = new Pen( new SolidColorBrush( Color.FromArgb( 255, 50, 50, 50 ) ), 1.00 );
			Int32 小節の網格単位の最大値 = 小节.乘上倍率之后的Grid高度;

			// 小節内の、格子一个分の導線を描く
			for ( Int32 grid = 0; grid < 小節の網格単位の最大値; grid += 当前引导格一格的高度 ) {
				Double y = 绘制范围.Bottom - ( grid * CC小节.一格的高度Dot );
				dc.DrawLine( drawPen, new Point( 绘制范围.X, y ), new Point( 绘制范围.Right, y ) );
			}

		}

		/// <summary>
		/// 小節内の音符を描画する
		/// </summary>
		public void 绘制音符( DrawingContext dc, CC小节 小节, Rect 绘制范围 ) {
			// Sorts the bar's note list in place on every draw, so list order changes after a
			// repaint.
			小节.音符列表.Sort();           // プロパティに設定されている順序でソートしておく
			Rect trect = new Rect();
			foreach ( CC音符 chip in 小节.音符列表 ) {
				// Notes with a nonzero 边框外通道数 or with 已播放 set are not drawn.
				if ( ( chip.边框外通道数 == 0 ) && ( chip.已播放 == false ) ) {
					Int32 chip_y = chip.位置Grid;

					CC轨道 track = this.轨道列表[ chip.轨道编号0至 ];
					if(  track.是否可见 == false ) {
						// 表示にひっかからない場合は、何も描かない
					} else {
						Int32 c_x = track.位置X点;
						Double tWidth = track.宽度点;

						trect.X = c_x;
						// The rectangle's bottom sits on the note's grid line, so the note extends
						// upward from its position.
						trect.Y = 绘制范围.Bottom - ( chip_y * CC小节.一格的高度Dot ) - CC音符.音符高度Dot;
						trect.Width = tWidth;
						trect.Height = CC音符.音符高度Dot;

						// BPM tracks draw the float 值, BEAT tracks also pass the track type, and
						// the rest draw the integer 值1至1295.
						if ( !chip.是里面 ) {
							// 表のみ
							switch ( track.轨道类型 ) {
								case CC轨道.E轨道类型.BPM:
									CC音符.绘制表音符( dc, trect, chip.值, track.背景颜色 );
									break;
								case CC轨道.E轨道类型.BEAT:
									CC音符.绘制表音符( dc, trect, chip.值1至1295, track.背景颜色, track.轨道类型 );
									break;
								default:
									CC音符.绘制表音符( dc, trect, chip.值1至1295, track.背景颜色 );
									break;
							}
						} else {
							// 裏面
							switch ( track.轨道类型 ) {
								case CC轨道.E轨道类型.BPM:
									CC音符.绘制里音符( dc, trect, chip.值, track.背景颜色 );
									break;
								case CC轨道.E轨道类型.BEAT:
									CC音符.绘制里音符( dc, trect, chip.值1至1295, track.背景颜色, track.轨道类型 );
									break;
								default:
									// Back-side notes on other track types pass WAV as the type.
									CC音符.绘制里音符( dc, trect, chip.值1至1295, track.背景颜色, CC轨道.E轨道类型.WAV );
									break;
							}
						}

						// ドラッグ中または選択中のチップには枠を描く
						if ( chip.拖动选择 || chip.已选择 ) {
							CC音符.绘制音符边框( dc, trect );
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a line at every track's left edge, hidden ones too, whose zero width puts their
		/// lines on top of a neighbour's. White marks tracks with 左侧线为粗线 and grey the rest.
		/// </summary>
		public void t绘制谱面_绘制1小节_绘制轨道区分线( DrawingContext dc, CC小节 小节, Rect 绘制范围 ) {
			Int32 トラック左端位置X = 0;
			foreach ( CC轨道 トラック in this.轨道列表 ) {
				// 轨道区分線の描画

				Pen ボーダーの種類だよ = ( トラック.左侧线为粗线 ) ? new Pen( Brushes.White, 1.00 ) : new Pen(Brushes.Gray,1.00 );
				dc.DrawLine( ボーダーの種類だよ, new Point( トラック左端位置X, 绘制范围.Top ), new Point( トラック左端位置X, 绘制范围.Bottom ) );

				トラック左端位置X += トラック.宽度点;
			}
		
		}
		/// <summary>
		/// 2-dot white lines on both the bottom and top edges, so adjacent bars share a line drawn
		/// twice.
		/// </summary>
		public void t绘制谱面_绘制1小节_绘制小节线( DrawingContext dc, CC小节 小节, Rect 绘制范围 ) {
			//小節の上下端線の描画
			Pen ボーダーの種類だよ = new Pen( Brushes.White, 2.00 );
			// bottom
			dc.DrawLine( ボーダーの種類だよ, new Point( 绘制范围.X, 绘制范围.Bottom ), new Point( 绘制范围.Right, 绘制范围.Bottom ) );
			// top
			dc.DrawLine( ボーダーの種類だよ, new Point( 绘制范围.X, 绘制范围.Top ), new Point( 绘制范围.Right, 绘制范围.Top ) );
		}

		/// <summary>
		/// 小節番号を描画する
		/// </summary>
		public void 绘制小节编号( DrawingContext dc, CC小节 小节, Rect 可视范围, FormattedText 字符格式 ) {
			// Drawn at the visible rectangle's origin; the format's right alignment and maximum
			// width place the number at the right edge.
			dc.DrawText( 字符格式, new Point( 可视范围.X, 可视范围.Y ) );
		}

		/// <summary>
		/// Beat lines every quarter of 标准高度Grid, independent of the guide spacing. A bar scaled to
		/// three quarters of standard height gets lines at 0, 1/4 and 2/4.
		/// </summary>
		public void 绘制拍线( DrawingContext dc, CC小节 小节, Rect 绘制范围 ) {
			Pen pen = new Pen( Brushes.Gray, 1.00 );
			Int32 小節の網格の最大数 = 小节.乘上倍率之后的Grid高度;
			for ( Int32 grid = 0; grid < 小節の網格の最大数; grid += CC小节.标准高度Grid /4) {
				Double y = 绘制范围.Bottom - ( grid * CC小节.一格的高度Dot );
				dc.DrawLine( pen, new Point( 绘制范围.X, y ), new Point( 绘制范围.Right, y ) );

			}
		}



		/// <summary>
		/// Gradient lane with each visible track's 表 and 里 assignment shown as two-digit base-36
		/// text; a value of 0 shows nothing.
		/// </summary>
		private void 绘制轨道分配音符( DrawingContext dc, Rect 矩形, FormattedText 字符格式 ) {
			LinearGradientBrush grBrush = new LinearGradientBrush(
				Color.FromArgb(255, 0, 0, 100),
				Color.FromArgb(255, 100, 100, 255),
				new Point( 矩形.X, 矩形.Top ), new Point( 矩形.X, 矩形.Bottom ) );
			dc.DrawRectangle( grBrush, null, 矩形 );

			SolidColorBrush 字符色登録Dig = new SolidColorBrush( Colors.White );
			SolidColorBrush 字符色登録完了 = new SolidColorBrush( Colors.Black );

			foreach ( CC轨道 トラック in this.轨道列表 ) {
				if ( トラック.是否可见 == true ) {
					Rect text四角区 = new Rect(
							矩形.X + トラック.位置X点 + 4,
							矩形.Y + 1,
							トラック.宽度点,
							矩形.Height );
					// 表登録
					if ( トラック.轨道分配音符_表0或1至1295 > 0 ) {
						String 文字列 = CC变换.数值转为两位三十六进制数( トラック.轨道分配音符_表0或1至1295 );
						// Each label is drawn twice: black first, then white one dot up and left,
						// so the black copy acts as a shadow.
						FormattedText dFText = new FormattedText(文字列,
								System.Globalization.CultureInfo.CurrentCulture,
								System.Windows.FlowDirection.LeftToRight,
								new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ),
								7,
								字符色登録完了,
								1.00f
								);
						dFText.MaxTextWidth = 矩形.Width;
						dFText.MaxTextHeight = 矩形.Height;
						dc.DrawText( dFText, new Point( text四角区.X, text四角区.Y ) );

						FormattedText kFText = new FormattedText(文字列,
								System.Globalization.CultureInfo.CurrentCulture,
								System.Windows.FlowDirection.LeftToRight,
								new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ),
								7,
								字符色登録Dig,
								1.00f
								);

						kFText.MaxTextWidth = 矩形.Width;
						kFText.MaxTextHeight = 矩形.Height;
						dc.DrawText( kFText, new Point( text四角区.X - 1, text四角区.Y - 1 ) );
					}
					// 里登録
					text四角区.X += トラック.宽度点 / 2;
					if ( トラック.轨道分配音符_里0或1至1295 > 0 ) {
						String 文字列 = CC变换.数值转为两位三十六进制数( トラック.轨道分配音符_里0或1至1295 );
						FormattedText dFText = new FormattedText(文字列,
								System.Globalization.CultureInfo.CurrentCulture,
								System.Windows.FlowDirection.LeftToRight,
								new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ),
								7,
								字符色登録完了,
								1.00f
								);
						dFText.MaxTextWidth = 矩形.Width;
						dFText.MaxTextHeight = 矩形.Height;
						dc.DrawText( dFText, new Point( text四角区.X, text四角区.Y ) );
						FormattedText kFText = new FormattedText(文字列,
								System.Globalization.CultureInfo.CurrentCulture,
								System.Windows.FlowDirection.LeftToRight, 
								new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ),
								7,
								字符色登録Dig, 
								1.00f
								);

						kFText.MaxTextWidth = 矩形.Width;
						kFText.MaxTextHeight = 矩形.Height;
						dc.DrawText( kFText, new Point( text四角区.X - 1, text四角区.Y - 1 ) );
					}
				}
			}
		}
		/// <summary>
		/// Track names are right-aligned within each visible track's width, over a gradient band
		/// that fades to transparent toward its bottom.
		/// </summary>
		public void 绘制轨道名称( DrawingContext dc, Rect 绘制范围 ) {
			LinearGradientBrush grBrush = new LinearGradientBrush(Color.FromArgb(255, 100, 100, 255), Color.FromArgb(0, 0, 0, 255), new Point(绘制范围.X, 绘制范围.Top), new Point(绘制范围.X, 绘制范围.Bottom));
			dc.DrawRectangle(grBrush, null, 绘制范围);
			SolidColorBrush 文字色 = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220));
			SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.Black);
			foreach (CC轨道 轨道 in this.轨道列表)
			{
				if (轨道.是否可见)
				{
					Rect rect = new Rect(绘制范围.X + 轨道.位置X点 + 2.0, 绘制范围.Y + 2.0, 轨道.宽度点, 24.0);
					FormattedText formattedText = new FormattedText(轨道.轨道名称, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface( ResourceStrings.Lookup.DecryptString( 1796 ) ), 
						10.0, 文字色, 1.0);
					formattedText.TextAlignment = TextAlignment.Right;
					formattedText.MaxTextWidth = 轨道.宽度点;
					formattedText.MaxTextHeight = 绘制范围.Height;
					dc.DrawText(formattedText, new Point(rect.X - 2, rect.Y - 2.0 + 2.0));
				}
			}
		}
		#endregion

		/// <summary>
		/// Replaces the bar dictionary with the caller's instance, so later edits change that same
		/// dictionary. Other state is left as it is.
		/// </summary>
		public void 设置当前谱面( double _初始BPM, Dictionary<Int32, CC小节> _小节字典 ) {
			小节字典 = _小节字典;
		}
	}
}

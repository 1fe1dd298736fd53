/*
 * Builds a WPF window that hosts two WinForms grids. The first has 16 rows, one per MIDI channel,
 * each with an import checkbox. The second has 128 rows, one per MIDI note number, mapping each to
 * a track, a note number and a 里面 flag. Both grids must be built before settings are loaded or a
 * file is opened, because those steps index rows 0–15 and 0–127 directly. Opening a file parses it
 * with a ChunkParser and fills the count columns. t反映导入结果 then rewrites positioned notes from the
 * grid choices and applies every parsed note to the chart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using ChunkParsing;
using Microsoft.Win32;
using PositionedNotes;
using DataGridView = System.Windows.Forms.DataGridView;

namespace DTXEditor.Source.MIDI_Import
{
	/// <summary>
	/// MIDI导入对话框：左边是 MIDI 通道列表（是否导入），右边是 MIDI 音符编号到轨道、音符编号、表里的分配列表。
	/// </summary>
	public class CMIDI_ImportDialog : Window
	{
		/// <summary>
		/// 与本程序放在一起的默认分配文件：每行 “MIDI音符编号,轨道名称,音符编号(两位三十六进制),是否里面(0/1)”。
		/// </summary>
		public static readonly string 设置文件名 = "MidiImportSettings.csv";

		/// <summary>
		/// MidiTrackReader 读的是同一个隐藏文字键的列，两边只能通过同一个调用相遇。
		/// </summary>
		private static readonly string 导入列名 = ResourceStrings.Lookup.DecryptString( -1234296239 >> 4 ^ -77138391 );

		/// <summary>
		/// Must be set before t创建分配列表, t打开MIDI文件 or t反映导入结果 is called, since all three dereference
		/// it.
		/// </summary>
		public MainWindow mainForm;

		/// <summary>
		/// Rows cannot be added or deleted, so row index always equals the 0-based channel or note
		/// number that other methods use to find a row.
		/// </summary>
		private readonly DataGridView _通道列表 = new() { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
		private readonly DataGridView _分配列表 = new() { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
		/// <summary>
		/// Stays null until a file is opened, and t反映导入结果 does nothing while it is null; each open
		/// replaces it.
		/// </summary>
		private ChunkParser _解析器;

		public CMIDI_ImportDialog()
		{
			Title = "MIDI导入";
			Width = 760;
			Height = 560;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			var 确定 = new Button { Content = "确定", Width = 75, Margin = new Thickness( 4 ), IsDefault = true };
			// Only OK sets DialogResult to true; Cancel closes through IsCancel, which leaves the
			// result false.
			确定.Click += ( _, _ ) => DialogResult = true;
			var 取消 = new Button { Content = "取消", Width = 75, Margin = new Thickness( 4 ), IsCancel = true };
			var 按钮栏 = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			按钮栏.Children.Add( 确定 );
			按钮栏.Children.Add( 取消 );

			var 布局 = new Grid { Margin = new Thickness( 8 ) };
			// The channel grid gets a fixed 260-wide column and the mapping grid takes the rest,
			// while the auto-height second row holds the buttons.
			布局.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 260 ) } );
			布局.ColumnDefinitions.Add( new ColumnDefinition() );
			布局.RowDefinitions.Add( new RowDefinition() );
			布局.RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );
			var 通道宿主 = new WindowsFormsHost { Child = _通道列表, Margin = new Thickness( 0, 0, 4, 0 ) };
			var 分配宿主 = new WindowsFormsHost { Child = _分配列表 };
			Grid.SetColumn( 分配宿主, 1 );
			Grid.SetRow( 按钮栏, 1 );
			Grid.SetColumnSpan( 按钮栏, 2 );
			布局.Children.Add( 通道宿主 );
			布局.Children.Add( 分配宿主 );
			布局.Children.Add( 按钮栏 );
			Content = 布局;
		}

		/// <summary>
		/// 每个 MIDI 音符编号（0～127）一行：文件中的音符数，以及放置到的轨道、音符编号、是否里面。默认不分配。
		/// </summary>
		public void t创建分配列表()
		{
			var 轨道列 = new System.Windows.Forms.DataGridViewComboBoxColumn { Name = "轨道", HeaderText = "轨道" };
			// The empty first item lets a row show the unassigned state that every row is created
			// with.
			轨道列.Items.Add( "" );
			foreach ( CC轨道 轨道 in mainForm.主管理器.谱面管理.轨道列表 )
			{
				轨道列.Items.Add( 轨道.轨道名称 );
			}
			_分配列表.Columns.Add( "MIDI音符", "MIDI音符" );
			_分配列表.Columns.Add( "音符数", "音符数" );
			_分配列表.Columns.Add( 轨道列 );
			_分配列表.Columns.Add( "音符编号", "音符编号" );
			_分配列表.Columns.Add( new System.Windows.Forms.DataGridViewCheckBoxColumn { Name = "里面", HeaderText = "里面" } );
			_分配列表.Columns[ "MIDI音符" ].ReadOnly = true;
			_分配列表.Columns[ "音符数" ].ReadOnly = true;
			// Row i holds MIDI note i, which is why the settings loader and the import look rows
			// up by note number.
			for ( int i = 0; i < 128; i++ )
			{
				_分配列表.Rows.Add( i, 0, "", "", false );
			}
		}

		/// <summary>
		/// 16 个 MIDI 通道一行一个：音符数，以及是否导入（开始时只有通道10，与 ChunkParser.EnabledChannels 一致）。
		/// </summary>
		public void tMIDI_CreateChannelList()
		{
			_通道列表.Columns.Add( "通道", "通道" );
			_通道列表.Columns.Add( "音符数", "音符数" );
			_通道列表.Columns.Add( new System.Windows.Forms.DataGridViewCheckBoxColumn { Name = 导入列名, HeaderText = "导入" } );
			_通道列表.Columns[ "通道" ].ReadOnly = true;
			_通道列表.Columns[ "音符数" ].ReadOnly = true;
			for ( int i = 0; i < 16; i++ )
			{
				// The grid shows channels 1–16 while row indexes run 0–15, so i == 9 is channel 10
				// and is ticked by default.
				_通道列表.Rows.Add( i + 1, 0, i == 9 );
			}
		}

		/// <summary>
		/// 没有设置文件时分配列表保持原样。
		/// </summary>
		public void t从文件导入MIDI导入设置()
		{
			// The file is looked up in the application's base directory, not the working
			// directory.
			string 路径 = Path.Combine( AppContext.BaseDirectory, 设置文件名 );
			if ( !File.Exists( 路径 ) )
			{
				return;
			}
			foreach ( string 行 in File.ReadAllLines( 路径 ) )
			{
				string[] 项 = 行.Split( ',' );
				// A line is skipped if it has fewer than four fields or a non-numeric or
				// out-of-range note; extra fields are ignored, and a later line for the same note
				// overwrites an earlier one. For example, "36,X,01,1" sets row 36 to track "X",
				// number "01", 里面 ticked.
				if ( 项.Length < 4 || !int.TryParse( 项[ 0 ], out int MIDI音符 ) || MIDI音符 < 0 || MIDI音符 > 127 )
				{
					continue;
				}
				var 单元格 = _分配列表.Rows[ MIDI音符 ].Cells;
				单元格[ "轨道" ].Value = 项[ 1 ].Trim();
				单元格[ "音符编号" ].Value = 项[ 2 ].Trim();
				// Only the exact text "1" ticks the box; "0", "true" or anything else clears it.
				单元格[ "里面" ].Value = 项[ 3 ].Trim() == "1";
			}
		}

		public bool t选择MIDI文件()
		{
			var 对话框 = new OpenFileDialog { Filter = "MIDI (*.mid;*.midi)|*.mid;*.midi" };
			if ( 对话框.ShowDialog() != true )
			{
				return false;
			}
			t打开MIDI文件( 对话框.FileName );
			return true;
		}

		public void t打开MIDI文件( string 路径 )
		{
			_解析器 = new ChunkParser( 路径 ) { GridView = _通道列表, EditorWindow = mainForm };
			_解析器.ParseSections();
			for ( int i = 0; i < 16; i++ )
			{
				// Copies per-channel counts into the first 16 rows and per-note counts into all
				// 128 rows, so the parser's arrays must be at least that long.
				_通道列表.Rows[ i ].Cells[ "音符数" ].Value = _解析器.ChannelNoteCounts[ i ];
			}
			for ( int i = 0; i < 128; i++ )
			{
				_分配列表.Rows[ i ].Cells[ "音符数" ].Value = _解析器.NoteCounts[ i ];
			}
		}

		/// <summary>
		/// 把导入的音符写进（新的）谱面：选中通道里已分配的 MIDI 音符放到分配的轨道上，BPM 等原样应用。
		/// </summary>
		public void t反映导入结果()
		{
			if ( _解析器 == null )
			{
				return;
			}
			CC谱面管理 谱面管理 = mainForm.主管理器.谱面管理;
			// In tick order, so that placing in the last bar appends the bars later notes land in.
			foreach ( var 音符 in _解析器.Notes.OrderBy( n => n.Tick ).ToList() )
			{
				if ( 音符 is PositionedNote )
				{
					// A note passes only if its channel's cell holds a boxed true; an unset null
					// cell counts as not imported. MidiChannel must fall in 0–15 to index a row.
					if ( !( _通道列表.Rows[ 音符.MidiChannel ].Cells[ 导入列名 ].Value is true ) )
					{
						continue;
					}
					var 单元格 = _分配列表.Rows[ 音符.NoteNumber ].Cells;
					int 轨道 = 谱面管理.获取轨道编号从名称( 单元格[ "轨道" ].Value as string ?? "" );
					int 编号 = CC变换.两位三十六进制转整数( 单元格[ "音符编号" ].Value as string ?? "" );
					// A note whose row has no known track, or whose number converts below 1, is
					// skipped and never applied.
					if ( 轨道 < 0 || 编号 < 1 )
					{
						continue;
					}
					音符.Channel = 轨道;
					音符.Span = 编号;
					音符.伴奏 = 单元格[ "里面" ].Value is true;
				}
				// Notes that are not PositionedNote, such as BPM changes, reach this line
				// unchanged.
				音符.Apply( mainForm, _解析器.Resolution );
			}
			// Marks the chart as needing a save even when no note was placed.
			mainForm.主管理器.需要保存 = true;
		}
	}
}

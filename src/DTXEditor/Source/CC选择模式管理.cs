/*
 * Runs the selection mode of the chart canvas: selecting and deselecting notes (singly, all, by
 * track, by measure or by rubber-band rectangle), dragging the selection across tracks and
 * measures, and search and replace over note values and the 表/里 flag. A left press sets one of two
 * flags, rectangle selection or note moving. Later mouse-move events advance or finish whichever
 * is set, using the shared anchor point, current point and last grid cell kept in the fields.
 * Selection and position changes are recorded inside undo transactions: start, add CUndoRedoCell
 * nodes, end. After each transaction the main window refreshes its undo/redo and editing controls
 * and the canvas is invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DTXEditor.Source.UndoRedo;

namespace DTXEditor.Source
{
	public class CC选择模式管理
	{
        private C主管理器 _主管理器;

        /// <summary>
        /// True from a left press on empty space or an unselected note until the first mouse move
        /// that arrives with the button released; while set, moves grow the rubber-band rectangle
        /// and rendering draws it.
        /// </summary>
        private bool        _需要绘制当前选区     ;
        /// <summary>
        /// True from a left press on a selected note without Ctrl until the first mouse move that
        /// arrives with the button released; while set, moves shift the selected notes.
        /// </summary>
        private bool        _需要执行小节间音符移动  ;

        private CC谱面管理 _谱面管理;
        /// <summary>
        /// Canvas point where the current press started; the auto-scroll and wheel handlers shift
        /// its Y so it stays on the same chart position while the view scrolls.
        /// </summary>
        private Point       _framePoint  ;
        /// <summary>
        /// Latest mouse position in canvas pixels, not a grid value, paired with _framePoint to
        /// form the selection rectangle.
        /// </summary>
        private Point       inGridPoint     ;
        /// <summary>
        /// Track index (X) and guide-width grid row (Y) under the mouse at the last applied drag
        /// step; each step compares the current cell against it to get the move amount.
        /// </summary>
        private Point       iGoffset ;

        /// <summary>
        /// The chart manager is read from 主管理器 once here and kept in _谱面管理, although some methods
        /// below still go through 主管理器.谱面管理.
        /// </summary>
        public CC选择模式管理( C主管理器 主管理器 )
        {
            _主管理器 = 主管理器;
            _谱面管理 = 主管理器.谱面管理;
        }//选择模式管理 构造器

        /// <summary>
        /// Records the deselection as its own one-node undo transaction, using a snapshot of the
        /// note's measure, track, grid position and value, then clears the flag, refreshes the
        /// editing controls and redraws.
        /// </summary>
        public void 取消单个选择( CC音符 音符 )
        {
            _主管理器.撤销重做管理.t开始事务记录();

            int 动作前小节编号 = _谱面管理.获取音符所在小节( 音符 ).小节编号0至3599;

            CChipPositionUndoRedo l = new CChipPositionUndoRedo( 动作前小节编号, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );
            _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择取消Undo, _谱面管理.音符选择取消Redo, l, l ) );
            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            音符.已选择 = false;

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器._画布.InvalidateVisual();
        }//取消单个选择 函数

        /// <summary>
        /// Clears the whole selection in one undo transaction, in three passes whose order matters:
        /// notes left outside the track area are deleted, then unselected notes lying under a
        /// selected or drag-selected note are deleted, and only then are the flags cleared, since
        /// the first two passes depend on them.
        /// </summary>
        public void 取消所有音符选择()
        {
            _主管理器.撤销重做管理.t开始事务记录();

            foreach ( var kvp谱面 in _谱面管理.小节字典 )
            {
                CC小节 小节 = kvp谱面.Value;
                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 音符 = 小节.音符列表[i];
                    // A nonzero 边框外通道数 means a drag pushed the note past the first or last track;
                    // any such note, selected or not, is removed, with a delete undo node holding
                    // a copy made before removal.
                    if ( 音符.边框外通道数 != 0 )
                    {
                        CC音符 副本音符 = new CC音符();
                        副本音符.复制自( 音符 );

                        CChipUndoRedo ur音符 = new CChipUndoRedo( 小节.小节编号0至3599, 副本音符 );
                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipUndoRedo>( null, _谱面管理.ChipDeleteUndo, _谱面管理.ChipDeleteRedo, ur音符, ur音符 ) );

                        小节.音符列表.Remove( 音符 );
                        // Removal shifts the later items down, so the scan restarts from the start
                        // of the measure; the loop increment turns -1 into 0.
                        i = -1;
                    }
                }
            }

            // Drops notes overlapped by the selection: for each selected or drag-selected note a,
            // another unselected note b on the same track and grid position in the same measure is
            // deleted with an undo node. Example: a selected note dragged onto a grid spot already
            // holding an unselected note removes that note.
            for ( int i = 0; i < _谱面管理.小节字典.Count; i++ )
            {
                CC小节 小节 = _谱面管理.小节字典[ i ];

                for ( int j = 0; j < 小节.音符列表.Count; j++ )
                {
                    CC音符 音符a = 小节.音符列表[ j ];
                    if ( 音符a.已选择 || 音符a.拖动选择 )
                    {
                        for ( int k = 0; k < 小节.音符列表.Count; k++ )
                        {
                            CC音符 音符b = 小节.音符列表[ k ];
                            if ( j == k )
                                continue;
                            if ( 音符a.轨道编号0至 != 音符b.轨道编号0至 )
                                continue;
                            if ( 音符a.位置Grid != 音符b.位置Grid )
                                continue;
                            if ( 音符b.已选择 )
                                continue;

                            CC音符 副本音符b = new CC音符();
                            副本音符b.复制自( 音符b );

                            CChipUndoRedo ur音符 = new CChipUndoRedo( 小节.小节编号0至3599, 副本音符b );
                            _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipUndoRedo>( null, _谱面管理.ChipDeleteUndo, _谱面管理.ChipDeleteRedo, ur音符, ur音符 ) );

                            小节.音符列表.RemoveAt( k );
                            // After a deletion the index of note a is stale, so the outer scan
                            // restarts at j = 0 and the inner loop is left.
                            j = -1;

                            break;
                        }
                    }
                }
            }

            // Final pass: each still-selected note gets a deselect undo node and loses its moved,
            // dragging and selected flags.
            foreach ( var kvp小节 in _谱面管理.小节字典 )
            {
                CC小节 小节 = kvp小节.Value;
                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 音符 = 小节.音符列表[ i ];
                    if ( 音符.已选择 )
                    {
                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );

                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择取消Undo, _谱面管理.音符选择取消Redo, l, l ) );

                        音符.已移动 = false;
                        音符.拖动选择 = false;
                        音符.已选择 = false;
                    }
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();
            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器._画布.InvalidateVisual();
        }//取消所有音符选择 函数

        /// <summary>
        /// Adds each unselected note to the selection in one transaction, with undo nodes only for
        /// notes whose state changes, then shows note properties.
        /// </summary>
        public void 选择所有音符()
        {
            _主管理器.撤销重做管理.t开始事务记录();

            foreach ( var kvp小节 in _谱面管理.小节字典 )
            {
                CC小节 小节 = kvp小节.Value;
                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 音符 = 小节.音符列表[ i ];
                    if ( !音符.已选择 )
                    {
                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );

                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择Undo, _谱面管理.音符选择Redo, l, l ) );

                        音符.拖动选择 = false;
                        音符.已选择 = true;
                    }
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器.显示音符属性();

            _主管理器._画布.InvalidateVisual();
        }//选择所有音符 函数

        public void 选择轨道上的所有音符( int 轨道编号 ) => 选择轨道上的所有音符( 轨道编号, 0 );

        /// <summary>
        /// Works like 选择所有音符 but only on notes of one track in measures numbered from 起始小节编号
        /// upward; the one-argument overload passes 0, which covers all measures.
        /// </summary>
        public void 选择轨道上的所有音符( int 轨道编号, int 起始小节编号 )
        {
            _主管理器.撤销重做管理.t开始事务记录();

            foreach ( var kvp小节 in _谱面管理.小节字典 )
            {
                CC小节 小节 = kvp小节.Value;
                // Example: 起始小节编号 = 5 skips measures 0 to 4 and handles measure 5 onward.
                if ( 起始小节编号 > 小节.小节编号0至3599 )
                    continue;

                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 音符 = 小节.音符列表[ i ];
                    if ( 音符.轨道编号0至 != 轨道编号 )
                        continue;

                    if ( !音符.已选择 )
                    {
                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );

                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择Undo, _谱面管理.音符选择Redo, l, l ) );

                        音符.拖动选择 = false;
                        音符.已选择 = true;
                    }
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器.显示音符属性();

            _主管理器._画布.InvalidateVisual();
        }//选择轨道上的所有音符 函数

        /// <summary>
        /// Selects all notes of one measure; 小节字典 is indexed directly by 小节编号, so that measure must
        /// already be in it.
        /// </summary>
        public void 选择小节上的所有音符( int 小节编号 )
        {
            _主管理器.撤销重做管理.t开始事务记录();

            CC小节 小节 = _谱面管理.小节字典[ 小节编号 ];
            for ( int i = 0; i < 小节.音符列表.Count; i++ )
            {
                CC音符 音符 = 小节.音符列表[ i ];
                if ( !音符.已选择 )
                {
                    CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, 音符.轨道编号0至, 音符.位置Grid, 音符.值1至1295 );

                    _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择Undo, _谱面管理.音符选择Redo, l, l ) );

                    音符.拖动选择 = false;
                    音符.已选择 = true;
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器.显示音符属性();

            _主管理器._画布.InvalidateVisual();
        }//选择小节上的所有音符 函数

        public void 搜索音符() => t开始执行搜索音符();

        public void 置换音符() => t开始执行置换音符();


        #region [ 鼠标事件处理相关的函数 ]
        /// <summary>
        /// 画布上鼠标按键放开时的处理。
        /// </summary>
        /// <param name="e"></param>
        internal void OnCanvasMouseUp( MouseButtonEventArgs e ) 
        {
            // 如果是鼠标右键放开的话，就显示选择模式的上下文菜单。
            if ( e.ChangedButton == MouseButton.Right &&
                e.RightButton == MouseButtonState.Released )
            {
                int x坐标 = (int)e.GetPosition( _主管理器._画布 ).X;
                int y坐标 = (int)e.GetPosition( _主管理器._画布 ).Y;
                _主管理器.显示选择模式的上下文菜单( x坐标, y坐标 );
            }

            else if ( e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Released )
            {
                // A left release at exactly the press point counts as a click without dragging;
                // _framePoint was set at the press and may since have been shifted by auto-scroll.
                if ( _framePoint.X == e.GetPosition( _主管理器._画布 ).X &&
                    _framePoint.Y == e.GetPosition( _主管理器._画布 ).Y )
                {
                    // When that click lies in the track whose name is looked up through
                    // ResourceStrings, the selected notes have their 表/里 flag flipped with no
                    // message box.
                    if ( this._谱面管理.返回X坐标点所处的轨道编号( (int)e.GetPosition( _主管理器._画布 ).X ) ==
                        this._谱面管理.获取轨道编号从名称( ResourceStrings.Lookup.DecryptString( 326447455 << 5 ^ 1856384170 ) ) )
                    {
                        this.置换音符表里的编号( false );
                    }
                }
            }
            // Runs after every mouse-up in this mode, whichever button was released.
            _主管理器._属性面板.取消选中项();
        }//OnCanvasMouseUp 函数


        /// <summary>
        /// 画布上鼠标按键按下时的处理。
        /// </summary>
        /// <param name="e"></param>
        internal void OnCanvasMouseDown( MouseButtonEventArgs e ) 
        {
            // 如果有鼠标左键按下，就要检查当前按下左键的地点是否是已选中的音符，是的话就开始执行音符拖动，否则执行获取当前选中的音符范围的处理。
            if ( e.LeftButton == MouseButtonState.Pressed )
            {
                // Hit-tests the press position; only a note that is already selected can start a
                // drag, while empty space or an unselected note starts a rubber-band selection.
                CC音符 音符 = this._谱面管理.获取指定坐标点处的音符( (int)e.GetPosition( _主管理器._画布 ).X, (int)e.GetPosition( _主管理器._画布 ).Y );
                if ( 音符 != null && 音符.已选择 )
                {
                    // 按住Ctrl键再左键点击已选中的音符的情况：
                    //            取消该音符的选中状态，而不要开始拖动该音符。
                    if ( Keyboard.IsKeyDown( Key.LeftCtrl ) || Keyboard.IsKeyDown( Key.RightCtrl ) )
                    {
                        this.取消单个选择( 音符 );
                    }
                    else
                    {
                        this.t开始执行音符范围的拖动( e );
                    }
                }
                else
                {
                    this.t开始执行当前选中的音符范围的处理( e );
                }
            }
        }//OnCanvasMouseDown 函数


        /// <summary>
        /// 画布上鼠标移动时的处理。
        /// </summary>
        /// <param name="e"></param>
        internal void OnCanvasMouseMove( System.Windows.Input.MouseEventArgs e ) 
        {
            // Both flags are checked separately, but a press sets only one of them; while the left
            // button is down the active operation advances by one step per move.
            if ( e.LeftButton == MouseButtonState.Pressed )
            {
                if ( this._需要绘制当前选区 )
                {
                    this.t执行当前选中的音符范围的处理( e );
                }
                if ( this._需要执行小节间音符移动 )
                {
                    this.t执行小节间音符移动( e );
                }
            }
            else
            {
                // The operation is finalised on the first move seen with the button released, so
                // its undo transaction is written then rather than in OnCanvasMouseUp.
                if ( this._需要绘制当前选区 )
                {
                    this.t结束执行当前选中的音符范围的处理( e );
                }
                if ( this._需要执行小节间音符移动 )
                {
                    this.t结束执行音符范围的拖动( e );
                }
            }

            _主管理器._画布.InvalidateVisual();
        }//OnCanvasMouseMove 函数
        #endregion


        #region [ 绘制相关的函数 ]
        /// <summary>
        /// 画布绘制时的处理。
        /// </summary>
        /// <param name="drawingContext"></param>
        internal void OnCanvasRender( DrawingContext drawingContext )
        {
            // 根据当前的选区进行相应的绘制。
            if ( this._需要绘制当前选区 )
            {
                this.绘制当前选区( drawingContext );
            }
        }//OnCanvasRender 函数
        #endregion


        /// <summary>
        /// 用于执行鼠标拖动音符的处理。
        /// <para>这个函数会在鼠标按下左键之后被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t开始执行音符范围的拖动( MouseButtonEventArgs e )
        {
            this._需要执行小节间音符移动 = true;

            // Both points start at the press position, so the first rectangle and the first move
            // delta are zero.
            this._framePoint.X = this.inGridPoint.X = e.GetPosition( this._主管理器._画布 ).X;
            this._framePoint.Y = this.inGridPoint.Y = e.GetPosition( this._主管理器._画布 ).Y;

            // The starting cell goes into iGoffset; later steps subtract it from the cell under
            // the mouse.
            this.iGoffset.X = _谱面管理.返回X坐标点所处的轨道编号( (int)e.GetPosition( this._主管理器._画布 ).X );
            this.iGoffset.Y = _谱面管理.返回Y坐标点所在的网格_引导宽度单位( (int)e.GetPosition( this._主管理器._画布 ).Y );

            // Snapshots each selected note's starting measure, track and grid position; the
            // release step compares against these to decide which notes get a move undo node.
            foreach ( var kvp谱面 in _主管理器.谱面管理.小节字典 )
            {
                CC小节 小节 = kvp谱面.Value;
                for ( int h = 0; h < 小节.音符列表.Count; h++ )
                {
                    var note = 小节.音符列表[ h ];
                    if ( note.已选择 )
                    {
                        note.移动开始时小节编号 = 小节.小节编号0至3599;
                        note.移动开始时轨道编号 = note.轨道编号0至;
                        note.移动开始时小节内网格位置 = note.位置Grid;
                    }
                }
            }
        }//开始执行音符范围的拖动

        /// <summary>
        /// 用于执行鼠标拖动音符的处理。
        /// <para>这个函数会在鼠标移动事件当中被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t执行小节间音符移动( System.Windows.Input.MouseEventArgs e )
        {
            this.inGridPoint.X = e.GetPosition( this._主管理器._画布 ).X;
            this.inGridPoint.Y = e.GetPosition( this._主管理器._画布 ).Y;

            this.t判定垂直滚动条滚动位置前往何处( e );                // 先检查当前的鼠标Y位置，以便执行相应的垂直滚动。

            this.执行鼠标位置偏移量的获取和相应偏移量的移动();
        }//t执行小节间音符移动 函数

        /// <summary>
        /// 用于结束执行鼠标拖动音符的处理。
        /// <para>这个函数会在鼠标放开左键之后被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t结束执行音符范围的拖动( System.Windows.Input.MouseEventArgs e )
        {
            // The flag is cleared first, so no further move steps run even if nothing below
            // changes.
            this._需要执行小节间音符移动 = false;

            this._主管理器.撤销重做管理.t开始事务记录();    // 这里开始事务记录。

            foreach ( var kvp谱面 in _谱面管理.小节字典 )
            {
                for ( int h = 0; h < kvp谱面.Value.音符列表.Count; h++ )
                {
                    CC音符 note = kvp谱面.Value.音符列表[ h ];
                    if ( note.已选择 )
                    {
                        // A note back inside the track area gets its channel from the destination
                        // track, 里 or 表 by 是里面; notes still outside keep their channel and are
                        // deleted by the next 取消所有音符选择.
                        if ( note.边框外通道数 == 0 )
                        {
                            CC轨道 track = _谱面管理.轨道列表[ note.轨道编号0至 ];
                            note.通道编号00至FF = note.是里面 ? track.通道编号_里00至FF : track.通道编号_表00至FF;
                        }
                    }

                    if ( note.已选择 )
                    {
                        // Only notes whose measure, track or grid position differs from the
                        // snapshot get a node; both snapshots carry the same value, so undo and
                        // redo only relocate the note.
                        if ( note.移动开始时小节编号 != kvp谱面.Value.小节编号0至3599 ||
                            note.移动开始时轨道编号 != note.轨道编号0至 ||
                            note.移动开始时小节内网格位置 != note.位置Grid )
                        {
                            int oldMeasureNumber0 = note.移动开始时小节编号;
                            int oldTrack0 = note.移动开始时轨道编号;
                            int oldPosition0 = note.移动开始时小节内网格位置;
                            int value00 = note.值1至1295;

                            int newMeasureNumber0 = kvp谱面.Value.小节编号0至3599;
                            int newTrack0 = note.轨道编号0至;
                            int newPosition0 = note.位置Grid;
                            int value01 = note.值1至1295;

                            CChipPositionUndoRedo l0 = new CChipPositionUndoRedo( oldMeasureNumber0, oldTrack0, oldPosition0, value00 );
                            CChipPositionUndoRedo l1 = new CChipPositionUndoRedo( newMeasureNumber0, newTrack0, newPosition0, value01 );

                            this._主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, this.音符移动Undo, this.音符移动Redo, l0, l1 ) );
                        }
                    }
                }
            }

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
            
            this._主管理器.撤销重做管理.t结束事务记录();   // 这里结束事务记录。

            this._主管理器._画布.InvalidateVisual();
        }//结束执行音符范围的拖动 函数


        /// <summary>
        /// 用于执行当前选中的音符范围的处理。
        /// <para>这个函数会在鼠标按下左键之后被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t开始执行当前选中的音符范围的处理( MouseButtonEventArgs e )
        {
            // Both points start at the press, so the first rectangle has zero size.
            this._需要绘制当前选区 = true;

            this._framePoint.X = this.inGridPoint.X = e.GetPosition( this._主管理器._画布 ).X;
            this._framePoint.Y = this.inGridPoint.Y = e.GetPosition( this._主管理器._画布 ).Y;

            // 没有按住Ctrl键的时候，才会执行清空选区的操作。
            if ( !Keyboard.IsKeyDown( Key.LeftCtrl ) && !Keyboard.IsKeyDown( Key.RightCtrl ) )
            {
                // 这里就是执行清空选区的操作。
                this.取消所有音符选择();
            }

            // Runs at once, so the notes under the press point are marked 拖动选择 before any
            // movement.
            this.执行当前选区内音符的选择();
        }//开始执行当前选中的音符范围的处理

        /// <summary>
        /// 用于执行当前选中的音符范围的处理。
        /// <para>这个函数会在鼠标移动事件当中被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t执行当前选中的音符范围的处理( System.Windows.Input.MouseEventArgs e )
        {
            this.inGridPoint.X = e.GetPosition( this._主管理器._画布 ).X;
            this.inGridPoint.Y = e.GetPosition( this._主管理器._画布 ).Y;

            this.t判定垂直滚动条滚动位置前往何处( e );                // 先检查当前的鼠标Y位置，以便执行相应的垂直滚动。

            this.执行当前选区内音符的选择();
        }//执行当前选中的音符范围的处理 函数

        /// <summary>
        /// 用于结束执行当前选中的音符范围的处理。
        /// <para>这个函数会在鼠标放开左键之后被调用</para>
        /// </summary>
        /// <param name="e"></param>
        private void t结束执行当前选中的音符范围的处理( System.Windows.Input.MouseEventArgs e )
        {
            // Clearing the flag stops the rectangle from being drawn on the next render.
            this._需要绘制当前选区 = false;

            this._主管理器.撤销重做管理.t开始事务记录();    // 这里开始事务记录。

            // Undo nodes are written first, while 拖动选择 and 已选择 still show which notes are newly
            // added; notes already selected, kept by Ctrl, get none.
            foreach ( var kvp小节 in this._谱面管理.小节字典 )
            {
                var measure = kvp小节.Value;
                for ( int h = 0; h < measure.音符列表.Count; h++ )
                {
                    CC音符 note = measure.音符列表[ h ];
                    if ( note.拖动选择 && !note.已选择 )
                    {
                        int measureNumber = measure.小节编号0至3599;
                        int track = note.轨道编号0至;
                        int position = note.位置Grid;
                        int value = note.值1至1295;

                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( measureNumber, track, position, value );
                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择Undo, _谱面管理.音符选择Redo, l, l ) );
                    }
                }
            }

            this._主管理器.撤销重做管理.t结束事务记录();   // 这里结束事务记录。

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();


            bool 有音符被选中 = false;    // 控制当前有没有选中的音符的布尔类型的变量。

            // The temporary 拖动选择 flag is then turned into 已选择; properties are shown only if at
            // least one note was converted.
            foreach ( var kvp小节 in this._谱面管理.小节字典 )
            {
                var measure = kvp小节.Value;
                for ( int h = 0; h < measure.音符列表.Count; h++ )
                {
                    CC音符 note = measure.音符列表[ h ];
                    if ( note.拖动选择 )
                    {
                        note.拖动选择 = false;
                        note.已选择 = true;

                        有音符被选中 = true;
                    }
                }
            }

            if ( 有音符被选中 )
            {
                _主管理器.显示音符属性();
            }

            _主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

            _主管理器._画布.InvalidateVisual();
        }//结束执行当前选中的音符范围的处理 函数


        /// <summary>
        /// Keeps the rubber-band anchor fixed on the chart when the wheel scrolls during a
        /// selection; with no selection in progress it does nothing.
        /// </summary>
        public void 检查鼠标滚轮在纵向的滚动( double 滚动偏移量 )
        {
            if ( !_需要绘制当前选区 )
                return;
            // 根据之后的垂直滚动条可滚动的高度，除以固定的滚动条高度，得出比率，然后是根据这个比率来把垂直滚动条的
            // 当前系数点滚动到适合的位置上。
            double rate = _主管理器._垂直滚动条.ScrollableHeight / _主管理器._滚动条占位符.Height;
            // Example: ScrollableHeight 1000 over a placeholder Height of 500 gives rate 2, so a
            // scroll offset of 40 becomes 20 grid units, converted to pixels and subtracted from
            // the anchor Y.
            _framePoint.Y -= CC小节.位置转换网格到点( 滚动偏移量 / rate );
        }//检查鼠标滚轮在纵向的滚动 函数

        // 如果鼠标点的Y坐标进入了画布上端70像素或下端50像素的缓冲区域，就执行纵向滚动条的自动滚动。
        private void t判定垂直滚动条滚动位置前往何处( System.Windows.Input.MouseEventArgs e )
        {
            // The top 70 pixels and bottom 50 pixels of the canvas scroll the view while dragging;
            // both branches differ only in direction.
            double f = e.GetPosition( _主管理器._画布 ).Y;
            if ( f < 70 )
            {
                // Speed grows with depth into the zone: at f = 30 the step is -(70 - 30) / 4 =
                // -10, while at f = 69 it is -0.25.
                double ty = -(70 - f) / 4;
                double offset1 = _主管理器._垂直滚动条.VerticalOffset;
                double offNx = offset1 + ty;

                double min = 0;
                double max = _主管理器._垂直滚动条.ScrollableHeight;
                // Clamped to the scroll range, so at either end the view stops scrolling.
                if ( offNx < min )
                    offNx = min;
                else if ( offNx > max )
                    offNx = max;


                double rate = _主管理器._垂直滚动条.ScrollableHeight / _主管理器._滚动条占位符.Height;

                _主管理器._垂直滚动条.ScrollToVerticalOffset( offNx );

                // The anchor is shifted by the offset actually applied after clamping, divided by
                // rate and converted to pixels, so it does not move when the view is already at
                // its limit.
                ty = (offNx - offset1) / rate;
                this._framePoint.Y -= CC小节.位置转换网格到点( ty );
            }

            else if ( f > _主管理器._画布.ActualHeight - 50 )
            {
                // Example: with ActualHeight 600 the zone starts above 550, and f = 590 gives (590
                // - 600 + 50) / 4 = 10.
                double ty = (f - _主管理器._画布.ActualHeight + 50) / 4;
                double offset1 = _主管理器._垂直滚动条.VerticalOffset;
                double offNx = offset1 + ty;

                double min = 0;
                double max = _主管理器._垂直滚动条.ScrollableHeight;
                if ( offNx < min )
                    offNx = min;
                else if ( offNx > max )
                    offNx = max;


                double rate = _主管理器._垂直滚动条.ScrollableHeight / _主管理器._滚动条占位符.Height;

                _主管理器._垂直滚动条.ScrollToVerticalOffset( offNx );

                ty = (offNx - offset1) / rate;
                this._framePoint.Y -= CC小节.位置转换网格到点( ty );
            }
        }//t判定垂直滚动条滚动位置前往何处 函数

        private void 执行鼠标位置偏移量的获取和相应偏移量的移动()
        {
            // Converts the current mouse point to a track index and a guide-width grid row, the
            // same units held in iGoffset.
            var pointTheNew = new Point
            {
                X = _谱面管理.返回X坐标点所处的轨道编号( (int)this.inGridPoint.X ),
                Y = _谱面管理.返回Y坐标点所在的网格_引导宽度单位( (int)this.inGridPoint.Y )
            };

            // Example: iGoffset (3, 96) with the mouse now over track 4, row 48 gives a move of
            // (+1, -48).
            var vec = new Point
            {
                X = pointTheNew.X - this.iGoffset.X,
                Y = pointTheNew.Y - this.iGoffset.Y
            };

            if ( vec.X != 0 || vec.Y != 0 )
            {
                // Moved flags are reset so that within this step each selected note is moved at
                // most once.
                foreach ( var kvp谱面 in _谱面管理.小节字典 )
                {
                    kvp谱面.Value.重置小节内所有音符的移动标志();
                }

                for ( int i = 0; i < _谱面管理.小节字典.Count; i++ )
                {
                    CC小节 小节i = _谱面管理.小节字典[ i ];
                    for ( int h = 0; h < 小节i.音符列表.Count; h++ )
                    {
                        CC音符 note = 小节i.音符列表[ h ];
                        if ( note.已选择 &&                         // 肯定是位于选择范围内的音符
                            !note.已移动                    // 还没有被移动的音符
                            )
                        {
                            if ( vec.X != 0 )
                            {
                                this.t执行小节内音符的左右移动( note, (int)vec.X );
                            }

                            if ( vec.Y != 0 )
                            {
                                this.执行小节内音符的上下移动( note, (int)vec.Y, 小节i );

                                // A vertical move can take the note out of this measure's list and
                                // add a copy elsewhere, so scanning restarts from measure 0; the
                                // 已移动 flag on handled notes keeps them from moving again.
                                i = -1;
                                break;  // 根据音符的纵向移动结果放弃此次循环，然后执行下一次主循环。
                            }
                        }
                    }
                }

                // iGoffset advances only when a move happened, so mouse motion inside one cell
                // builds up until a cell boundary is crossed.
                this.iGoffset.X = (int)pointTheNew.X;
                this.iGoffset.Y = (int)pointTheNew.Y;
            }
        }//执行鼠标位置偏移量的获取和相应偏移量的移动 函数


        /// <summary>
        /// 在小节范围内移动音符的方法，主要是执行左右移动处理。
        /// </summary>
        /// <param name="note"></param>
        /// <param name="动量"></param>
        private void t执行小节内音符的左右移动( CC音符 note, int 动量 )
        {
            // Tracks are treated as a line extended past both ends: 边框外通道数 below 0 is a place left
            // of track 0, above 0 a place right of the last track, and 0 means the note sits on
            // 轨道编号0至.
            int trackCount = _谱面管理.轨道列表.Count;
            int newIndex;

            if ( note.边框外通道数 < 0 )
            {
                newIndex = note.边框外通道数 + 动量;
            }
            else if ( note.边框外通道数 > 0 )
            {
                // Example: with 10 tracks, a note at 边框外通道数 2 (virtual index 11) moved by -3 gives
                // newIndex 8, so it returns to track 8 and 边框外通道数 becomes 0.
                newIndex = (trackCount - 1) + note.边框外通道数 + 动量;
            }
            else
            {
                newIndex = note.轨道编号0至 + 动量;
            }

            // Out of range, only 边框外通道数 changes and 轨道编号0至 keeps its last in-range track; with 10
            // tracks newIndex 12 gives 3 and newIndex -2 gives -2.
            if ( newIndex < 0 )
            {
                note.边框外通道数 = newIndex;
            }
            else if ( newIndex >= trackCount )
            {
                note.边框外通道数 = newIndex - (trackCount - 1);
            }
            else
            {
                note.轨道编号0至 = newIndex;
                note.边框外通道数 = 0;
            }

            note.已移动 = true;
            this._主管理器.需要保存 = true;
        }//执行小节内音符的左右移动 函数


        /// <summary>
        /// <para>如果当前位置超出了小节的边界，就根据实际情况移动到相应的小节里。</para>
        /// </summary>
        /// <param name="note">要执行移动的音符对象</param>
        /// <param name="动量">要执行移动的单位个数，即：偏移量</param>
        private void 执行小节内音符的上下移动( CC音符 note, int 动量, CC小节 motherMeasure )
        {
            // The flag is set first, so a note that cannot move past the first measure still
            // counts as handled in this step.
            note.已移动 = true;
            int measurePosition = note.位置Grid + 动量;

            // Walks backward a measure at a time, adding each earlier measure's grid height until
            // the position is no longer negative. Example: position 10 moved by -30 gives -20, and
            // with a previous measure of height 192 the note lands at 172 there.
            if ( measurePosition < 0 )           // 当前音符应当被移动到上一个小节；
            {
                int i小节编号 = motherMeasure.小节编号0至3599;
                CC小节 prevMeasure = null;
                while ( measurePosition < 0 )
                {
                    i小节编号--;
                    prevMeasure = _谱面管理.获取小节( i小节编号 );
                    // With no earlier measure the method returns with the note unchanged and does
                    // not set 需要保存.
                    if ( prevMeasure == null )
                    {
                        return; // 到达第一个小节边界，不执行继续移动操作。
                    }
                    measurePosition += prevMeasure.乘上倍率之后的Grid高度;
                }

                // The note moves as a copy made by 复制自 with the new position, and the original
                // object is removed from its measure.
                CC音符 tempNote = new CC音符();
                tempNote.复制自( note );

                tempNote.位置Grid = measurePosition;
                motherMeasure.音符列表.Remove( note );
                prevMeasure.音符列表.Add( tempNote );
            }
            else if ( measurePosition >= motherMeasure.乘上倍率之后的Grid高度 ) // 当前音符应当被移动到下一个小节；
            {
                int i小节编号 = motherMeasure.小节编号0至3599;
                CC小节 nextMeasure = motherMeasure;
                // Walks forward subtracting each measure's height, creating missing measures in
                // 小节字典 so the note always has a destination. Example: height 192, position 180,
                // move +30 gives 210, which lands at 18 in the next measure.
                while ( measurePosition >= nextMeasure.乘上倍率之后的Grid高度 )
                {
                    measurePosition -= nextMeasure.乘上倍率之后的Grid高度;
                    i小节编号++;
                    nextMeasure = _谱面管理.获取小节( i小节编号 );
                    if ( nextMeasure == null )
                    {
                        nextMeasure = new CC小节( i小节编号 );
                        _谱面管理.小节字典.Add( i小节编号, nextMeasure );
                        
                    }
                }

                CC音符 tempNote = new CC音符();
                tempNote.复制自( note );

                tempNote.位置Grid = measurePosition;
                motherMeasure.音符列表.Remove( note );
                nextMeasure.音符列表.Add( tempNote );
            }
            else                                 // 当前正在遍历的小节范围内执行的移动
            {
                // Still inside the same measure: only the grid position changes.
                note.位置Grid = measurePosition;
            }
            this._主管理器.需要保存 = true;
        }//执行小节内音符的上下移动 函数

        // 把音符从移动后的位置移回移动前的位置
        private void 音符移动Undo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 )
        {
            // Undo treats the after snapshot as the note's current place and the before snapshot
            // as its target.
            int originMeasureNumber = 变更后.小节编号0至;
            int originTrack = 变更后.轨道编号0至;
            int originMeasurePosition = 变更后.位置Grid;

            int futureMeasureNumber = 变更前.小节编号0至;
            int futureTrack = 变更前.轨道编号0至;
            int futureMeasurePosition = 变更前.位置Grid;

            CC小节 originMeasure = _谱面管理.获取小节( originMeasureNumber );
            if ( originMeasure != null )
            {
                for ( int i = 0; i < originMeasure.音符列表.Count; i++ )
                {
                    CC音符 n = originMeasure.音符列表[ i ];
                    // The note is found by being selected at the expected track and grid position;
                    // only the first match moves, and nothing moves if either measure is missing.
                    if ( n.已选择 &&
                        n.位置Grid == originMeasurePosition &&
                        n.轨道编号0至 == originTrack
                        )
                    {
                        // 先从原小节中删除这个音符，再移动到新的小节里。
                        CC小节 futureMeasure = _谱面管理.获取小节( futureMeasureNumber );
                        if ( futureMeasure != null )
                        {
                            originMeasure.音符列表.RemoveAt( i );
                            n.轨道编号0至 = futureTrack;
                            // The channel is recomputed from the target track so it matches the
                            // note's 表/里 flag.
                            n.通道编号00至FF = n.是里面 ? _谱面管理.轨道列表[ futureTrack ].通道编号_里00至FF : _谱面管理.轨道列表[ futureTrack ].通道编号_表00至FF;
                            n.位置Grid = futureMeasurePosition;
                            futureMeasure.音符列表.Add( n );

                            break;
                        }
                    }
                }

                _主管理器._画布.InvalidateVisual();
            }
        }//音符移动Undo 函数

        // 把音符从移动前的位置移到移动后的位置
        private void 音符移动Redo( CChipPositionUndoRedo 变更前, CChipPositionUndoRedo 变更后 )
        {
            // Mirror of 音符移动Undo: the before snapshot is where the note is looked up and the after
            // snapshot is where it goes.
            int originMeasureNumber = 变更前.小节编号0至;
            int originTrack = 变更前.轨道编号0至;
            int originMeasurePosition = 变更前.位置Grid;

            int futureMeasureNumber = 变更后.小节编号0至;
            int futureTrack = 变更后.轨道编号0至;
            int futureMeasurePosition = 变更后.位置Grid;

            CC小节 originMeasure = _谱面管理.获取小节( originMeasureNumber );
            if ( originMeasure != null )
            {
                for ( int i = 0; i < originMeasure.音符列表.Count; i++ )
                {
                    CC音符 n = originMeasure.音符列表[ i ];
                    if ( n.已选择 &&
                        n.位置Grid == originMeasurePosition &&
                        n.轨道编号0至 == originTrack
                        )
                    {
                        // 先从原小节中删除这个音符，再移动到新的小节里。
                        CC小节 futureMeasure = _谱面管理.获取小节( futureMeasureNumber );
                        if ( futureMeasure != null )
                        {
                            originMeasure.音符列表.RemoveAt( i );
                            n.轨道编号0至 = futureTrack;
                            n.通道编号00至FF = n.是里面 ? _谱面管理.轨道列表[ futureTrack ].通道编号_里00至FF : _谱面管理.轨道列表[ futureTrack ].通道编号_表00至FF;
                            n.位置Grid = futureMeasurePosition;
                            futureMeasure.音符列表.Add( n );

                            break;
                        }
                    }
                }

                _主管理器._画布.InvalidateVisual();
            }
        }//音符移动Redo 函数

        /// <summary>
        /// <para>鼠标拖动区块选择器，用于执行区域选择的函数。</para>
        /// <para>用于确定选区的函数，确定选择范围开始选中其中的音符。 打印出选择区的界限后，对各音符对象的 拖动选择 布尔位属性赋值。</para>
        /// <para>这些布尔位属性与 已选择 布尔位属性的区别是：</para>
        /// <para>已选择 布尔位属性的意思是已经选择；而 拖动选择 布尔位属性的意思是正在选择。</para>
        /// <para>在拖动动作结束之后，再把正在拖动选择的音符的  拖动选择 布尔位属性赋值为假，且 已选择 布尔位属性赋值为 真。
        /// </para>
        /// </summary>
        private void 执行当前选区内音符的选择()
        {
            // Normalised pixel rectangle between anchor and current point, whichever corner each
            // one is.
            var selectedRect = new System.Drawing.Rectangle
            {
                X = (int)Math.Min( this._framePoint.X, this.inGridPoint.X ),
                Y = (int)Math.Min( this._framePoint.Y, this.inGridPoint.Y ),
                Width = (int)Math.Abs( this._framePoint.X - this.inGridPoint.X ),
                Height = (int)Math.Abs( this._framePoint.Y - this.inGridPoint.Y )
            };

            // Converted to grid terms: X and Width in track indexes, Y and Height in
            // highest-resolution grid units taken at the rectangle's top and bottom pixels.
            var gridRect = new System.Drawing.Rectangle
            {
                X = this._谱面管理.返回X坐标点所处的轨道编号( selectedRect.X ),
                Y = this._谱面管理.返回Y坐标点所在的网格_最高分辨率( selectedRect.Y ),
                Width = this._谱面管理.返回X坐标点所处的轨道编号( selectedRect.Right ) - this._谱面管理.返回X坐标点所处的轨道编号( selectedRect.X ),
                Height = this._谱面管理.返回Y坐标点所在的网格_最高分辨率( selectedRect.Bottom ) - this._谱面管理.返回Y坐标点所在的网格_最高分辨率( selectedRect.Y )
            };


            // y holds the absolute grid offset of measure i, the sum of the grid heights of
            // measures 0 to i-1, added after each measure.
            int y = 0;
            for ( int i = 0; i < _谱面管理.小节字典.Count; i++ )
            {
                CC小节 小节 = this._谱面管理.小节字典[ i ];
                int h = 小节.乘上倍率之后的Grid高度;
                for ( int j = 0; j < 小节.音符列表.Count; j++ )
                {
                    CC音符 note = 小节.音符列表[ j ];
                    // The track test is inclusive at both ends.
                    if ( note.轨道编号0至 < gridRect.Left || note.轨道编号0至 > gridRect.Right )
                    {
                        // 在选区X轴范围以外的话，就关闭标记着正在选择的布尔位型的属性。
                        note.拖动选择 = false;
                        continue;
                    }
                    int ny = y + note.位置Grid;
                    // A note is kept only if ny is at most gridRect.Top and ny plus the note
                    // height in grid units is at least gridRect.Bottom. Example: Top 500, Bottom
                    // 400, note at 450 with height 8 gives 458 ≥ 400 and 450 ≤ 500, so it is
                    // marked.
                    if ( (ny + CC小节.位置转换点到网格( CC音符.音符高度Dot )) < gridRect.Bottom || gridRect.Top < ny )
                    {
                        // 在选区Y轴范围以外的话，就关闭标记着正在选择的布尔位型的属性。
                        note.拖动选择 = false;
                        continue;
                    }
                    // 如果X轴，Y轴方向都在选区正常范围以内，就打开标记着正在选择的布尔位型的属性。
                    note.拖动选择 = true;
                }
                y += h;
            }
        }//执行当前选区内音符的选择 函数


        /// <summary>
        /// 用于绘制当前选区的函数。
        /// </summary>
        /// <param name="drawingContext"></param>
        public void 绘制当前选区( DrawingContext drawingContext )
        {
            // Math.Abs keeps the width and height non-negative whichever way the mouse was
            // dragged.
            var selectedRect = new Rect(
                Math.Min( this._framePoint.X, this.inGridPoint.X ),
                Math.Min( this._framePoint.Y, this.inGridPoint.Y ),
                Math.Abs( this._framePoint.X - this.inGridPoint.X ),
                Math.Abs( this._framePoint.Y - this.inGridPoint.Y )
            );

            if ( selectedRect.Width < 0 )
            {
                selectedRect.X = this._framePoint.X;
                selectedRect.Width = this._framePoint.X - selectedRect.X;
            }
            if ( selectedRect.Height < 0 )
            {
                selectedRect.Y = this._framePoint.Y;
                selectedRect.Height = this._framePoint.Y - selectedRect.Y;
            }

            // A zero width or height, as after a plain click, draws nothing.
            if ( selectedRect.Width > 0 && selectedRect.Height > 0 )
            {
                // Fill alpha is 80 of 255 so the notes show through, and the outline is drawn as a
                // separate 1-pixel border.
                var fillBrush = new SolidColorBrush( Color.FromArgb( 80, 55, 55, 255 ) );
                var borderPen = new Pen( Brushes.LightBlue, 1 );

                drawingContext.DrawRectangle( fillBrush, null, selectedRect );
                drawingContext.DrawRectangle( null, borderPen, selectedRect );
            }
        }//绘制当前选区 函数


        /// <summary>
        /// Changes each selected note whose value equals oldId into newId in one transaction; each
        /// node stores before and after snapshots that differ only in value.
        /// </summary>
        private void 音符按十六进制编号执行置换的处理( int oldId, int newId )
        {
            // Negative ids are rejected with an error box before any transaction is opened.
            if ( oldId < 0 || newId < 0 )
            {
                MessageBox.Show( ResourceStrings.Lookup.DecryptString( 1840435709 ^ 1840437725 ), ResourceStrings.Lookup.DecryptString( unchecked(-268757901 + 68058089) ^ -200697758 ), MessageBoxButton.OK, MessageBoxImage.Error );
                return;
            }

            int count = 0;

            _主管理器.撤销重做管理.t开始事务记录();

            foreach ( var kvp小节 in _主管理器.谱面管理.小节字典 )
            {
                CC小节 小节 = kvp小节.Value;
                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 note = 小节.音符列表[ i ];
                    if ( note.已选择 && note.值1至1295 == oldId )
                    {
                        CChipPositionUndoRedo 变更前 = new CChipPositionUndoRedo( 小节.小节编号0至3599, note.轨道编号0至, note.位置Grid, note.值1至1295 );
                        CChipPositionUndoRedo 变更后 = new CChipPositionUndoRedo( 小节.小节编号0至3599, note.轨道编号0至, note.位置Grid, newId );

                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符编号置换Undo, _谱面管理.音符编号置换Redo, 变更前, 变更后 ) );

                        note.值1至1295 = newId;

                        count++;
                    }
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            // 需要保存 and a redraw happen only when something changed, otherwise an information box
            // reports zero; the transaction is closed either way.
            if ( count > 0 )
            {
                this._主管理器.需要保存 = true;
                this._主管理器._画布.InvalidateVisual();
                MessageBox.Show( $"共计执行了 {count}个音符的编号置换。", "处理完成", MessageBoxButton.OK, MessageBoxImage.Information );
            }
            else
            {
                MessageBox.Show( $"出现了异常情况：\n(原)共计未执行 0个音符的编号置换。", "处理出错", MessageBoxButton.OK, MessageBoxImage.Information );
            }
        }//音符按十六进制编号执行置换的处理 函数


        /// <summary>
        /// 在选择范围内的音符当中，凡是 表音符 的，都改为  里音符；凡是 里音符 的，都改为 表音符。
        /// </summary>
        private void 把选中的音符进行表里的反转() => this.置换音符表里的编号( true );


        /// <summary>
        /// <para>置换 选中的音符 的表里分配编号处理</para>
        /// </summary>
        /// <param name="displayMsgBoxAfterComplete">
        /// <para>true: 执行完成处理后，执行弹窗显示处理结果。</para>
        /// <para>false:  执行完成处理后，不执行弹窗显示处理结果。</para>
        /// </param>
        private void 置换音符表里的编号( bool displayMsgBoxAfterComplete )
        {
            // Flips 表/里 for each selected note: a 里 note gets its track's 表 channel and the
            // reverse, so channel and flag stay consistent; the undo node uses the same snapshot
            // for before and after.
            int count = 0;

            this._主管理器.撤销重做管理.t开始事务记录();

            foreach ( var kvp小节 in _主管理器.谱面管理.小节字典 )
            {
                CC小节 小节 = kvp小节.Value;
                for ( int i = 0; i < 小节.音符列表.Count; i++ )
                {
                    CC音符 note = 小节.音符列表[ i ];
                    if ( note.已选择 )
                    {
                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, note.轨道编号0至, note.位置Grid, note.值1至1295 );
                        _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符表里反转Undo, _谱面管理.音符表里反转Redo, l, l ) );

                        if ( note.是里面 )
                        {
                            note.通道编号00至FF = _主管理器.谱面管理.轨道列表[ note.轨道编号0至 ].通道编号_表00至FF;
                            note.是里面 = false;
                        }
                        else
                        {
                            note.通道编号00至FF = _主管理器.谱面管理.轨道列表[ note.轨道编号0至 ].通道编号_里00至FF;
                            note.是里面 = true;
                        }

                        count++;
                    }
                }
            }

            _主管理器.撤销重做管理.t结束事务记录();

            _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

            // Nothing is reported when no note was selected, and with displayMsgBoxAfterComplete
            // false, as in the canvas click, the flip is silent.
            if ( count > 0 )
            {
                this._主管理器.需要保存 = true;
                this._主管理器._画布.InvalidateVisual();
                if ( displayMsgBoxAfterComplete )
                {
                    MessageBox.Show( $"共计置换了 {count}个音符的表里反转设置。", "处理完成", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }//置换音符表里的编号 函数

        /// <summary>
        /// 一个用于开始执行音符搜索的函数。
        /// </summary>
        private void t开始执行搜索音符()
        {
            var dialog = new C搜索对话框();

            // The track list is built from the track names in index order, so list position i
            // stands for track i in 轨道是否为搜索目标.
            if ( !dialog.是否已生成轨道列表详情 )
            {
                int trackCount = _主管理器.谱面管理.轨道列表.Count;
                string[] t = new string[ trackCount ];
                for ( int i = 0; i < trackCount; i++ )
                {
                    t[ i ] = _主管理器.谱面管理.轨道列表[ i ].轨道名称;
                }

                dialog.生成轨道列表详情( t );
            }


            if ( dialog.ShowDialog() == true )
            {
                // Unchecked ranges default to values 0 to 1295 and measures 0 to 获取最大小节编号().
                int minID = dialog.是否选中音符范围指定复选框 ? dialog.音符范围开始编号 : 0;
                int maxID = dialog.是否选中音符范围指定复选框 ? dialog.音符范围结束编号 : 1295;

                // With the range box checked, two negative bounds fall back to the full range,
                // while a single negative bound makes the next check return before any transaction
                // opens.
                if ( dialog.是否选中音符范围指定复选框 && minID < 0 && maxID < 0 )
                {
                    minID = 0;
                    maxID = 1295;
                }

                int minM = dialog.是否选中小节范围指定复选框 ? dialog.小节范围开始编号 : 0;
                int maxM = dialog.是否选中小节范围指定复选框 ? dialog.小节范围结束编号 : _主管理器.谱面管理.获取最大小节编号();

                if ( dialog.是否选中小节范围指定复选框 && minM < 0 && maxM < 0 )
                {
                    minM = 0;
                    maxM = _主管理器.谱面管理.获取最大小节编号();
                }

                if ( minM < 0 || maxM < 0 || minID < 0 || maxID < 0 )
                {
                    return;
                }

                this._主管理器.撤销重做管理.t开始事务记录();

                int count = 0;
                // Bounds are inclusive and missing measure numbers are skipped; minM 2 and maxM 4
                // visit measures 2, 3 and 4.
                for ( int m = minM; m <= maxM; m++ )
                {
                    CC小节 小节 = _主管理器.谱面管理.获取小节( m );
                    if ( 小节 == null )
                        continue;

                    for ( int i = 0; i < 小节.音符列表.Count; i++ )
                    {
                        CC音符 note = 小节.音符列表[ i ];

                        if ( dialog.是否选中轨道指定复选框 && !dialog.轨道是否为搜索目标( note.轨道编号0至 ) )
                            continue;

                        if ( note.值1至1295 < minID || note.值1至1295 > maxID )
                            continue;

                        // A note passes if the 表 box is ticked and the note is not 里, or the 里 box
                        // is ticked and it is 里; with neither box ticked nothing matches.
                        if ( !( dialog.是否选中表音符复选框 && !note.是里面 || dialog.是否选中里音符复选框 && note.是里面 ) )
                            continue;

                        CChipPositionUndoRedo l = new CChipPositionUndoRedo( 小节.小节编号0至3599, note.轨道编号0至, note.位置Grid, note.值1至1295 );
                        // Matches are added to the current selection. Notes that were already
                        // selected get no undo node, so undoing the search keeps them selected.
                        if ( !note.已选择 )
                            _主管理器.撤销重做管理.t添加节点( new CUndoRedoCell<CChipPositionUndoRedo>( null, _谱面管理.音符选择Undo, _谱面管理.音符选择Redo, l, l ) );

                        note.已选择 = true;
                        // count includes matches that were already selected, so the message
                        // reports all matches, not only newly added ones.
                        count++;
                    }
                }

                this._主管理器.撤销重做管理.t结束事务记录();

                _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();

                this._主管理器._画布.InvalidateVisual();

                if ( count > 0 )
                {
                    this._主管理器._主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();
                    MessageBox.Show( $"{count}{ResourceStrings.Lookup.DecryptString( -21037844 ^ -21039982 )}", ResourceStrings.Lookup.DecryptString( 1031075205 ^ -1892209546 ^ -1304178329 ), MessageBoxButton.OK, MessageBoxImage.Information );
                }
                else
                {
                    MessageBox.Show( $"当前范围内无任何符合条件的音符", ResourceStrings.Lookup.DecryptString( 510230334 ^ 510228394 ), MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }//t开始执行搜索音符 函数

        private void t开始执行置换音符()
        {
            var dialog = new C置换对话框();
            bool willReleaseAllSelected = false;    // 原本没有选中的音符时先全选，对话框被取消时再取消全部选择。
            // 选择所有音符 records its own undo transaction here, before the dialog opens.
            if ( !_主管理器.谱面管理.有选中的音符() )
            {
                选择所有音符();
                willReleaseAllSelected = true;
            }

            int oldValue = -1;
            bool locked = true;

            // Checks whether all selected notes share one value; the first differing value stops
            // both loops. Example: values 5, 5, 5 leave locked true with oldValue 5, which
            // pre-fills 原编号, while values 5 and 7 leave that field untouched.
            foreach ( var kvp小节 in _主管理器.谱面管理.小节字典 )
            {
                var measure = kvp小节.Value;
                foreach ( CC音符 note in measure.音符列表 )
                {
                    if ( note.已选择 )
                    {
                        if ( oldValue < 0 )
                        {
                            oldValue = note.值1至1295;
                        }
                        else if ( oldValue != note.值1至1295 )
                        {
                            locked = false;
                            break;
                        }
                    }
                }

                if ( !locked )
                {
                    break;
                }
            }

            // If no note is selected at all, oldValue stays -1 and locked stays true, so -1 is
            // written.
            if ( locked )
            {
                dialog.原编号 = oldValue;
            }

            // OK with neither radio option set changes nothing.
            if ( dialog.ShowDialog() == true )
            {
                if ( dialog.是否选中表里反转单选框 )
                {
                    this.把选中的音符进行表里的反转();
                }
                else if ( dialog.是否选中简单置换单选框 )
                {
                    this.音符按十六进制编号执行置换的处理( dialog.原编号, dialog.目标编号 );
                }
            }
            else if ( willReleaseAllSelected )
            {
                // Cancelling after the automatic select-all runs 取消所有音符选择, which records a second
                // transaction rather than undoing the first.
                this.取消所有音符选择();
            }
        }//t开始执行置换音符 函数
    }
}

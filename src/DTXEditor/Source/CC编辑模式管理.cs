/*
 * Handles note-mode mouse input on the editing canvas. Mouse moves go through UpdateSelection,
 * which turns the pointer into a lane index, a grid position and a cursor rectangle kept in
 * fields. OnRender and HandleMouseDown then read that state, so a click acts on whatever the last
 * move recorded. A click in the strip above the lanes changes the lane's assigned number and
 * records it for undo/redo. A click lower down places, replaces or deletes a note, or opens the
 * BPM dialog. The public t配置 methods place BPM, Beat and HH notes directly, and they overwrite the
 * same pointer fields.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DTXEditor.Source.UndoRedo;

namespace DTXEditor.Source
{
    /// <summary>
    ///     CC编辑模式管理：处理编辑区的鼠标操作、鼠标指针处音符的预览绘制，以及音符的配置与删除
    /// </summary>
    public class CC编辑模式管理
    {
        #region [变量]
        private C主管理器 _主管理器;
        private CC谱面管理 _谱面管理;
        /// <summary>
        /// Lane under the pointer as returned by 返回X坐标点所处的轨道编号; -1 means beside every lane and
        /// makes rendering and clicks skip the lane.
        /// </summary>
        private int n鼠标指针所处的轨道Index;
        /// <summary>
        /// Grid position of the pointer from the start of the chart, in the unit used by 谱面管理's
        /// grid methods; it is also the position passed when placing or deleting notes.
        /// </summary>
        private int n鼠标指针所处的网格_引导宽度单位;

        /// <summary>
        /// Cursor cell in canvas coordinates; a zero width or height means no cell and disables
        /// both drawing and placement.
        /// </summary>
        private Rect _显示音符虚线边框 = new Rect(0, 0, 0, 0);
        #endregion

        #region [构造函数]
        public CC编辑模式管理(C主管理器 主管理器)
        {
            _主管理器 = 主管理器;
            _谱面管理 = 主管理器.谱面管理;
        }
        #endregion

        #region [GUI,事件处理]
        internal void HandleMouseDown(MouseButtonEventArgs e)
        {
            // Clicks within 10 dots below the assignment strip count as strip clicks, matching the
            // threshold UpdateSelection uses to clear the cursor.
            if(e.GetPosition(_主管理器._画布).Y < (CC谱面管理.轨道分配音符显示高度点 + 10))
            {
                // 鼠标指针不在任何轨道上
                if(n鼠标指针所处的轨道Index == -1)
                {
                    return;
                }

                CC轨道 轨道 = _谱面管理.轨道列表[n鼠标指针所处的轨道Index];

                // 节奏(Beat)音轨不分配音符
                if(轨道.轨道类型 == CC轨道.E轨道类型.BEAT)
                {
                    return;
                }

                // Without Ctrl the 表 assignment is edited; with Ctrl the 里 assignment is edited
                // through an identical branch.
                if(Keyboard.IsKeyDown(Key.LeftCtrl) == false &&
                    Keyboard.IsKeyDown(Key.RightCtrl) == false)
                {
                    // 左键时分配当前选中的编号，否则解除分配
                    int WAV序号 = (e.ChangedButton == MouseButton.Left) &&
                            (e.LeftButton == MouseButtonState.Released) ?
                            _主管理器.当前选中的WAV_BMP_AVI列表行编号0至1294 : 0;

                    // Equal values record nothing, so repeated clicks add no undo entries and do
                    // not mark the chart as needing to be saved.
                    if(WAV序号 != 轨道.轨道分配音符_表0或1至1295)
                    {
                        // The before/after snapshots carry the lane and the 表/里 flag, so
                        // UndoLaneAssignment and RedoLaneAssignment know which field to write.
                        CLaneUndoRedo before = new CLaneUndoRedo(轨道, 轨道.轨道分配音符_表0或1至1295, false);
                        CLaneUndoRedo after = new CLaneUndoRedo(轨道, WAV序号, false);
                        _主管理器.撤销重做管理.t添加节点(new CUndoRedoCell<CLaneUndoRedo>(null, UndoLaneAssignment, RedoLaneAssignment, before, after));
                        // The node is added before the field changes; the undo/redo buttons are
                        // refreshed so they reflect the new history entry.
                        _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
                        轨道.轨道分配音符_表0或1至1295 = WAV序号;
                        _主管理器.需要保存 = true;
                    }
                }
                else
                {
                    // 左键时分配当前选中的编号，否则解除分配
                    int WAV序号 = (e.ChangedButton == MouseButton.Left) &&
                            (e.LeftButton == MouseButtonState.Released) ?
                            _主管理器.当前选中的WAV_BMP_AVI列表行编号0至1294 : 0;

                    if(WAV序号 != 轨道.轨道分配音符_里0或1至1295)
                    {
                        CLaneUndoRedo before = new CLaneUndoRedo(轨道, 轨道.轨道分配音符_里0或1至1295, true);
                        CLaneUndoRedo after = new CLaneUndoRedo(轨道, WAV序号, true);
                        _主管理器.撤销重做管理.t添加节点(new CUndoRedoCell<CLaneUndoRedo>(null, UndoLaneAssignment, RedoLaneAssignment, before, after));
                        _主管理器._主窗体.t设置UndoRedo的GUI启用禁用状态();
                        轨道.轨道分配音符_里0或1至1295 = WAV序号;
                        _主管理器.需要保存 = true;
                    }
                }
            }
            else
            {
                _向同一音轨贴附新的游标(e);
            }

            // The canvas is redrawn after every click, whichever branch ran, so the strip and the
            // cursor are repainted.
            _主管理器._画布.InvalidateVisual();
        }

        /// <summary>
        /// Zeroing the rectangle makes OnRender draw nothing and makes a following click a no-op
        /// until the next mouse move.
        /// </summary>
        internal void ClearSelection(EventArgs e)
        {
            _显示音符虚线边框.X = 0;
            _显示音符虚线边框.Y = 0;
            _显示音符虚线边框.Width = 0;
            _显示音符虚线边框.Height = 0;

            _主管理器._画布.InvalidateVisual();
        }

        internal void UpdateSelection(System.Windows.Input.MouseEventArgs e)
        {
            #region 获得当前音符光标围住的长方形大小
            Point p = e.GetPosition(_主管理器._画布);
            // A copy of the previous rectangle, compared below to decide whether a redraw is
            // needed.
            Rect joRect = new Rect( _显示音符虚线边框.Location, _显示音符虚线边框.Size );
            n鼠标指针所处的轨道Index = _谱面管理.返回X坐标点所处的轨道编号((int) p.X);
            n鼠标指针所处的网格_引导宽度单位 = _谱面管理.返回Y坐标点所在的网格_引导宽度单位((int) p.Y);

            bool b轨道已校正 = false;

            // In the strip region there is no note cell, so the cursor is cleared; the lane index
            // is still stored for strip clicks.
            if((int) p.Y < (CC谱面管理.轨道分配音符显示高度点 + 10))
            {
                _显示音符虚线边框 = new Rect(0, 0, 0, 0);
            }
            else
            {
                int lane = n鼠标指针所处的轨道Index;
                // Left of every lane the rectangle is clamped to lane 0 so it stays well formed,
                // but the stored index stays -1, so it is neither drawn nor used.
                if(lane < 0)
                {
                    // 校正音符光标位置
                    b轨道已校正 = true;
                    lane = 0;
                }

                int X = _谱面管理.返回轨道左端X坐标点(lane);
                // The rectangle ends at the grid line's Y and extends one note height upward; if
                // the grid maps to y=500 and 音符高度Dot is h, the cell spans y=500−h to 500.
                int Y = _谱面管理.从谱面开头网格位置返回绘图区域内Y坐标点(n鼠标指针所处的网格_引导宽度单位, _主管理器._画布.RenderSize) - CC音符.音符高度Dot;
                int width = _谱面管理.轨道列表[lane].宽度点;
                int height = CC音符.音符高度Dot;

                _显示音符虚线边框 = new Rect(X, Y, width, height);
            }
            #endregion

            #region 比较发生了变化就重绘
            // 在相同音符上，不更新显示
            if(joRect.Equals(_显示音符虚线边框) == false && b轨道已校正 == false)
            {
                _主管理器._画布.InvalidateVisual();
            }
            #endregion
        }

        internal void OnRender(DrawingContext dc)
        {
            _编辑区绘图音符模式了(dc);
        }
        #endregion

        #region [类内部函数]
        private bool _获得框线内所有音符(int gridnum1, int lane1, int gridnum2, int lane2)
        {
            return true;
        }

        /// <summary>
        /// 绘制鼠标指针所处位置的音符及其边框
        /// </summary>
        /// <param name="dc"></param>
        private void _编辑区绘图音符模式了(DrawingContext dc)
        {
            // The cell is drawn only when UpdateSelection left a non-empty rectangle and a real
            // lane.
            if((_显示音符虚线边框.Width > 0) && (_显示音符虚线边框.Height > 0))
            {
                if(n鼠标指针所处的轨道Index != -1)
                {
                    CC轨道 轨道 = _谱面管理.轨道列表[n鼠标指针所处的轨道Index];
                    // Ctrl键
                    bool bPressCtrl = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));

                    int n音符位置 = -1;

                    // On BPM lanes the preview gets -1 instead of a number; BEAT lanes return
                    // before anything, including the border, is drawn.
                    switch(轨道.轨道类型)
                    {
                        case CC轨道.E轨道类型.BPM:
                            {
                                n音符位置 = -1;
                            }
                            break;
                        case CC轨道.E轨道类型.BEAT:
                            {
                                return;
                            }
                        default:
                            {
                                n音符位置 = _主管理器.当前选中的WAV_BMP_AVI列表行编号0至1294;
                            }

                            // 未按Shift键时，优先使用轨道已分配的音符
                            if(Keyboard.IsKeyDown(Key.LeftShift) == false &&
                                Keyboard.IsKeyDown(Key.RightShift) == false)
                            {
                                int i = bPressCtrl ? 轨道.轨道分配音符_里0或1至1295 : 轨道.轨道分配音符_表0或1至1295;

                                if(i != 0)
                                {
                                    n音符位置 = i;
                                }
                            }
                            break;
                    }

                    // Ctrl selects the 里 drawing style, matching the Ctrl rule used when the note
                    // is placed.
                    if (!bPressCtrl) {
						CC音符.绘制表音符(dc,
										 _显示音符虚线边框
										 , n音符位置
										 , 轨道.背景颜色
										 , 轨道.轨道类型
										 );
					} else {
						CC音符.绘制里音符(dc,
										 _显示音符虚线边框
										 , n音符位置
										 , 轨道.背景颜色
										 , 轨道.轨道类型
										 );
					}

                    // 描绘音符的边框
                    CC音符.绘制音符边框(dc, _显示音符虚线边框);
                }
            }
        }

        private void _向同一音轨贴附新的游标(MouseButtonEventArgs e)
        {
            #region
            // A zero-size rectangle means the pointer was not over a cell, and lane -1 that it is
            // beside every lane (the rectangle is then clamped to lane 0 but not drawn), so the
            // click does nothing.
            if(_显示音符虚线边框.Width > 0 && _显示音符虚线边框.Height > 0 && n鼠标指针所处的轨道Index != -1)
            {
                // Placement happens only when the left button has changed and already reads as
                // released.
                if(e.ChangedButton == MouseButton.Left &&
                    e.LeftButton == MouseButtonState.Released)
                {
                    bool bPress = Keyboard.IsKeyDown(Key.RightCtrl) ||
                            Keyboard.IsKeyDown(Key.LeftCtrl);
                    bool bPressShift = (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift));

                    CC轨道 轨道 = _谱面管理.轨道列表[n鼠标指针所处的轨道Index];

                    int WAV序号;

                    // Ctrl chooses which lane assignment becomes the default number, the same
                    // choice used by the preview.
                    if(bPress)
                    {
                        WAV序号 = 轨道.轨道分配音符_里0或1至1295;
                    }
                    else
                    {
                        WAV序号 = 轨道.轨道分配音符_表0或1至1295;
                    }

                    switch(轨道.轨道类型)
                    {
                        case CC轨道.E轨道类型.BPM:
                            {
                                // The dialog is seeded with the BPM, measure length and base beat
                                // in effect at the top of the clicked grid, and it limits input to
                                // 0.1–1000.
                                CBPMInputDialog BPM对话框 = new CBPMInputDialog(
                                    _谱面管理.获取网格顶部BPM(n鼠标指针所处的网格_引导宽度单位),
                                    0.1m,
                                    1000m, ResourceStrings.Lookup.DecryptString(1838),
                                    _谱面管理.获取网格顶部小节长度(n鼠标指针所处的网格_引导宽度单位),
                                    _谱面管理.获取网格顶部基础节拍(n鼠标指针所处的网格_引导宽度单位)
                                    );
                                Point SourceP = e.GetPosition(_主管理器._画布);
                                // The click point is converted to window coordinates and offset by
                                // the window's screen position, so the dialog opens near the
                                // pointer, 80 units higher.
                                Point targetP = _主管理器._画布.TransformToAncestor(_主管理器._主窗体).Transform(SourceP);
                                double ow = _主管理器._主窗体.Left;
                                double oh = _主管理器._主窗体.Top;
                                BPM对话框.Left = ow + targetP.X;
                                BPM对话框.Top = oh + targetP.Y - 80;
                                BPM对话框.Owner = _主管理器._主窗体;

                                if(BPM对话框.ShowDialog() != true)
								{
									return;			//BPM输入界面选择了取消
								} else {
									//是敲击了确定按钮的处理
									float bp = (float) BPM对话框.BPM値;

									// The BPM note is placed first, and then the measure
									// containing the grid is resized. 分音符数/4 is the length passed
									// on; for example 3 gives 0.75 and 4 gives 1.0.
									t配置BPM音符(n鼠标指针所处的网格_引导宽度单位, bp);

									CC小节 小节 = _谱面管理.获取网格顶部小节(n鼠标指针所处的网格_引导宽度单位);
									_主管理器.变更小节长度(小节.小节编号0至3599, BPM对话框.分音符数 / 4f
										, BPM对话框.是否变更后续小节
										, BPM对话框.基础节拍);
								}
                            }
                            break;
                        case CC轨道.E轨道类型.BEAT:
                            {
                                return;
                            }
                        default:
                            {
                                // When the lane has no assignment or Shift is held, the selected
                                // list row is placed, matching what the preview showed.
                                if(WAV序号 == 0 | bPressShift)
                                {
                                    WAV序号 = _主管理器.当前选中的WAV_BMP_AVI列表行编号0至1294;
                                }

                                // The Ctrl state is passed as the last argument, the same slot
                                // that the t配置 methods fill with 是否反面.
                                _谱面管理.配置或置换音符(n鼠标指针所处的轨道Index,
                                                               n鼠标指针所处的网格_引导宽度单位,
                                                               WAV序号,
                                                               0f,
                                                               bPress);
                            }
                            break;
                    }
                }

                // 音符删除处理
                if(e.ChangedButton == MouseButton.Right &&
                    e.RightButton == MouseButtonState.Released)
                {
                    _谱面管理.删除音符(n鼠标指针所处的轨道Index,
                                             n鼠标指针所处的网格_引导宽度单位);
                }
            }
            #endregion
        }

        /// <summary>
        /// Reuses the key of an existing BPM字典 entry whose value is exactly equal; otherwise it
        /// adds the value under the lowest free key from 1 to 1295. If every key is taken, -1 is
        /// placed.
        /// </summary>
        public void t配置BPM音符(int n当前音符光标距谱面开头网格位置, float BPM)
        {
            int 配置值 = -1;
            // 检查BPM字典中是否已经配置了该BPM
            foreach(var kvp in _谱面管理.BPM字典 )
            {
                if( kvp.Value == BPM)
                {
                    配置值 = kvp.Key;
                    break;
                }
	        }
            // 查到未被占用的编号，添加一个BPM定义
            if( 配置值 == -1)
            {
                for (int i = 1; i < 1296 ; i++)
                {
                    if(_谱面管理.BPM字典.ContainsKey( i ) == false)
                    {
                        // 未被占用
                        _谱面管理.BPM字典.Add(i, BPM);
                        配置值 = i;
                        break;
                    }
                }
            }

            // The note goes on the lane found by name through a resource string, and the pointer
            // lane and grid fields are overwritten with it until the next mouse move.
            n鼠标指针所处的轨道Index = _谱面管理.获取轨道编号从名称(ResourceStrings.Lookup.DecryptString(1856));
            n鼠标指针所处的网格_引导宽度单位 = n当前音符光标距谱面开头网格位置;
            _谱面管理.配置或置换音符(n鼠标指针所处的轨道Index,
                                            n鼠标指针所处的网格_引导宽度单位,
                                            配置值,
                                            BPM,
                                            false
                                            );
        }

        /// <summary>
        /// Places the given number and beat time at the grid position on a lane found by name,
        /// overwriting the pointer fields as t配置BPM音符 does.
        /// </summary>
        public void t配置Beat音符(int n当前音符光标距谱面开头网格位置, int index, float fBeatTime, bool 是否反面)
        {
            n鼠标指针所处的轨道Index = _谱面管理.获取轨道编号从名称(ResourceStrings.Lookup.DecryptString(1866));
            n鼠标指针所处的网格_引导宽度单位 = n当前音符光标距谱面开头网格位置;
            _谱面管理.配置或置换音符(n鼠标指针所处的轨道Index,
                                            n鼠标指针所处的网格_引导宽度单位,
                                            index,
                                            fBeatTime,
                                            是否反面
                                            );
        }

        /// <summary>
        /// Same as t配置Beat音符 but with a time value of 0, on another lane found by name.
        /// </summary>
        public void t配置HH音符(int n当前音符光标距谱面开头网格位置, int index, bool 是否反面)
        {
            n鼠标指针所处的轨道Index = _谱面管理.获取轨道编号从名称(ResourceStrings.Lookup.DecryptString(1878));
            n鼠标指针所处的网格_引导宽度单位 = n当前音符光标距谱面开头网格位置;
            _谱面管理.配置或置换音符(n鼠标指针所处的轨道Index,
                                            n鼠标指针所处的网格_引导宽度单位,
                                            index,
                                            0f,
                                            是否反面
                                            );
        }

        /// <summary>
        /// Both callbacks use before's lane and 是否反面 to pick the 表 or 里 field; redo writes after's
        /// number, and the canvas is redrawn to show it.
        /// </summary>
        private void RedoLaneAssignment(CLaneUndoRedo before, CLaneUndoRedo after)
        {
            if( before.是否反面 == false )
            {
                before.轨道.轨道分配音符_表0或1至1295 = after.编号0或1至1295;
            }
            else
            {
                before.轨道.轨道分配音符_里0或1至1295 = after.编号0或1至1295;
            }

            _主管理器._画布.InvalidateVisual();
        }

        /// <summary>
        /// Restores the number captured in before into the field selected by before.是否反面.
        /// </summary>
        private void UndoLaneAssignment(CLaneUndoRedo before, CLaneUndoRedo after)
        {
            if (before.是否反面 == false)
            {
                before.轨道.轨道分配音符_表0或1至1295 = before.编号0或1至1295;
            }
            else
            {
                before.轨道.轨道分配音符_里0或1至1295 = before.编号0或1至1295;
            }

            _主管理器._画布.InvalidateVisual();
        }
        #endregion
    }
}

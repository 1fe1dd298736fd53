/*
 * Context-menu control for the score canvas whose handlers pass cut, copy, paste, delete,
 * selection and measure edits on to the main window's 主管理器. Most handlers first read the mouse
 * position that 主管理器 stored when the menu was opened. They map its X to a track number and its Y
 * to a grid position, and then to the measure at the top of that grid, and return quietly when a
 * lookup fails. SetMainWindow must run before any menu item is clicked, because every handler
 * dereferences mainWindow. Selection handlers switch the editor out of 编辑模式 before selecting.
 */
using System.Windows;
using System.Windows.Controls;

namespace DTXEditor.Source.CustomControl
{
    public partial class ScoreContextMenu : UserControl
    {
        /// <summary>
        /// Set only through SetMainWindow and null until then, so a click before that call throws
        /// NullReferenceException.
        /// </summary>
        private MainWindow mainWindow;

        public ScoreContextMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置主窗口引用，方便菜单操作
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        // 剪切
        private void 剪切Manual(object sender, RoutedEventArgs e)
        {
            // Cut acts on the current selection regardless of where the menu was opened.
            mainWindow.主管理器.谱面_剪切();
        }
        // 复制
        private void 复制Manual(object sender, RoutedEventArgs e)
        {
            // Copy, like cut and delete, ignores the stored mouse position and works on whatever
            // the current selection holds.
            mainWindow.主管理器.谱面_复制();
        }
        // 粘贴
        private void 粘贴Manual(object sender, RoutedEventArgs e)
        {
            // 获取选择模式时打开右键菜单时的鼠标位置 以此为粘贴开始位置
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            // The cast truncates toward zero, so a stored Y of 240.9 becomes 240 before it is
            // mapped to the grid.
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);

            var canvasSize = new System.Windows.Size(
                mainWindow.主管理器._画布.ActualWidth,
                mainWindow.主管理器._画布.ActualHeight
            );
            // The position is checked against the canvas's ActualWidth and ActualHeight. For an
            // 800 by 600 canvas, a stored point of (-3, 120) or (400, 650) falls outside, and the
            // grid position computed above goes unused.
            if (mouseScreenPosition.X < 0 || mouseScreenPosition.Y < 0 ||
                mouseScreenPosition.X > canvasSize.Width || mouseScreenPosition.Y > canvasSize.Height)
            {
                mainWindow.主管理器.谱面_粘贴(mainWindow.主管理器.谱面管理.当前乐谱下边开头的位置Grid);//不在画布范围内，粘贴到画布底部
            }
            else
            {
                mainWindow.主管理器.谱面_粘贴(gridPositionY);//在画布范围内，粘贴到鼠标位置
            }
        }
        // 删除
        private void 删除Manual(object sender, RoutedEventArgs e)
        {
            mainWindow.主管理器.谱面_删除();
        }
        // 全选
        private void 全选Manual(object sender, RoutedEventArgs e)
        {
            // Only 编辑模式 triggers the switch; any other mode is left as it is before every note is
            // selected.
            if (mainWindow.主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
            {
                mainWindow.选择模式();//切换到选择模式
            }
            mainWindow.主管理器.选择模式管理.选择所有音符();
        }
        // 选择轨道所有音符
        private void 选择轨道所有音符Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseX = (int)mouseScreenPosition.X;
            int track = mainWindow.主管理器.谱面管理.返回X坐标点所处的轨道编号(mouseX);
            // A negative number means X lies over no track, so nothing is selected and the editor
            // mode stays unchanged.
            if (track < 0)
            {
                return;
            }
            if (mainWindow.主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
            {
                mainWindow.选择模式();//切换到选择模式
            }
            mainWindow.主管理器.选择模式管理.选择轨道上的所有音符(track);
        }
        // 选择轨道向下所有音符
        private void 选择轨道向下所有音符Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseX = (int)mouseScreenPosition.X;
            int track = mainWindow.主管理器.谱面管理.返回X坐标点所处的轨道编号(mouseX);
            if (track < 0)
            {
                return;
            }
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            // Y is resolved to a grid position and then to the measure at the top of that grid. A
            // null result means there is no measure there, and the handler stops before changing
            // the mode.
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 == null)
            {
                return;
            }
            int measureIndex = measure小节.小节编号0至3599;
            if (mainWindow.主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
            {
                mainWindow.选择模式();//切换到选择模式
            }
            // This call receives the measure number as well as the track, whereas 选择轨道所有音符Manual
            // passes only the track.
            mainWindow.主管理器.选择模式管理.选择轨道上的所有音符(track, measureIndex);
        }
        // 选择小节所有音符
        private void 选择小节所有音符Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 == null)
            {
                return;
            }
            int measureIndex = measure小节.小节编号0至3599;
            if (mainWindow.主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
            {
                mainWindow.选择模式();//切换到选择模式
            }
            // Only Y matters here, so unlike the track handlers this one works even when X is
            // outside every track.
            mainWindow.主管理器.选择模式管理.选择小节上的所有音符(measureIndex);
        }
        // 小节长度变更
        private void 小节长度变更Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 == null)
            {
                return;
            }
            // Unlike the selection handlers, this one needs no track and does not switch modes,
            // and it passes the measure object itself rather than its number.
            mainWindow.主管理器.谱面_小节长度变更(measure小节);
        }
        // 插入小节
        private void 插入小节Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseX = (int)mouseScreenPosition.X;
            int track = mainWindow.主管理器.谱面管理.返回X坐标点所处的轨道编号(mouseX);
            if (track < 0)
            {
                // Insertion also requires the point to lie over a track, although only the measure
                // number is passed on.
                return;
            }
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 != null)
            {
                // After inserting, the scroll height is reset while keeping the current view;
                // deleting a measure below does not do this.
                mainWindow.主管理器.谱面_插入小节(measure小节.小节编号0至3599);
                // 重置画布
                mainWindow.主管理器._画布.重置滚动条高度并停留在当前位置();
            }
        }
        // 删除小节
        private void 删除小节Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseX = (int)mouseScreenPosition.X;
            int track = mainWindow.主管理器.谱面管理.返回X坐标点所处的轨道编号(mouseX);
            if (track < 0)
            {
                return;
            }
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 != null)
            {
                // Deletion also requires a track under the point, and when no measure is found the
                // click has no effect.
                mainWindow.主管理器.谱面_删除小节(measure小节.小节编号0至3599);
            }
        }
        // 谱面移动
        private void 谱面移动Manual(object sender, RoutedEventArgs e)
        {
        }

        // 谱面音符比例变更
        private void 谱面音符比例变更Manual(object sender, RoutedEventArgs e)
        {
        }

        // 显示提示
        private void 显示提示Manual(object sender, RoutedEventArgs e)
        {
            var mouseScreenPosition = mainWindow.主管理器.選択模式打开上下文菜单时的鼠标位置;
            int mouseX = (int)mouseScreenPosition.X;
            int track = mainWindow.主管理器.谱面管理.返回X坐标点所处的轨道编号(mouseX);
            if (track < 0)
            {
                return;
            }
            int mouseY = (int)mouseScreenPosition.Y;
            int gridPositionY = mainWindow.主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位(mouseY);
            var measure小节 = mainWindow.主管理器.谱面管理.获取网格顶部小节(gridPositionY);
            if (measure小节 == null)
            {
                return;
            }
            // The message box appears only when the stored point lies over both a track and a
            // measure, and its text is fixed and depends on neither.
            System.Windows.MessageBox.Show("提示文本", "提示", MessageBoxButton.OK);
        }

    }
}

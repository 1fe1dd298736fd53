/*
 * Runs the score editor window by wiring the file tree, drawing canvas, toolbar controls and
 * keyboard shortcuts to one C主管理器 instance, which holds the open score, the edit mode, undo/redo
 * and playback. The constructor builds the manager before anything reads it, hands the canvas its
 * scroll viewer and placeholder, and reloads the folder last remembered by CC通用. Opening,
 * creating, switching or saving a score goes through the manager, then resets its 需要保存 flag and
 * rebuilds the title from the version and 当前曲谱显示名. Closing asks about unsaved changes, stays open
 * on cancel or on a failed save, and then disposes the manager. Once the window has loaded, a
 * silent Velopack update check runs.
 */
using DTXEditor.Source;
using DTXEditor.Source.CustomControl;
using DTXEditor.Source.UndoRedo;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Velopack;

namespace DTXEditor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read once from the executing assembly and placed in every title; if it is null, the
        /// interpolation inserts nothing in its place.
        /// </summary>
        private Version? 应用程序版本;
        /// <summary>
        /// Name of the score shown in the title, set on list selection, open and new; for files it
        /// is the path with the loaded root folder removed and backslashes trimmed from both ends.
        /// </summary>
        private string? 当前曲谱显示名;
        /// <summary>
        /// Set each time a file-list selection is accepted, after the unsaved-changes prompt has
        /// passed.
        /// </summary>
        private FileItem? 当前选中的文件;
        /// <summary>
        /// Root folder currently loaded into the file tree; it is persisted through
        /// CC通用.SaveOpenDirectory and used to shorten display names.
        /// </summary>
        private string? 上次打开的目录;

        /// <summary>
        /// Assigned in 初始化主管理器 during construction; the handlers in this class read it without
        /// checking for null, except the playback speed slider.
        /// </summary>
        public C主管理器 主管理器 { get; private set; }

        public MainWindow()
        {
            InitializeComponent();

            应用程序版本 = Assembly.GetExecutingAssembly().GetName().Version;
            // Initial title; 刷新应用程序标题 later rebuilds it with the score name and the unsaved
            // marker.
            Title = $"{ResourceStrings.Lookup.DecryptString(unchecked(-574979947 + -1990524867) ^ 1729463010)}{ResourceStrings.Lookup.DecryptString(unchecked(223799936 + -1716287283) ^ -1492487821)}{应用程序版本}";

            // 订阅文件选择事件
            FileList.FileSelected += FileList_FileSelected;

            // 注册窗口关闭事件
            this.Closing += new CancelEventHandler(MainWindow_Closing);

            // Gives the score context menu a reference to this window.
            scoreContextMenu.SetMainWindow(this);

            // 初始化主管理器
            初始化主管理器();
            // The properties panel is bound once here to whatever file object the manager holds
            // right after initialisation.
            PropertiesControl.文件属性.DataContext = 主管理器?.当前打开的文件;

            // 加载上次打开的目录
            上次打开的目录 = CC通用.GetLastOpenDirectory();
            // The folder is loaded only if a path was stored and still exists, so a deleted or
            // moved folder leaves the tree empty at startup.
            if (!string.IsNullOrEmpty(上次打开的目录) && Directory.Exists(上次打开的目录))
            {
                // Loading the tree here happens after the manager exists, so selection events it
                // may raise can reach FileList_FileSelected.
                FileList.LoadDirectory(上次打开的目录);
            }

            // 检查Velopack更新
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// The title does not update itself; callers must invoke this after they change 当前曲谱显示名 or
        /// 需要保存. The marker text tx is appended only while 需要保存 is true, and is empty otherwise.
        /// </summary>
        public void 刷新应用程序标题()
        {
            string tx = 主管理器.需要保存 ? ResourceStrings.Lookup.DecryptString(1986929996 ^ 1986930440) : "";
            this.Title = $"{ResourceStrings.Lookup.DecryptString(1757273754 ^ 1757273258)}{ResourceStrings.Lookup.DecryptString(1040746950 ^ 1040747512)}{应用程序版本}{ResourceStrings.Lookup.DecryptString(-576524300 ^ -576524866)}{当前曲谱显示名}{ResourceStrings.Lookup.DecryptString(-428319551 ^ -428318977)}{tx}";
        }

        /// <summary>
        /// Clearing the focused element in the window's focus scope and then giving the window
        /// keyboard focus sends later key presses to MainWindow_KeyDown instead of a control such
        /// as a combo box.
        /// </summary>
        public void SetFocusToMainWindow()
        {
            // 清除当前聚焦元素
            FocusManager.SetFocusedElement(this, null);

            // 强制主窗口获取焦点
            Keyboard.Focus(this);
        }

        /// <summary>
        /// Passes true, so the "no update" message is suppressed; errors are still shown, because
        /// the catch in 检查更新 does not check the flag.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await 检查更新(true);
        }

        /// <summary>
        /// Prompts only while 需要保存 is set. Yes saves and then closes, No closes and drops the
        /// edits, and Cancel keeps the window open.
        /// </summary>
        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (主管理器.需要保存)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(-1393651803 ^ -1393652239), ResourceStrings.Lookup.DecryptString(-845282199 ^ -845281765), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    // A score created with 新建 has no path yet, so a save dialog must supply one
                    // before closing.
                    if (主管理器.当前打开的文件._文件路径 == null)
                    {
                        // 如果当前文件是新建的没有路径，则需要让用户另存为
                        string? savePath = 主管理器.当前打开的文件._文件路径;
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Filter = ResourceStrings.Lookup.DecryptString(304920659 ^ 304921133),
                            Title = ResourceStrings.Lookup.DecryptString(-1814263686 ^ -1814263106),
                            FileName = ResourceStrings.Lookup.DecryptString(-823681302 ^ -823681990)
                        };

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            savePath = saveFileDialog.FileName;
                        }
                        else
                        {
                            // Dismissing the save dialog also cancels the close, so the unsaved
                            // score stays open.
                            e.Cancel = true;
                            return; // 用户取消保存
                        }

                        try
                        {
                            主管理器.保存曲谱(savePath);
                            // Cleared only after 保存曲谱 returns without throwing.
                            主管理器.需要保存 = false;
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                        {
                            // A failed save is reported and closing is cancelled, so the edits
                            // are not lost.
                            System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(unchecked(223799936 + -1716287283) ^ -1492487761) + ex.Message, ResourceStrings.Lookup.DecryptString(93967819 ^ 93968177), MessageBoxButton.OK, MessageBoxImage.Error);
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        // A failed save, such as a locked or read-only file, is handled as in
                        // the branch above.
                        try
                        {
                            // Saves over the file's existing path without a dialog.
                            主管理器.保存曲谱(主管理器.当前打开的文件._文件路径);
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                        {
                            System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(unchecked(223799936 + -1716287283) ^ -1492487761) + ex.Message, ResourceStrings.Lookup.DecryptString(93967819 ^ 93968177), MessageBoxButton.OK, MessageBoxImage.Error);
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                else if (result == System.Windows.MessageBoxResult.Cancel)
                {
                    // Setting Cancel stops WPF from closing the window.
                    e.Cancel = true;
                    return;
                }
            }

            // Any exception from Dispose is swallowed so that it cannot block the window from
            // closing.
            try
            {
                主管理器.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order matters: the canvas needs its manager and scroll parts before 初始化 runs, and the
        /// combo boxes can only be filled after 初始化 has populated 粒度 and 缩放.
        /// </summary>
        private void 初始化主管理器()
        {
            主管理器 = new C主管理器(this);
            // The canvas draws and scrolls only once it holds the manager, the scroll viewer and
            // the placeholder that sets the scroll range.
            DrawingCanvas.主管理器 = 主管理器;
            DrawingCanvas.垂直滚动条 = ScrollViewer;
            DrawingCanvas.滚动条占位符 = PlaceholderRectangle;
            主管理器.初始化();

            GranularityComboBox.ItemsSource = 主管理器.粒度;
            // Picks the fourth entry of 主管理器.粒度, so that list must hold at least four items.
            GranularityComboBox.SelectedIndex = 3;
            ScoreScaleComboBox.ItemsSource = 主管理器.缩放;
            // Index 0 matches zoom factor 1 under the index + 1 rule in
            // ScoreScaleComboBox_SelectionChanged.
            ScoreScaleComboBox.SelectedIndex = 0;
        }

        #region === 键盘和鼠标按下事件 ===

        /// <summary>
        /// Works out the grid position shown at the bottom edge of the view from the scroll ratio.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double d = this.PlaceholderRectangle.Height;
            // The placeholder height d is the full range, and the result is d times (1 − offset /
            // scrollable length), truncated. With d=1000, VerticalOffset=250, ExtentHeight=1200
            // and ViewportHeight=200, the ratio is 0.25 and the result is 750. Scrolled to the
            // very bottom, the result is 0.
            主管理器.谱面管理.当前乐谱下边开头的位置Grid = (int)((d - d * (e.VerticalOffset / (e.ExtentHeight - e.ViewportHeight))));

            if (主管理器.当前编辑器模式 == 编辑器模式.选择模式)
            {
                // In select mode, the scroll amount is passed on so the selection logic can follow
                // the moving score.
                主管理器.选择模式管理.检查鼠标滚轮在纵向的滚动(e.VerticalChange);
            }

            // The canvas is redrawn on every scroll change, because it paints from
            // 当前乐谱下边开头的位置Grid.
            this.DrawingCanvas.InvalidateVisual();
            e.Handled = true;
        }


        /// <summary>
        /// Each wheel notch moves a fixed 30 units whatever the size of Delta, divided by the zoom
        /// factor, so at zoom 2 a notch moves 15. Wheel up (positive Delta) scrolls up.
        /// </summary>
        private void DrawingCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (sender as CustomDrawingCanvas)?.垂直滚动条;
            // Does nothing unless the sender is a CustomDrawingCanvas with its scroll viewer set.
            if (scrollViewer == null) return;

            const double scrollFactor = 30.0;
            double delta = e.Delta > 0 ? -scrollFactor : scrollFactor;

            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + delta / 主管理器.当前缩放倍率);

            // Marking the event handled keeps the ScrollViewer from also applying its own default
            // wheel scroll.
            e.Handled = true;
        }

        #endregion


        #region  ++++谱面操作++++ 

        // 谱面操作事件处理
        private void FileList_FileSelected(object? sender, FileItem selectedFile)
        {
            // 检查是否需要保存当前文件
            if (主管理器.需要保存)
            {
                // OK drops the unsaved edits; any other answer keeps the current score and ignores
                // the selection.
                MessageBoxResult result = System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(-1814263686 ^ -1814262920), ResourceStrings.Lookup.DecryptString(unchecked(-400726777 - 1514807369) ^ -1915533418), MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result != System.Windows.MessageBoxResult.OK)
                {
                    return; // 用户取消切换
                }
            }

            // 切换到新文件
            当前选中的文件 = selectedFile;
            // 更新当前文件路径
            主管理器.打开曲谱(selectedFile.FullPath);
            // 重置保存标记
            主管理器.需要保存 = false;
            // Example: with the root folder X:\Songs and the file X:\Songs\A\b.dtx, removing the
            // root leaves \A\b.dtx, which Trim turns into A\b.dtx. With no root set, the full path
            // is used.
            当前曲谱显示名 = (string.IsNullOrEmpty(上次打开的目录) ? selectedFile.FullPath : selectedFile.FullPath.Replace(上次打开的目录, "")).Trim('\\');
            刷新应用程序标题();
        }
        // 新建
        private void 新建_Click(object sender, RoutedEventArgs e)
        {
            // 检查是否有未保存的更改
            if (主管理器.需要保存)
            {
                // Creating a new score drops unsaved edits only after the user confirms with OK.
                if (System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(-569319451 << 4 ^ -519176878), ResourceStrings.Lookup.DecryptString(-1217175126 << 6 ^ -589796952), MessageBoxButton.OKCancel, MessageBoxImage.Warning) != System.Windows.MessageBoxResult.OK)
                {
                    return;
                }
            }

            // The new score has no file path, so the next save opens a Save dialog.
            主管理器.新建曲谱();
            // 重置保存标记
            主管理器.需要保存 = false;


            // Fixed display name for an unsaved new score.
            当前曲谱显示名 = ResourceStrings.Lookup.DecryptString(~479933673 ^ -479934426);
            刷新应用程序标题();

        }
        // 打开文件
        private void 打开文件_Click(object sender, RoutedEventArgs e)
        {
            // Opening through this dialog does not ask about unsaved changes, unlike list
            // selection and 新建.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = ResourceStrings.Lookup.DecryptString(1840435709 ^ 1840436099),
                Title = ResourceStrings.Lookup.DecryptString(1342185186 >> 5 ^ 41943985)
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Only an IOException is caught here; if loading fails, the tree, the stored
                // folder and the title stay unchanged.
                try
                {
                    string filePath = openFileDialog.FileName;
                    主管理器.打开曲谱(filePath);
                    主管理器.需要保存 = false;

                    // 定位到选中文件的目录
                    FileList.LoadDirectory(Path.GetDirectoryName(filePath));
                    // Persisting the folder makes the next start reload it in the constructor.
                    CC通用.SaveOpenDirectory(Path.GetDirectoryName(filePath));
                    上次打开的目录 = Path.GetDirectoryName(filePath);

                    // The name is trimmed against the folder just opened, the root of the tree.
                    当前曲谱显示名 = (string.IsNullOrEmpty(上次打开的目录) ? filePath : filePath.Replace(上次打开的目录, "")).Trim('\\');

                    // Rebuilt after the dirty flag was cleared, so the title shows no unsaved
                    // marker.
                    刷新应用程序标题();
                }
                catch (IOException ex)
                {
                    System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(515859625 ^ 515860475) + ex.Message, ResourceStrings.Lookup.DecryptString(unchecked(-(-1927713987)) ^ 1927714361), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        // 保存文件
        private void 保存_Click(object sender, RoutedEventArgs e)
        {
            保存文件();
        }

        /// <summary>
        /// Shared by the Save menu item and Ctrl+S. An existing path is reused; otherwise a dialog
        /// asks for one, and cancelling it does nothing. The dirty flag is cleared only on success,
        /// and an IO or permission error is shown while the flag stays set.
        /// </summary>
        private void 保存文件()
        {
            string? savePath = 主管理器.当前打开的文件._文件路径;

            if (string.IsNullOrEmpty(savePath))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = ResourceStrings.Lookup.DecryptString(1867552312 ^ 1867551814),
                    Title = ResourceStrings.Lookup.DecryptString(36233119 ^ 36232539),
                    FileName = ResourceStrings.Lookup.DecryptString(1578579405 << 1 ^ -1137809078)
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    savePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }

            try
            {
                主管理器.保存曲谱(savePath);
                // 重置保存标记
                主管理器.需要保存 = false;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(-1201641499 ^ -1201642233) + ex.Message, ResourceStrings.Lookup.DecryptString(unchecked(1562886787 + -1295466212) ^ 267420005), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
            // 另存为
            private void 另存为_Click(object sender, RoutedEventArgs e)
            {
                // Save As always shows the dialog; the current path is only a fallback that the
                // dialog's result replaces. The dialog starts from a fixed default file name.
                string? savePath = 主管理器.当前打开的文件._文件路径;

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = ResourceStrings.Lookup.DecryptString(unchecked(-1418076159 - 1705744719) ^ 1171145932),
                    Title = ResourceStrings.Lookup.DecryptString(515859625 ^ 515860077),
                    FileName = ResourceStrings.Lookup.DecryptString(1040746950 ^ 1040747286)
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    savePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                try
                {
                    // After a successful Save As, the manager receives the new path the same way
                    // as in 保存文件.
                    主管理器.保存曲谱(savePath);
                    // 重置保存标记
                    主管理器.需要保存 = false;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(2113057067 << 4 ^ -550825902) + ex.Message, ResourceStrings.Lookup.DecryptString(-1285274407 ^ -1285274077), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // 导入MIDI
            private void 导入MIDI_Click(object sender, RoutedEventArgs e)
            {
                // MIDI import is handed to MidiImportCommands, which receives this window.
                new MidiImportActions.MidiImportCommands(this).ImportMidiFile();
            }

            // 退出
            private void 退出_Click(object sender, RoutedEventArgs e)
            {
            // Close raises MainWindow_Closing, so the exit menu item gets the same unsaved-changes
            // prompt.
            Close();
        }

        // 打开文件夹
        private void 打开文件夹_Click(object sender, RoutedEventArgs e)
        {
            // The Ookii Vista-style folder picker shows its description as the dialog title.
            VistaFolderBrowserDialog folderDialog = new VistaFolderBrowserDialog
            {
                Description = ResourceStrings.Lookup.DecryptString(-1217175126 << 6 ^ -589796886),
                UseDescriptionForTitle = true
            };



            if (folderDialog.ShowDialog() == true)
            {
                string folderPath = folderDialog.SelectedPath;
                // Only the tree and the remembered root change; the open score and its display
                // name stay as they are.
                FileList.LoadDirectory(folderPath);
                CC通用.SaveOpenDirectory(folderPath);
                上次打开的目录 = folderPath;
            }
        }

        #endregion



        #region ++++选择模式 编辑模式 切换 播放++++
        /// <summary>
        /// The two toggle buttons are kept mutually exclusive here, and any playback is stopped on
        /// a mode switch.
        /// </summary>
        private void SelectModeButton_Click(object sender, RoutedEventArgs e)
        {
            SelectModeButton.IsChecked = true;
            EditModeButton.IsChecked = false;

            主管理器.当前编辑器模式 = DTXEditor.Source.编辑器模式.选择模式;

            主管理器.游戏模式管理.停止游戏();
        }

        /// <summary>
        /// Mirror of SelectModeButton_Click for edit mode.
        /// </summary>
        private void EditModeButton_Click(object sender, RoutedEventArgs e)
        {
            SelectModeButton.IsChecked = false;
            EditModeButton.IsChecked = true;

            主管理器.当前编辑器模式 = DTXEditor.Source.编辑器模式.编辑模式;

            主管理器.游戏模式管理.停止游戏();
        }

        private void 播放_Click(object sender, RoutedEventArgs e)
        {
            // Playback starts from the grid position currently at the bottom of the view, as
            // computed in ScrollViewer_ScrollChanged.
            主管理器.游戏模式管理.从中间开始游戏(主管理器.当前打开的文件, 主管理器.谱面管理.当前乐谱下边开头的位置Grid);
        }

        private void 暂停_Click(object sender, RoutedEventArgs e)
        {
            主管理器.游戏模式管理.暂停游戏();
        }

        private void 停止_Click(object sender, RoutedEventArgs e)
        {
            主管理器.游戏模式管理.停止游戏();
        }

        #endregion

        #region 底部属性框 缩放框 谱面物件吸附格子大小

        private void ScoreScaleComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The zoom factor is the selected index plus 1, so index 0 gives 1 and index 2 gives
            // 3. The static measure height follows it: 192 × 3 = 576.
            主管理器.当前缩放倍率 = this.ScoreScaleComboBox.SelectedIndex + 1;
            CC小节.标准高度Dot =  192 * 主管理器.当前缩放倍率;

            // Redrawn at once, because every measure is laid out from the new static height.
            this.DrawingCanvas.InvalidateVisual();
            e.Handled = true;
        }


        private void GranularityComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            // Only string items are passed on; the manager turns the chosen granularity into its
            // own grid step.
            if (sender is System.Windows.Controls.ComboBox comboBox && comboBox.SelectedItem is string selectedGranularity)
            {
                主管理器.更改粒度(selectedGranularity);
            }
            e.Handled = true;
            this.DrawingCanvas.InvalidateVisual();
        }

        #endregion


        #region 播放控制
        private void PlayNoteSoundCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is read by the manager when notes play.
            主管理器.是否播放音符 = true;
        }

        private void PlayNoteSoundCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            主管理器.是否播放音符 = false;
        }

        /// <summary>
        /// 播放速度滑块变化事件
        /// </summary>
        private void PlaybackSpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The guard covers calls made before 初始化主管理器 has run, such as while
            // InitializeComponent sets the slider's initial value; the label is left unchanged in
            // that case.
            if (主管理器 != null && 主管理器.游戏模式管理 != null)
            {
                PlaySpeedLabel.Content = e.NewValue.ToString(ResourceStrings.Lookup.DecryptString(unchecked(-(1102809534)) ^ -1102809798));
                // The raw slider value is passed on as the speed.
                主管理器.游戏模式管理.设置播放速度(e.NewValue);
            }
        }




        #endregion

        public void 选择模式()
        {
            // The null event arguments are acceptable because the handler reads neither sender nor
            // e.
            SelectModeButton_Click(this, null);
        }

        public void 编辑模式()
        {
            EditModeButton_Click(this, null);
        }

        public void t设置UndoRedo的GUI启用禁用状态()
        {
        }

        public void 根据是否有选中的音符设置编辑GUI的启用或禁用()
        {
        }


        /// <summary>
        /// The manager hands back the node to undo, or null when there is nothing to undo; the node
        /// then reverses its own change.
        /// </summary>
        private void 撤销()//撤消
        {
            CUndoRedoCellVirtual? CURCV撤销节点 = 主管理器.撤销重做管理.t获取Undo节点并返回();
            if (CURCV撤销节点 == null)
            {
                return;
            }
            CURCV撤销节点.tUndo执行();
        }


        private void 重做()//重做
        {
            // Mirror of 撤销, using the manager's redo node.
            CUndoRedoCellVirtual? CURCV重做节点 = 主管理器.撤销重做管理.t获取Redo节点并返回();
            if (CURCV重做节点 == null)
            {
                return;
            }
            CURCV重做节点.tRedo执行();
        }


        /// <summary>
        /// 获取当前鼠标相对于谱面可见区域的坐标
        /// </summary>
        /// <returns>相对于谱面可见区域的坐标</returns>
        public Point 获取当前鼠标相对于谱面可见区域的坐标()
        {
            // 获取鼠标在MainWindow坐标系中的位置
            Point mousePositionInMainWindow = Mouse.GetPosition(this);

            // Example: a mouse at (300,200) in window coordinates and a canvas origin at (100,50)
            // give (200,150). Negative values, or values past the visible size, mean the pointer
            // is outside the score.
            if (DrawingCanvas != null)
            {
                // 获取绘图区在MainWindow坐标系中的位置
                Point dockPanelPositionInMainWindow = DrawingCanvas.TranslatePoint(new Point(0, 0), this);

                // 计算鼠标相对于绘图区左上角的坐标
                return new Point(
                    mousePositionInMainWindow.X - dockPanelPositionInMainWindow.X,
                    mousePositionInMainWindow.Y - dockPanelPositionInMainWindow.Y);
            }
            else
            {
                return mousePositionInMainWindow;
            }
        }


        /// <summary>
        /// 返回当前谱面可显示的区域大小。
        /// </summary>
        public System.Windows.Size sz返回乐谱可见区域的大小dot()
        {
            // The width comes from the rendered width of 中间可见区域, and the height from the canvas's
            // set Height property rather than its ActualHeight.
            return new System.Windows.Size(this.中间可见区域.ActualWidth, this.DrawingCanvas.Height);
        }


        #region 键盘事件 键盘事件 键盘事件

        /// <summary>
        /// 预防键盘快捷键触发菜单栏的热键
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 is swallowed so it triggers no menu hotkey. In this else-if chain the first
            // matching key wins.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space toggles playback: it pauses while running and otherwise starts from the
                // bottom of the view.
                if (主管理器.游戏模式管理._游戏运行中)
                {
                    主管理器.游戏模式管理.暂停游戏();
                }
                else
                {
                    主管理器.游戏模式管理.从中间开始游戏(主管理器.当前打开的文件, 主管理器.谱面管理.当前乐谱下边开头的位置Grid);
                }
                e.Handled = true;
            }


            // 检查是否按下了 Ctrl + S 保存
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                // The modifier check is an exact match, so Ctrl+Shift+S does not save.
                保存文件();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + z 撤销
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
            {
                撤销();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + Y 重做
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Y)
            {
                重做();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + x 剪切
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.X)
            {
                主管理器.谱面_剪切();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + c 复制
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
            {
                主管理器.谱面_复制();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + v 粘贴
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                // The pointer position decides where the clipboard notes land.
                var mouse位置 = 获取当前鼠标相对于谱面可见区域的坐标();
                var 谱面可见区域大小 = sz返回乐谱可见区域的大小dot();
                // 如果在外面，直接贴到谱面最底部，不在外面 粘贴在鼠标所在的行
                if (mouse位置.X < 0 || mouse位置.Y < 0 ||
                    mouse位置.X > 谱面可见区域大小.Width || mouse位置.Y > 谱面可见区域大小.Height)
                {
                    // When the pointer is outside the visible score, the paste goes to the grid
                    // position at the bottom of the view.
                    主管理器.谱面_粘贴(主管理器.谱面管理.当前乐谱下边开头的位置Grid);
                }
                else
                {
                    // Otherwise the pointer's Y coordinate is converted to the grid position under
                    // it.
                    主管理器.谱面_粘贴(主管理器.谱面管理.返回Y坐标点所在的网格_引导宽度单位((int)mouse位置.Y));
                }


                e.Handled = true;
            }

            // 检查是否按下了 Ctrl + F 搜索音符
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F)
            {
                主管理器.选择模式管理.搜索音符();
                e.Handled = true;
            }
            // 检查是否按下了 Ctrl + H 置换音符
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.H)
            {
                主管理器.选择模式管理.置换音符();
                e.Handled = true;
            }

            // 检查是否按下了 Del 删除
            else if (e.Key == Key.Delete)
            {
                // Delete has no modifier check, so it also fires with Shift or Ctrl held down.
                主管理器.谱面_删除();
                e.Handled = true;
            }

            // 检查是否按下了 Ctrl + a 选择所有
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                // Select-all always works through the selection manager; in edit mode it switches
                // to select mode first.
                if (主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
                {
                    选择模式();
                }
                主管理器.选择模式管理.选择所有音符();
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// 检查软件更新
        /// </summary>
        public async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Passes false, so the user also sees a message when no update exists.
            await 检查更新(false);
        }

        /// <summary>
        /// Static, so it touches no window state. A null result from CheckForUpdatesAsync means no
        /// update. Otherwise the update is downloaded, and ApplyUpdatesAndRestart applies it and
        /// restarts the app. Any exception from these steps is shown, whatever 是否静默 says.
        /// </summary>
        private static async Task 检查更新(bool 是否静默 = false)
        {
            try
            {
                var updateManager = new UpdateManager(ResourceStrings.Lookup.DecryptString(2003254150 ^ 91274621 ^ 1914149011));
                var newVersion = await updateManager.CheckForUpdatesAsync();

                if (newVersion == null)
                {
                    if (!是否静默)
                    {
                        System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(-1307135030 ^ -1307136712), ResourceStrings.Lookup.DecryptString(-753058668 >> 1 ^ -376536766), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    return;
                }

                // 下载更新并重启
                await updateManager.DownloadUpdatesAsync(newVersion);
                updateManager.ApplyUpdatesAndRestart(newVersion);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ResourceStrings.Lookup.DecryptString(unchecked(-1902504689 - 356666216) ^ 2035799731) + ex.Message, ResourceStrings.Lookup.DecryptString(1379736782 << 2 ^ 1223979458), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opened modally with this window as owner, so the About window stays on top and blocks
        /// the editor until it is closed.
        /// </summary>
        private void 关于_Click(object sender, RoutedEventArgs e)
        {
            var 关于窗口 = new AboutWindow
            {
                Owner = this
            };
            关于窗口.ShowDialog();
        }
    }
}

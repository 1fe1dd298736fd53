/*
 * Draws the chart for the editor's current mode and routes mouse input to the mode managers
 * reached through the main window. When loaded with a bound manager, it sizes a placeholder
 * rectangle to the total bar height so the bound ScrollViewer can scroll the whole chart, then
 * jumps to the bottom. Later height changes keep the relative scroll position. OnRender draws the
 * chart and then the active mode's overlay, while game mode draws alone. Mouse handlers refocus
 * the main window, forward events for selection and edit modes, and mark every event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DTXEditor.Source.CustomControl
{
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;

    public class CustomDrawingCanvas : Canvas
    {
        /// <summary>
        /// Taken once at construction, and the cast throws if the application's main window is some
        /// other type. Mode checks and mouse routing use this window's 主管理器 rather than the bound
        /// 主管理器 property.
        /// </summary>
        private readonly MainWindow FormMain;
        /// <summary>
        /// Raised at the end of Loaded, whether or not a manager was bound.
        /// </summary>
        public event EventHandler InitializedCallback;
        public CustomDrawingCanvas()
        {
            FormMain = (MainWindow)(Application.Current.MainWindow);
            this.Loaded += Canvas_Loaded;
            this.MouseEnter += Canvas_MouseEnter;
            this.MouseLeave += Canvas_MouseLeave;
            this.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            this.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;
            this.MouseRightButtonDown += Canvas_MouseRightButtonDown;
            this.MouseRightButtonUp += Canvas_MouseRightButtonUp;
            this.MouseMove += Canvas_MouseMove;
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // 确保 ScrollViewer 的高度绑定到控件上
            if (主管理器 != null)
            {
                //200526 这里把 画布底边连接到滚动条底边对齐
                重置滚动条高度并移动到开头();
            }

            InitializedCallback?.Invoke(this, EventArgs.Empty);
        }

        public static readonly DependencyProperty ScoreManagerProperty =
                DependencyProperty.Register(ResourceStrings.Lookup.DecryptString(unchecked(1249541309 - 115602960) ^ 1133944297), typeof(C主管理器),
                        typeof(CustomDrawingCanvas), new PropertyMetadata(null));

        public static readonly DependencyProperty ScrollViewerProperty =
                DependencyProperty.Register(ResourceStrings.Lookup.DecryptString(-576524300 ^ -576523100), typeof(ScrollViewer),
                        typeof(CustomDrawingCanvas), new PropertyMetadata(null));
        public static readonly DependencyProperty PlaceholderRectangleProperty =
                DependencyProperty.Register(ResourceStrings.Lookup.DecryptString(unchecked(-268757901 + 68058089) ^ -200701182), typeof(Rectangle), typeof(CustomDrawingCanvas),
                        new PropertyMetadata(null));


        public C主管理器 主管理器
        {
            get => (C主管理器)GetValue(ScoreManagerProperty);
            set => SetValue(ScoreManagerProperty, value);
        }
        public ScrollViewer 垂直滚动条
        {
            get => (ScrollViewer)GetValue(ScrollViewerProperty);
            set => SetValue(ScrollViewerProperty, value);
        }
        public Rectangle 滚动条占位符
        {
            get => (Rectangle)GetValue(PlaceholderRectangleProperty);
            set => SetValue(PlaceholderRectangleProperty, value);
        }
        /// <summary>
        /// Returns early if the manager or scroll viewer is unbound. It sizes the placeholder to
        /// the sum of all bar heights so the viewer's extent matches the chart, then scrolls to the
        /// bottom. For example, a total of 3000 with a 500-high viewer gives offset 2500.
        /// </summary>
        public void 重置滚动条高度并移动到开头()
        {
            if (主管理器 == null || 垂直滚动条 == null) { return; }


            //获取目前画布高度
            int totalHeight = 主管理器.谱面管理.返回所有小节高度Grid的总和();
            滚动条占位符.Height = totalHeight;
            垂直滚动条.ScrollToVerticalOffset(totalHeight - 垂直滚动条.ActualHeight);

            // Requests a new OnRender pass so the chart is drawn against the new extent.
            this.InvalidateVisual();
        }

        public void 重置滚动条高度并停留在当前位置()
        {
            if (主管理器 == null || 垂直滚动条 == null) { return; }

            //获取目前画布高度
            int totalHeight = 主管理器.谱面管理.返回所有小节高度Grid的总和();
            // Runs only when the height changed, and keeps the same fraction of distance from the
            // bottom. For example, ScrollableHeight 1000, offset 600 and placeholder 1500 give a
            // bottom length of 600. With total 3000 and viewport 500, the new scrollable height is
            // 2500 and the offset becomes 2500 - 600/3000*2500 = 2000. A chart that fitted whole
            // (ScrollableHeight 0) was seen from its bottom, so the bottom stays in view.
            if (滚动条占位符.Height != totalHeight)
            {
                //200530这里动态调整滚动条高度的方式，查看能否保持在原本的滚动条位置

                //这边引入计算当前高度变化，直接重置滚动条会导致规格变化
                //获取滚动条滚动这里的高度
                double OriginBottomLength = 垂直滚动条.ScrollableHeight > 0 ? (垂直滚动条.ScrollableHeight - 垂直滚动条.VerticalOffset) / 垂直滚动条.ScrollableHeight * 滚动条占位符.Height : 0;
                double NewScrollableHeight = totalHeight - 垂直滚动条.ViewportHeight;
                double NewOffset = NewScrollableHeight - OriginBottomLength / totalHeight * NewScrollableHeight;

                // Set only after OriginBottomLength was computed, because that formula needs the
                // old placeholder height. Unlike the reset method, this path does not call
                // InvalidateVisual.
                滚动条占位符.Height = totalHeight;
                垂直滚动条.ScrollToVerticalOffset(NewOffset);

            }
        }


        //200530 DrawingCanvas在绘制时的切换模式
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // 根据需要执行动态绘制操作
            if (主管理器 == null || 垂直滚动条 == null) { return; }
            // There is nothing to draw before layout gives the canvas a size.
            if (this.ActualWidth <= 0 || this.ActualHeight <= 0) { return; }

            Rect rect = new Rect
            {
                X = 0,
                Y = 0,
                Width = this.ActualWidth,
                Height = this.ActualHeight
            };

            // The mode is read from the main window's manager, while the chart itself is drawn
            // from the bound 主管理器.
            switch (FormMain.主管理器.当前编辑器模式)
            {
                case (编辑器模式.选择模式):
                    {
                        //编辑器处于  选择模式
                        主管理器.谱面管理.绘制谱面(dc, new Size(this.ActualWidth, this.ActualHeight), rect);

                        // The selection overlay is drawn after the chart so it lies on top. The
                        // null-conditional skips it when no selection manager exists.
                        FormMain.主管理器.选择模式管理?.OnCanvasRender(dc);
                        break;
                    }
                case (编辑器模式.编辑模式):
                    {
                        //编辑器处于  编辑模式
                        主管理器.谱面管理.绘制谱面(dc, new Size(this.ActualWidth, this.ActualHeight), rect);
                        FormMain.主管理器.编辑模式管理?.OnRender(dc);

                        break;
                    }
                // Game mode draws only through its own manager, and the chart is not drawn here.
                case (编辑器模式.游戏模式):
                    {
                        //编辑器处于  游戏模式
                        FormMain.主管理器.游戏模式管理?.绘制(dc);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Pressing takes focus back to the main window, and only selection mode acts on the press.
        /// Edit mode waits for the release in HandleMouseUp.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			FormMain.SetFocusToMainWindow();
			switch (this.FormMain.主管理器.当前编辑器模式) {
			default:
				break;
			case 编辑器模式.选择模式:
				this.FormMain.主管理器.选择模式管理.OnCanvasMouseDown(e);
				break;
			}
			// Marking the event handled stops it from bubbling to parent elements.
			e.Handled = true;
		}

        /// <summary>
        /// A right press only refocuses; its release is handled in HandleMouseUp.
        /// </summary>
        private void Canvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
			FormMain.SetFocusToMainWindow();
            e.Handled = true;
		}

        private void Canvas_MouseMove(object sender, MouseEventArgs e) {
			switch (this.FormMain.主管理器.当前编辑器模式) {
			case 编辑器模式.选择模式:
				this.FormMain.主管理器.选择模式管理.OnCanvasMouseMove(e);
				break;
			case 编辑器模式.编辑模式:
				// In edit mode, each move passes the event to the edit manager to update its
				// selection.
				this.FormMain.主管理器.编辑模式管理.UpdateSelection(e);
				break;
			}
			e.Handled = true;
		}

		private void Canvas_MouseEnter(object sender, MouseEventArgs e) {
			e.Handled = true;
		}

		/// <summary>
		/// Leaving the canvas in edit mode clears the edit manager's selection.
		/// </summary>
		private void Canvas_MouseLeave(object sender, MouseEventArgs e) {
			if (this.FormMain.主管理器.当前编辑器模式 == 编辑器模式.编辑模式)
			{
				this.FormMain.主管理器.编辑模式管理.ClearSelection(new EventArgs());
			}
			e.Handled = true;
		}

		private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			this.HandleMouseUp(e);
			e.Handled = true;
		}

		private void Canvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
			this.HandleMouseUp(e);
			e.Handled = true;
		}

        /// <summary>
        /// Both buttons' releases end here, so either one refocuses the main window. In edit mode
        /// the release goes to the edit manager's HandleMouseDown, so edits take effect on release
        /// rather than on press.
        /// </summary>
        private void HandleMouseUp(MouseButtonEventArgs e) {
			this.FormMain.SetFocusToMainWindow();
			switch (this.FormMain.主管理器.当前编辑器模式) {
			case 编辑器模式.选择模式:
				this.FormMain.主管理器.选择模式管理.OnCanvasMouseUp(e);
				return;
			case 编辑器模式.编辑模式:
				this.FormMain.主管理器.编辑模式管理.HandleMouseDown(e);
				return;
			default:
                return;
			}
		}
	}
}

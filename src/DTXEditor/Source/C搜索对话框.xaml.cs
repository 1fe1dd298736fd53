/*
 * A modal search-options window. The caller sets the range and checkbox properties, shows the
 * window, and reads them back after OK.
 */
using System.Windows;

namespace DTXEditor.Source
{
    public partial class C搜索对话框 : Window
    {
        /// <summary>
        /// The caller fills the properties before ShowDialog, so the view binds to them once loaded.
        /// </summary>
        public C搜索对话框()
        {
            InitializeComponent();
            // DataContext is set on Loaded, so bindings see the values the caller assigned after
            // construction.
            Loaded += (_, _) => DataContext = this;
        }

        /// <summary>
        /// Setting DialogResult closes the modal window and makes ShowDialog return true.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;

        public bool 是否已生成轨道列表详情 { get; private set; }
        public bool 是否选中音符范围指定复选框 { get; set; }
        public int 音符范围开始编号 { get; set; }
        public int 音符范围结束编号 { get; set; }
        public bool 是否选中小节范围指定复选框 { get; set; }
        public int 小节范围开始编号 { get; set; }
        public int 小节范围结束编号 { get; set; }
        public bool 是否选中轨道指定复选框 { get; set; }
        public bool 是否选中表音符复选框 { get; set; }
        public bool 是否选中里音符复选框 { get; set; }

        // 方法：生成轨道列表详情
        public void 生成轨道列表详情(string[] 轨道名称数组)
        {
            this.是否已生成轨道列表详情 = true;
        }

        // 方法：轨道是否为搜索目标
        public bool 轨道是否为搜索目标(int 轨道编号)
        {
            return true;
        }
    }
}

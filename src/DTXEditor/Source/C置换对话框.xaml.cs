using System.Windows;

namespace DTXEditor.Source
{
    /// <summary>
    /// Holds the replace mode choice and the source and target numbers.
    /// </summary>
    public partial class C置换对话框 : Window
    {
        /// <summary>
        /// The caller fills the properties before ShowDialog, so the view binds to them once loaded.
        /// </summary>
        public C置换对话框()
        {
            InitializeComponent();
            Loaded += (_, _) => DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;

        public bool 是否选中表里反转单选框 { get; set; }
        public bool 是否选中简单置换单选框 { get; set; }
        public int 原编号 { get; set; }
        public int 目标编号 { get; set; }
    }
}

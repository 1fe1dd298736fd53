/*
 * Backs the note-properties panel, a user control that binds to itself and edits the label, file
 * path and volume of one of 36 numbered note entries. It keeps a snapshot of the edited values,
 * and the apply command is enabled only while the current values differ from it. 更新音符属性UI is the
 * entry point. It fills the fields, rebuilds the list from a note-data list and retakes the
 * snapshot. Picking a list row then loads that entry from the cached list. Apply sends the values
 * to the main window's 主管理器 and retakes the snapshot, while Cancel restores the snapshot and
 * forces the bindings to re-read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DTXEditor.Source.CustomControl;

/// <summary>
/// FileAndNotePropertiesControl.xaml 的交互逻辑
/// </summary>
public partial class FileAndNotePropertiesControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// INotifyPropertyChanged接口实现
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// 属性更改通知
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public ICommand 应用变更 { get; }
    public ICommand 取消变更 { get; }

    /// <summary>
    /// 保持主窗口引用以便访问主管理器
    /// </summary>
    private readonly MainWindow _mainWindow;

    private string? _选中音符数;
    public string? 选中音符数
    {
        get => _选中音符数;
        set
        {
            _选中音符数 = value;
            OnPropertyChanged();
        }
    }

    private string? _选中音符的标签;
    public string? 选中音符的标签
    {
        get => _选中音符的标签;
        set
        {
            _选中音符的标签 = value;
            OnPropertyChanged();
        }
    }
    private string? _选中音符的路径;
    public string? 选中音符的路径
    {
        get => _选中音符的路径;
        set
        {
            _选中音符的路径 = value;
            OnPropertyChanged();
        }
    }

    private double _选中音符的音量;
    public double 选中音符的音量
    {
        get => _选中音符的音量;
        set
        {
            _选中音符的音量 = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<NoteItem>? _音符编号选项;

    /// <summary>
    /// 音符编号选项
    /// </summary>
    public ObservableCollection<NoteItem>? 音符编号选项
    {
        get => _音符编号选项;
        set
        {
            _音符编号选项 = value;
            OnPropertyChanged();
        }
    }

    private NoteItem? _编号列表选中项;

    /// <summary>
    /// 编号列表当前选中项，设置时滚动到可见区域
    /// </summary>
    public NoteItem? 编号列表选中项
    {
        get => _编号列表选中项;
        set
        {
            _编号列表选中项 = value;
            OnPropertyChanged();
            // The collection is assigned in the constructor before this setter first runs. The
            // Contains check keeps it from scrolling to an item that is no longer listed, such as
            // after 取消选中项 clears the list.
            if (value != null && 音符编号选项!.Contains(value))
                音符值列表.ScrollIntoView(value);
        }
    }

    private string? 旧选中音符数;
    private string? 旧标签;
    private string? 旧路径;
    private NoteItem? 旧编号;
    private double 旧音量;

    private List<DTX文件.音符数据> _noteDataList = new();

    /// <summary>
    /// 音符列表数据集包含编号与音符标签，用于展示
    /// </summary>
    public FileAndNotePropertiesControl()
    {
        InitializeComponent();

        // This cast requires the application's main window to already be a MainWindow when the
        // control is constructed.
        _mainWindow = (MainWindow)Application.Current.MainWindow;
        DataContext = this;

        //确保在InitializeComponent()中UI元素加载完成后初始化音符编号选项
        音符编号选项 = new ObservableCollection<NoteItem>();
        // Values run from 0 to 35 and display as one-based, zero-padded text, so Value 4 shows as
        // "05".
        for (var i = 0; i < 36; i++)
        {
            音符编号选项.Add(new NoteItem { Value = i, DisplayText = (i + 1).ToString().PadLeft(2, '0') });
        }

        选中音符数 = "未定义";

        // 设置默认选中项
        编号列表选中项 = 音符编号选项[0];

        // The snapshot is taken after the defaults are set, so the apply command starts out
        // disabled.
        SaveOldValues();

        应用变更 = new RelayCommand(Apply, CanApply);
        取消变更 = new RelayCommand(Cancel);
    }

    /// <summary>
    /// 使用属性而不是直接操作UI元素
    /// </summary>
    private void SaveOldValues()
    {
        旧选中音符数 = 选中音符数;
        旧标签 = 选中音符的标签;
        旧路径 = 选中音符的路径;
        旧编号 = 编号列表选中项;
        旧音量 = 选中音符的音量;
    }

    /// <summary>
    /// 检测变更，以启用、禁用应用按钮使用
    /// </summary>
    /// <returns></returns>
    private bool CanApply()
    {
        // Entries are compared by Value, not by reference, so a rebuilt NoteItem with the same
        // number counts as unchanged.
        return !(选中音符数 == 旧选中音符数 && 选中音符的标签 == 旧标签 && 选中音符的路径 == 旧路径 && 编号列表选中项?.Value == 旧编号?.Value && 选中音符的音量 == 旧音量);
    }

    private void Apply()
    {
        if (编号列表选中项 != null)
        {
            // For example, Value 4 with label "kick" becomes "05   kick".
            编号列表选中项.DisplayText = $"{(编号列表选中项.Value + 1).ToString().PadLeft(2, '0')}   {选中音符的标签}";
            // Refresh makes the ListBox regenerate its rows so the new DisplayText appears.
            音符值列表.Items.Refresh();
            // The manager takes the one-based note number, so Value 4 is sent as 5.
            _mainWindow.主管理器.应用音符属性(选中音符的标签, 选中音符的路径, 选中音符的音量,
                编号列表选中项.Value + 1);
        }

        // Retaking the snapshot makes CanApply false until the next edit.
        SaveOldValues();

        // 手动触发命令的可执行性状态更新
        CommandManager.InvalidateRequerySuggested();
    }

    private void Cancel()
    {
        // Each setter raises PropertyChanged, so the bound controls receive the restored values.
        选中音符数 = 旧选中音符数;
        选中音符的标签 = 旧标签;
        选中音符的路径 = 旧路径;
        编号列表选中项 = 旧编号;
        选中音符的音量 = 旧音量;

        更新音符属性信息();
    }

    private void 更新音符属性信息()
    {
        // It does nothing unless the note-properties tab is the one showing.
        if (LeftTabControl.SelectedItem != 音符属性) return;
        // 先更新文本框的内容
        if (音符属性.Content is StackPanel stackPanel)
        {
            // Only TextBoxes and Labels that sit directly inside the StackPanels nested one level
            // in the tab have their targets re-read from their bindings.
            foreach (var childStackPanel in stackPanel.Children.OfType<StackPanel>())
            foreach (var child in childStackPanel.Children)
                if (child is TextBox textBox)
                {
                    var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                    binding?.UpdateTarget();
                }
                else if (child is Label label)
                {
                    var binding = label.GetBindingExpression(ContentProperty);
                    binding?.UpdateTarget();
                }

            // 手动更新音符值列表的绑定源，以确保它反映最新的音符数据
            var listBoxBinding = 音符值列表.GetBindingExpression(ListBox.SelectedItemProperty);
            listBoxBinding?.UpdateTarget();

            // 确保UI都刷新后再确保选中项被滚动到可见区域
            if (编号列表选中项 != null && 音符编号选项!.Contains(编号列表选中项))
                音符值列表.ScrollIntoView(编号列表选中项);
        }
    }


    /// <summary>
    /// 处理音符值列表选中项改变事件，更新右侧面板显示的音符属性
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListBox_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
    {
        if (音符值列表.SelectedItem is not NoteItem selectedItem) return;
        var selectedIndex = selectedItem.Value;
        // List Value is zero-based and 音符编号 is one-based, so row Value 0 looks up note 1.
        var noteData = _noteDataList.Find(x => x.音符编号 == selectedIndex + 1);

        if (noteData != null)
        {
            选中音符的标签 = noteData.标签名;
            选中音符的路径 = noteData.文件名;
            选中音符的音量 = noteData.音量;
        }
        else
        {
            // When no note data exists for the row, the fields fall back to empty text and volume
            // 100. The snapshot is not retaken here, so values that differ from it enable Apply.
            选中音符的标签 = "";
            选中音符的路径 = "";
            选中音符的音量 = 100;
        }

        // This skips the update when the main window or its manager is null.
        if (_mainWindow is not { 主管理器: not null }) return;
        _mainWindow.主管理器.当前选中的WAV_BMP_AVI列表行编号0至1294 = selectedIndex + 1;
    }

    private void BGMEditListTab_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (LeftTabControl.SelectedItem == 音符属性) 更新音符属性信息();
    }


    /// <summary>
    /// 当选中音符改变时，更新右侧面板显示属性
    /// </summary>
    /// <param name="选中音符计数"></param>
    /// <param name="音符标签"></param>
    /// <param name="音符路径"></param>
    /// <param name="音符音量"></param>
    /// <param name="音符值"></param>
    /// <param name="音符数据列表"></param>
    public void 更新音符属性UI(string 选中音符计数, string 音符标签, string 音符路径, double 音符音量, int 音符值,
        List<DTX文件.音符数据>? 音符数据列表)
    {
        选中音符数 = "选中音符：" + 选中音符计数;
        选中音符的标签 = 音符标签;
        选中音符的路径 = 音符路径;
        选中音符的音量 = 音符音量;

        // A null list updates only the text fields and leaves the cached data, the rows and the
        // snapshot as they were.
        if (音符数据列表 == null)
            return;
        _noteDataList = 音符数据列表;
        音符编号选项!.Clear();
        for (var i = 0; i < 36; i++)
        {
            // When a number has no entry, a newly constructed 音符数据 supplies its 标签名 for the row
            // text.
            var noteData = 音符数据列表.Find(x => x.音符编号 == i + 1);

            noteData ??= new DTX文件.音符数据();

            音符编号选项.Add(new NoteItem { Value = i, DisplayText = $"{i + 1:00}   {noteData.标签名}" });
        }

        // With 音符值 7 the row with Value 6 ("07") is chosen. A value with no matching row, such as
        // 0, selects the first row.
        编号列表选中项 = 音符编号选项.FirstOrDefault(item => item.Value == 音符值 - 1)
                         ?? 音符编号选项.FirstOrDefault();

        if (编号列表选中项 != null)
        {
            音符值列表.ScrollIntoView(编号列表选中项);
        }

        // The snapshot reflects the freshly loaded note, so Apply stays disabled until something
        // is edited.
        SaveOldValues();
    }

    public void 取消选中项()
    {
        选中音符数 = "未选中音符";
        选中音符的标签 = "";
        选中音符的路径 = "";
        选中音符的音量 = 100;
        // Clearing the rows while retaking the snapshot leaves the panel empty with Apply
        // disabled.
        音符编号选项!.Clear();
        SaveOldValues();

        // 手动触发命令的可执行性状态更新
        CommandManager.InvalidateRequerySuggested();
    }
}

/*
 * Acts as the editor's central coordinator. It takes the canvas, scroll viewer, placeholder and
 * properties panel from the main window, creates the audio, score, undo/redo, selection, edit and
 * play managers, and routes file, bar and chip commands through them. Construction only wires
 * these objects; 初始化 must run next, because it creates the clipboard and fills the lookup lists
 * that 显示音符属性 hands to the panel. Bar edits and chip deletion record undo cells, some inside a
 * transaction, then set 需要保存 and redraw the canvas. The shared chart state is 当前打开的文件 plus the bar
 * dictionary held by 谱面管理.
 */
using System.IO;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using DTXEditor.Source.CustomControl;
using DTXEditor.Source.UndoRedo;
using System;
using System.Collections.Generic;
using Ookii.Dialogs.Wpf;
using System.Windows.Shapes;

namespace DTXEditor.Source;

public class C主管理器 : IDisposable
{
    private bool _需要保存;

    /// <summary>
    /// The setter refreshes the window title on every assignment, even when the value does not
    /// change, so the title stays in step with the unsaved state.
    /// </summary>
    public bool 需要保存
    {
        get => _需要保存;
        set
        {
            _需要保存 = value;
            _主窗体.刷新应用程序标题();
        }
    }

    /// <summary>
    /// Order is free placement first, then 4 to 64 divisions per bar; 更改粒度 maps these same setting
    /// strings back to numbers.
    /// </summary>
    public string[] 粒度 =
    [
        Properties.Settings.Default.粒度_自由,
        Properties.Settings.Default.粒度_小节4,
        Properties.Settings.Default.粒度_小节8,
        Properties.Settings.Default.粒度_小节12,
        Properties.Settings.Default.粒度_小节16,
        Properties.Settings.Default.粒度_小节24,
        Properties.Settings.Default.粒度_小节32,
        Properties.Settings.Default.粒度_小节48,
        Properties.Settings.Default.粒度_小节64
    ];

    public string[] 缩放 =
    [
        Properties.Settings.Default.编辑视图_时间模式_按直线速度,
        Properties.Settings.Default.编辑视图_时间模式_按等间隔时间,
        Properties.Settings.Default._20秒,
        Properties.Settings.Default._10秒,
        Properties.Settings.Default._5秒,
        Properties.Settings.Default._3秒,
        Properties.Settings.Default._2秒,
        Properties.Settings.Default._1秒,
        Properties.Settings.Default._0_5秒,
        Properties.Settings.Default._0_25秒
    ];

    /// <summary>
    /// 初始化 turns position i into chip value i+1, so the twelve named entries take values 1 to 12.
    /// The seven empty strings fill values 13 to 19, which leaves 短5连符 at 20 and 中间 at 21.
    /// </summary>
    public string[] 轻重音说明 =
    [
        Properties.Settings.Default.KeySound_轻音,
        Properties.Settings.Default.KeySound_重音,
        Properties.Settings.Default.KeySound_掩盖音敲击,
        Properties.Settings.Default.KeySound_掩盖音放开,
        Properties.Settings.Default.KeySound_掩盖音重复敲击,
        Properties.Settings.Default.Beam_结束,
        Properties.Settings.Default.Beam_开始_符1左半边,
        Properties.Settings.Default.Beam_开始_符1右半边,
        Properties.Settings.Default.Beam_开始_符2左半边,
        Properties.Settings.Default.Beam_开始_符2右半边,
        Properties.Settings.Default.Beam_开始_符3左半边,
        Properties.Settings.Default.Beam_开始_符3右半边,
        "", "", "", "", "", "", "",
        Properties.Settings.Default.Beam_短5连符,
        Properties.Settings.Default.Beam_中间,
    ];

    /// <summary>
    /// Filled by 初始化 from 轻重音说明. 显示音符属性 passes this list to the panel as the choices for
    /// SoftHeavySound chips.
    /// </summary>
    private List<DTX文件.音符数据> s轻重音 = new List<DTX文件.音符数据>();

    public string[] 连音说明 =
    [
        Properties.Settings.Default.LinkLine_WAV_BMP无效果,
        Properties.Settings.Default.LinkLine_WAV_BMP新增差分,
    ];

    /// <summary>
    /// Choices list for LinkLineB and LinkLineS chips. It is built from 连音说明 with values starting
    /// at 1.
    /// </summary>
    private List<DTX文件.音符数据> s连音 = new List<DTX文件.音符数据>();

    public string[] 左右手说明 =
    [
        Properties.Settings.Default.左右手_左手,
        Properties.Settings.Default.左右手_右手,
        Properties.Settings.Default.左右手_右手反转,
    ];

    /// <summary>
    /// Choices list for LeftRightHand chips. It is built from 左右手说明 with values 1 to 3.
    /// </summary>
    private List<DTX文件.音符数据> s左右手 = new List<DTX文件.音符数据>();

    public string[] 符杆方向说明 =
    [
        Properties.Settings.Default.符杆方向_通常,
        Properties.Settings.Default.符杆方向_上
    ];

    /// <summary>
    /// Choices list for StickDirection chips. It is built from 符杆方向说明 with values 1 and 2.
    /// </summary>
    private List<DTX文件.音符数据> s符杆方向 = new List<DTX文件.音符数据>();

    #region [ public ]

    /// <summary>
    /// These four references come from the window in the constructor and never change afterwards.
    /// </summary>
    public readonly MainWindow _主窗体;
    public readonly DTXEditor.Source.CustomControl.CustomDrawingCanvas _画布;
    public readonly ScrollViewer _垂直滚动条;
    public readonly Rectangle _滚动条占位符;

    public readonly FileAndNotePropertiesControl _属性面板;
    public CC音频管理 音频管理;
    public CC谱面管理 谱面管理;
    public 编辑器模式 当前编辑器模式;
    public 编辑器模式 _启动游戏时的编辑器模式;
    public DTXEditor.Source.UndoRedo.CUndoRedoMgr 撤销重做管理;
    public CC选择模式管理 选择模式管理;
    public CC编辑模式管理 编辑模式管理;
    public CC游戏模式 游戏模式管理;
    public CClipboard clipboard;

    public int 当前选中的WAV_BMP_AVI列表行编号0至1294 = 1;    // #00001～   // 0～1294 (AVI: 0000～0295 / BMP: 0000～1294 / WAV: 0000～1294(001～ZZZ)
    /// <summary>
    /// Written only by 更改粒度; 0 stands for free placement, otherwise it is the number of grid
    /// divisions per bar.
    /// </summary>
    public int 当前粒度_4to64or0; // 4 8 12 16 24 32 48 64 or 0 (粒度_auto)
    public int 当前缩放倍率 = 1;   // 1, 2, 4, ...

    public DTX文件 当前打开的文件;

    public decimal 当前BPM = 120m;  // used as a seed for created BPM Chips (no UI binding, to prevent accidental edit)

    // 右クリック変数 -----------------

    public System.Windows.Point 選択模式打开上下文菜单时的鼠标位置 = new Point(0, 0);

    public bool 是否播放音符 = true; // 编辑界面下新放置音符时时候自动播放该音符

    #endregion

    // ==================================================================================================================================================
    #region [ constructor ]

    public C主管理器(MainWindow window)
    {
        // A null window throws before any other field is set, so no manager is created against a
        // missing window.
        _主窗体 = window ?? throw new ArgumentNullException(nameof(window));

        // フレームワーク初期化 --------------------
        _画布 = window.DrawingCanvas;
        _垂直滚动条 = window.ScrollViewer;
        _滚动条占位符 = window.PlaceholderRectangle;
        _属性面板 = window.PropertiesControl;
        // Audio output is opened with the WASAPI device type; 初始化 performs its setup later.
        音频管理 = new CC音频管理(CC音频管理.AudioDeviceType.WASAPI);
        // The score manager is created before the three mode managers, and each of them receives
        // this coordinator.
        谱面管理 = new CC谱面管理(this);
        撤销重做管理 = new CUndoRedoMgr();

        选择模式管理 = new CC选择模式管理(this);
        编辑模式管理 = new CC编辑模式管理(this);
        游戏模式管理 = new CC游戏模式(this);
    }
    #endregion

    /// <summary>
    /// Must follow the constructor and precede clipboard or property-panel use. It starts audio and
    /// score state, installs an empty unsaved file (null path) and rebuilds the four lookup lists.
    /// Each list is cleared first, so calling this again does not duplicate entries.
    /// </summary>
    public void 初始化()
    {
        clipboard = new CClipboard(this);

        音频管理.初始化();
        谱面管理.初始化();

        当前打开的文件 = new DTX文件(谱面管理, null);

        // 轻重音
        s轻重音.Clear();
        // Example: 连音说明 has two entries, so s连音 gets values 1 and 2 with labels taken from the
        // settings.
        for (int i = 0; i < 轻重音说明.Length; i++)
            s轻重音.Add(new DTX文件.音符数据 { 音符编号 = i + 1, 标签名 = 轻重音说明[i], 文件名 = string.Empty });

        // 連音
        s连音.Clear();
        for (int i = 0; i < 连音说明.Length; i++)
            s连音.Add(new DTX文件.音符数据 { 音符编号 = i + 1, 标签名 = 连音说明[i], 文件名 = string.Empty });

        // 左右手
        s左右手.Clear();
        for (int i = 0; i < 左右手说明.Length; i++)
            s左右手.Add(new DTX文件.音符数据 { 音符编号 = i + 1, 标签名 = 左右手说明[i], 文件名 = string.Empty });

        // 符杆方向
        s符杆方向.Clear();
        for (int i = 0; i < 符杆方向说明.Length; i++)
            s符杆方向.Add(new DTX文件.音符数据 { 音符编号 = i + 1, 标签名 = 符杆方向说明[i], 文件名 = string.Empty });

        // Clears the static flag on the undo/redo manager, so a new session does not start marked
        // as having just undone or redone.
        CUndoRedoMgr.是否刚执行UndoRedo = false;
    }
    // 新建曲谱 --------------------

    public void 新建曲谱()
    {
        // プレイ停止
        if (游戏模式管理._游戏运行中 || 游戏模式管理._暂停中)
        {
            // Playback is stopped before the score is reset, so play mode does not keep running
            // over bars that are about to be replaced.
            游戏模式管理.停止游戏();
        }

        // 各数値の初期化
        谱面管理.初始化();
        // Undo history is discarded because its entries refer to bars of the previous chart.
        撤销重做管理.t清空();
        当前打开的文件 = new DTX文件(谱面管理, null);

        // The seed BPM for new BPM chips follows the new file's starting BPM.
        当前BPM = 当前打开的文件.初始BPM;
        // Rebinding makes the file properties tab edit the new file object instead of the old one.
        _主窗体.主管理器._属性面板.文件属性.DataContext = 当前打开的文件;

        _画布.重置滚动条高度并移动到开头();
    }

    // 打开曲谱 --------------------

    public void 打开曲谱(string fullPath)
    {
        // プレイ停止
        if (游戏模式管理._游戏运行中 || 游戏模式管理._暂停中)
        {
            游戏模式管理.停止游戏();
        }

        // 变数初始化 ---------------
        _属性面板.取消选中项();

        // テキストファイルを開く
        var reader = new StreamReader(fullPath, System.Text.Encoding.UTF8);
        // The whole file is read as UTF-8 before any chart state is reset, so a read failure
        // leaves the current score in place.
        string strAllText = reader.ReadToEnd();
        reader.Close();

        // Score and undo state are cleared before the new DTX文件 parses the text, so parsing fills
        // empty structures.
        谱面管理.初始化();
        撤销重做管理.t清空();

        // DTXデータ構造に変換する
        当前打开的文件 = new DTX文件(谱面管理, fullPath);
        // DTX输入 receives the text by reference and builds the bars and chips that the score
        // manager holds.
        当前打开的文件.DTX输入(ref strAllText);

        当前BPM = 当前打开的文件.初始BPM;
        _主窗体.主管理器._属性面板.文件属性.DataContext = 当前打开的文件;

        _画布.重置滚动条高度并移动到开头();
    }

    public void 保存曲谱(string fullPath)
    {
        //用拖的时候Stop(); 否则编辑会出bug
        if (游戏模式管理._游戏运行中 || 游戏模式管理._暂停中)
        {
            游戏模式管理.停止游戏();
        }

        // データをDTXファイル形式に変換して出力する ---------------
        当前打开的文件._文件路径 = fullPath;

        // The false argument truncates any existing file, so the output fully replaces it. The
        // stored path is updated first, so later saves go to the new location.
        var writer = new StreamWriter(当前打开的文件._文件路径, false, System.Text.Encoding.UTF8);
        当前打开的文件.DTX输出(writer, false);
        writer.Close();
        // Only the undo/redo buttons are refreshed here; 需要保存 is not changed.
        _主窗体.t设置UndoRedo的GUI启用禁用状态();
    }

    // 更改粒度

    public void 更改粒度(string selectedGranularity)
    {
        int grid = 16;

        // Compares against the localized setting strings. Any text that matches none of them,
        // including null, falls back to 16.
        grid = selectedGranularity switch
        {
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节4 => 4,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节8 => 8,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节12 => 12,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节16 => 16,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节24 => 24,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节32 => 32,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节48 => 48,
            _ when selectedGranularity == Properties.Settings.Default.粒度_小节64 => 64,
            _ when selectedGranularity == Properties.Settings.Default.粒度_自由 => 0,

            _ => 16
        };

        当前粒度_4to64or0 = grid;

        // 0 gives a one-unit guide step for free placement. Any other value divides the standard
        // bar height with integer division, so a remainder is dropped.
        谱面管理.当前引导格一格的高度 = grid == 0 ? 1 : CC小节.标准高度Grid / grid;
    }

    /// <summary>
    /// Rescales bars from 小节编号0至3599 up to that bar, or up to the last bar when 是否后续变更 is set. It
    /// then rebuilds every chip on the lane named "L6": copies are shifted, all originals are
    /// deleted with undo records, and the copies are placed again through the edit manager.
    /// </summary>
    public void 变更小节长度(int 小节编号0至3599, float 倍率, bool 是否后续变更, int 基础节拍 = 8)
    {
        int 开始 = 小节编号0至3599;
        int 结束 = 是否后续变更 ? 谱面管理.获取最大小节编号() : 小节编号0至3599;

        // Gathers the lane's chips from every bar, not only from the rescaled range, because all
        // of them are deleted and re-placed afterwards.
        int targetLane = 谱面管理.获取轨道编号从名称("L6");
        List<CC音符> list = new();
        foreach (var kv in 谱面管理.小节字典)
        {
            CC小节 b = kv.Value;
            for (int j = 0; j < b.音符列表.Count; j++)
            {
                if (b.音符列表[j].轨道编号0至 == targetLane)
                {
                    list.Add(b.音符列表[j]);
                }
            }
        }

        // 倍率変更 小節単位
        for (int i = 开始; i <= 结束; i++)
        {
            var 小节 = 谱面管理.获取小节(i);
            // A missing bar ends the whole method. Bars already rescaled stay changed, and the
            // lane rebuild below does not run.
            if (小节 == null) return;

            // Heights are rounded to whole grid units. Example: going from scale 1.0 to 0.5 gives
            // n从 = standard height, n到 = that height halved and rounded, and 差分 = the difference,
            // which is positive when the bar shrinks.
            var n从 = (int)(小节.小节缩放 * CC小节.标准高度Grid + 0.5);
            var n到 = (int)(倍率 * CC小节.标准高度Grid + 0.5);
            var 差分 = n从 - n到;

            // Each bar's rescale records its own undo transaction, separate from the lane rebuild
            // transaction opened below.
            t小节长度更改_小节单位(i, 倍率, 基础节拍);

            // Always measured from the starting bar, after that bar has already been resized.
            int 该小节在谱面开头到上边缘的网格 = 谱面管理.获取小节网格顶部位置(开始);

            for (int i2 = 0; i2 < list.Count; i2++)
            {
                // While handling a later bar, every collected chip is shifted. While handling the
                // starting bar, only chips whose position lies past its top plus its new height
                // are shifted, so positions are compared as counted from the chart start.
                if (i > 开始 ||
                    (i == 开始 && 该小节在谱面开头到上边缘的网格 + n到 < list[i2].位置Grid))
                {
                    // A copy replaces the list entry, so the chips still in the bars keep their
                    // old positions until they are recorded and deleted below.
                    CC音符 cc = new();
                    cc.复制自(list[i2]);
                    cc.位置Grid += 差分;
                    list[i2] = cc;
                }
            }
        }

        // 清理节奏变化
        撤销重做管理.t开始事务记录();
        foreach (var kv in 谱面管理.小节字典)
        {
            CC小节 b = kv.Value;
            for (int j = 0; j < b.音符列表.Count; j++)
            {
                CC音符 N = b.音符列表[j];
                if (N.轨道编号0至 == targetLane)
                {
                    CC音符 data = new();
                    data.复制自(N);
                    CChipUndoRedo chipUndoRedo = new(b.小节编号0至3599, data);
                    撤销重做管理.t添加节点(new CUndoRedoCell<CChipUndoRedo>(null, 谱面管理.ChipDeleteUndo, 谱面管理.ChipDeleteRedo, chipUndoRedo, chipUndoRedo));
                    // After a removal the index is reset to -1, which the loop increment turns
                    // into 0. The scan restarts, so no chip is skipped when the list shifts.
                    b.音符列表.RemoveAt(j);
                    j = -1;
                }
            }
        }

        foreach (CC音符 N in list)
        {
            // Re-placing goes through the edit manager's beat-chip placement, using the shifted
            // position, value and 表/里 flag of each copy.
            编辑模式管理.t配置Beat音符(N.位置Grid, N.值1至1295, N.值, N.是里面);
        }

        需要保存 = true;

        // The transaction closes only after all deletions and re-placements, so one undo step
        // covers the lane rebuild.
        撤销重做管理.t结束事务记录();

        list.Clear();
        list = null;

        _主窗体.t设置UndoRedo的GUI启用禁用状态();
        // Scroll height is recomputed because bar heights changed, while the view keeps its
        // current position.
        _画布.重置滚动条高度并停留在当前位置();
        _画布.InvalidateVisual();
    }

    /// <summary>
    /// Records old and new scale as one undo cell, applies the scale and base beat, then deletes,
    /// with undo records, every chip whose in-bar position no longer fits the scaled height. All of
    /// this forms one transaction; a missing bar does nothing.
    /// </summary>
    public void t小节长度更改_小节单位(int 小节编号, float 倍率, int 基础节拍 = 8)
    {
        var 小节 = 谱面管理.获取小节(小节编号);
        if (小节 == null) return;

        撤销重做管理.t开始事务记录();
        CBarUndoRedo CBarUndoRedo旧 = new(小节.小节编号0至3599, 小节.小节缩放);
        CBarUndoRedo CBarUndoRedo新 = new(小节.小节编号0至3599, 倍率);
        撤销重做管理.t添加节点(new CUndoRedoCell<CBarUndoRedo>(
            null,
            谱面管理.t小节长度变更Undo,
            谱面管理.t小节长度变更Redo,
            CBarUndoRedo旧,
            CBarUndoRedo新));
        小节.小节缩放 = 倍率;
        小节.基础节拍 = 基础节拍;

        for (int i = 0; i < 小节.音符列表.Count; i++)
        {
            CC音符 N = 小节.音符列表[i];
            // The comparison uses the height after the new scale is set, so shrinking a bar drops
            // chips that fell past its end.
            if (N.位置Grid >= 小节.乘上倍率之后的Grid高度)
            {
                CC音符 data = new CC音符();
                data.复制自(N);
                CChipUndoRedo chipRedo = new(小节.小节编号0至3599, data);
                撤销重做管理.t添加节点(new CUndoRedoCell<CChipUndoRedo>(
                    null,
                    谱面管理.ChipDeleteUndo,
                    谱面管理.ChipDeleteRedo,
                    chipRedo,
                    chipRedo));
                小节.音符列表.RemoveAt(i);
                // Resetting to -1 restarts the scan from the first chip after each removal.
                i = -1;
            }
        }

        撤销重做管理.t结束事务记录();
        _主窗体.t设置UndoRedo的GUI启用禁用状态();
    }

    /// <summary>
    /// Summarizes every selected chip except BPM and BPMEx ones for the panel. The first chip sets
    /// the value, label, path, volume and choices list. Each later chip turns the value into -1 and
    /// the label or path into null wherever it differs, so the panel can show mixed values.
    /// </summary>
    public void 显示音符属性()
    {
        _属性面板.LeftTabControl.SelectedIndex = 1;

        int n音符値 = 0;
        string 标签名称 = null;
        string 文件路径 = null;
        double 音符音量 = 100.0;
        int count = 0;
        List<DTX文件.音符数据> s音符数据 = null;

        // Bars are looked up by key i, which holds only while bar numbers run from 0 with no gaps.
        // Insert and delete below renumber bars so no gap opens.
        for (int i = 0; i < 谱面管理.小节字典.Count; i++)
        {
            var 小节 = 谱面管理.小节字典[i];
            for (int j = 0; j < 小节.音符列表.Count; j++)
            {
                var chip = 小节.音符列表[j];
                if (!chip.已选择 || chip[EChannel.BPM] || chip[EChannel.BPMEx]) continue;

                count++;
                if (count == 1)
                {
                    n音符値 = chip.值1至1295;
                    if (chip[EChannel.BGM] || 谱面管理.是鼓音符(chip))
                    {
                        DTX文件.WAV数据 WAV = 当前打开的文件.WAV列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (WAV != null)
                        {
                            标签名称 = WAV.标签名;
                            文件路径 = WAV.文件名;
                            音符音量 = WAV.音量;
                        }

                        // Cast and ToList build a new list of the base record type for the panel.
                        s音符数据 = 当前打开的文件.WAV列表.Cast<DTX文件.音符数据>().ToList();
                    }
                    else if (谱面管理.是背景图(chip))
                    {
                        DTX文件.BMP数据 BMP = 当前打开的文件.BMP列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (BMP != null)
                        {
                            标签名称 = BMP.标签名;
                            文件路径 = BMP.文件名;
                        }

                        s音符数据 = 当前打开的文件.BMP列表.Cast<DTX文件.音符数据>().ToList();
                    }
                    else if (chip[EChannel.Movie])
                    {
                        DTX文件.AVI数据 AVI = 当前打开的文件.AVI列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (AVI != null)
                        {
                            标签名称 = AVI.标签名;
                            文件路径 = AVI.文件名;
                        }

                        s音符数据 = 当前打开的文件.AVI列表.Cast<DTX文件.音符数据>().ToList();
                    }
                    else if (chip[EChannel.SoftHeavySound])
                    {
                        // The prepared list itself is passed, not a copy.
                        s音符数据 = s轻重音;
                    }
                    else if (chip[EChannel.LinkLineB] || chip[EChannel.LinkLineS])
                    {
                        s音符数据 = s连音;
                    }
                    else if (chip[EChannel.LeftRightHand])
                    {
                        s音符数据 = s左右手;
                    }
                    else if (chip[EChannel.StickDirection])
                    {
                        s音符数据 = s符杆方向;
                    }
                }
                else
                {
                    // Example: selected chips with values 5, 5 and 7 end with -1, which marks a
                    // mixed value.
                    if (n音符値 != chip.值1至1295)
                        n音符値 = -1;

                    string b标签名称 = null;
                    string b文件路径 = null;

                    if (chip[EChannel.BGM] || 谱面管理.是鼓音符(chip))
                    {
                        DTX文件.WAV数据 WAV = 当前打开的文件.WAV列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (WAV != null)
                        {
                            b标签名称 = WAV.标签名;
                            b文件路径 = WAV.文件名;
                        }
                    }
                    else if (谱面管理.是背景图(chip))
                    {
                        DTX文件.BMP数据 BMP = 当前打开的文件.BMP列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (BMP != null)
                        {
                            b标签名称 = BMP.标签名;
                            b文件路径 = BMP.文件名;
                        }
                    }
                    else if (chip[EChannel.Movie])
                    {
                        DTX文件.AVI数据 AVI = 当前打开的文件.AVI列表.Find(n => n.音符编号 == chip.值1至1295);
                        if (AVI != null)
                        {
                            b标签名称 = AVI.标签名;
                            b文件路径 = AVI.文件名;
                        }
                    }
                    // For a later chip outside the WAV, BMP and AVI cases, both b values stay
                    // null, so a label or path taken from the first chip is cleared. Volume is
                    // never compared and keeps the first chip's value.
                    if (标签名称 != b标签名称) 标签名称 = null;
                    if (文件路径 != b文件路径) 文件路径 = null;
                }
            }
        }

        // The count goes to the panel as text, together with the choices list that matches the
        // first chip's kind.
        _属性面板.更新音符属性UI(count.ToString(), 标签名称, 文件路径, 音符音量, n音符値, s音符数据);
    }
    /// <summary>
    /// Applies the panel values to each selected chip other than BPM and BPMEx. For WAV, BMP or AVI
    /// chips with a non-null path, the definition for that number is replaced. Every such chip then
    /// takes the value, even when no definition changes. No undo record is made.
    /// </summary>
    public void 应用音符属性(string 音符标签, string 音符路径, double 音符音量, int 音符值)
    {
        int n音符値 = 音符值;

        for (int i = 0; i < 谱面管理.小节字典.Count; i++)
        {
            var 小节 = 谱面管理.小节字典[i];
            for (int j = 0; j < 小节.音符列表.Count; j++)
            {
                CC音符 chip = 小节.音符列表[j];
                //鼠标选中了BPM、BPMEx通道的音符的时候不应该处理数据，很多地方都依赖chipn値1至1295来获取BPMEx，如果改动了会出现BPM错误之类的问题
                if (chip.已选择 && !chip[EChannel.BPMEx] && !chip[EChannel.BPM])
                {
                    if ((chip[EChannel.BGM] || 谱面管理.是鼓音符(chip)) && 音符路径 != null)
                    {
                        // Removing every entry with the number before adding one leaves exactly
                        // one definition for it, even when several selected chips repeat the
                        // replacement.
                        当前打开的文件.WAV列表.RemoveAll(n => n.音符编号 == n音符値);
                        var WAV = new DTX文件.WAV数据
                        {
                            音符编号 = n音符値,
                            标签名 = 音符标签,
                            文件名 = 音符路径,
                            音量 = 音符音量
                        };
                        当前打开的文件.WAV列表.Add(WAV);
                    }
                    else if (谱面管理.是背景图(chip) && 音符路径 != null)
                    {
                        当前打开的文件.BMP列表.RemoveAll(n => n.音符编号 == n音符値);
                        DTX文件.BMP数据 BMP = new()
                        {
                            音符编号 = n音符値,
                            标签名 = 音符标签,
                            文件名 = 音符路径
                        };
                        当前打开的文件.BMP列表.Add(BMP);
                    }
                    else if (chip[EChannel.Movie] && 音符路径 != null)
                    {
                        当前打开的文件.AVI列表.RemoveAll(n => n.音符编号 == n音符値);
                        DTX文件.AVI数据 AVI = new()
                        {
                            音符编号 = n音符値,
                            标签名 = 音符标签,
                            文件名 = 音符路径
                        };
                        当前打开的文件.AVI列表.Add(AVI);
                    }
                    // Runs for every selected chip that passed the check above, including channels
                    // that have no definition list.
                    chip.值1至1295 = n音符値;
                }
            }
        }
        需要保存 = true;
        _画布.InvalidateVisual();
    }

    public void 显示选择模式的上下文菜单(int x, int y)
    {
        // The click point is kept in the public field so later menu commands can use where the
        // menu was opened.
        選択模式打开上下文菜单时的鼠标位置 = new Point(x, y);

        int 轨道编号0至 = 谱面管理.返回X坐标点所处的轨道编号((int)選択模式打开上下文菜单时的鼠标位置.X);
        // A negative lane index means the point is outside every lane, and the lane name is then
        // empty.
        string LaneName = 轨道编号0至 < 0 ? "" : 谱面管理.轨道列表[轨道编号0至].轨道名称;

        int n小节線から現在の行grid単位 = 谱面管理.返回Y坐标点所在的网格_引导宽度单位((int)選択模式打开上下文菜单时的鼠标位置.Y);

        // No menu opens when the point is beyond every bar.
        CC小节 CBarTemp = 谱面管理.获取网格顶部小节(n小节線から現在の行grid単位);
        if (CBarTemp == null)
            return;

        string barNumStr = CC变换.小节编号转为三字符返回(CBarTemp.小节编号0至3599);

        // The menu comes from the window's resources, and its items are found by Name, so changing
        // those names turns the matching header update into a no-op.
        var contextMenu = _主窗体.scoreContextMenu.Resources["ScoreAreaContextMenu"] as ContextMenu;
        if (contextMenu == null) return;

        var paste = contextMenu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "Paste");
        var measure = contextMenu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "Measure");
        var insertBar = contextMenu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "InsertBar");

        if (paste != null)
        {
            var tempHeader = paste.Header.ToString();
            // Headers are rewritten in place each time. The text in parentheses starting with
            // "Lane" becomes "Lane" followed directly by the lane name.
            tempHeader = System.Text.RegularExpressions.Regex.Replace(tempHeader, @"\(Lane.+?\)", "(Lane" + LaneName + ")");
            paste.Header = tempHeader;
        }

        if (measure != null)
        {
            var tempHeader = measure.Header.ToString();
            // Only a '#' followed by three digits is replaced with the three-character bar number.
            tempHeader = System.Text.RegularExpressions.Regex.Replace(tempHeader, @"\#\d{3}", "#" + barNumStr);
            measure.Header = tempHeader;
        }

        if (insertBar != null)
        {
            var tempHeader = insertBar.Header.ToString();
            tempHeader = System.Text.RegularExpressions.Regex.Replace(tempHeader, @"\#\d{3}", "#" + barNumStr + "");
            insertBar.Header = tempHeader;
        }

        // Anchoring to the canvas before opening places the menu relative to the score area.
        contextMenu.PlacementTarget = _画布;
        contextMenu.IsOpen = true;
    }

    public void 谱面_插入小节(int n插入位置的小节编号)
    {
        // Only the insert position is recorded, as a single undo cell outside any transaction.
        撤销重做管理.t添加节点(new CUndoRedoCell<int>(null, 谱面管理.t小节插入Undo, 谱面管理.t小节插入Redo, n插入位置的小节编号, n插入位置的小节编号));

        int 小节插入シフト数 = 1;

        //最終小節を追加する場合は８小節追加する
        if (谱面管理.获取最大小节编号() == n插入位置的小节编号)
            小节插入シフト数 = 8;

        // Moving from the highest bar downward frees each target key before another bar needs it,
        // so Add never meets an existing key.
        for (int n現在の小節番号 = 谱面管理.获取最大小节编号(); n現在の小節番号 >= n插入位置的小节编号; n現在の小節番号--)
        {
            var CBarTemp = 谱面管理.获取小节(n現在の小節番号);
            if (CBarTemp != null)
            {
                谱面管理.小节字典.Remove(n現在の小節番号);
                CBarTemp.小节编号0至3599 = n現在の小節番号 + 小节插入シフト数;
                谱面管理.小节字典.Add(CBarTemp.小节编号0至3599, CBarTemp);
            }
        }

        for (int i = 0; i < 小节插入シフト数; i++)
            谱面管理.小节字典.Add(n插入位置的小节编号 + i, new CC小节(n插入位置的小节编号 + i));

        _画布.InvalidateVisual();
        需要保存 = true;
    }

    /// <summary>
    /// Expects the bar to exist. Its chips are recorded and removed one by one, the bar deletion is
    /// recorded, and every later bar moves down one number, all as one transaction.
    /// </summary>
    public void 谱面_删除小节(int n删除位置的小节编号)
    {
        撤销重做管理.t开始事务记录();
        int last = 谱面管理.获取最大小节编号();
        CC小节 CBarTemp = 谱面管理.获取小节(n删除位置的小节编号);

        // Each chip is recorded as a deletion before it is removed, so undoing the transaction can
        // restore it after the bar comes back.
        while (CBarTemp.音符列表.Count > 0)
        {
            CC音符 data = new();
            data.复制自(CBarTemp.音符列表[0]);
            CChipUndoRedo chipRedo = new(CBarTemp.小节编号0至3599, data);
            撤销重做管理.t添加节点(new CUndoRedoCell<CChipUndoRedo>(null,
                                       谱面管理.ChipDeleteUndo,
                                       谱面管理.ChipDeleteRedo,
                                       chipRedo, chipRedo));
            CBarTemp.音符列表.RemoveAt(0);
        }

        撤销重做管理.t添加节点(new CUndoRedoCell<int>(null, 谱面管理.t小节删除Undo, 谱面管理.t小节删除Redo, n删除位置的小节编号, n删除位置的小节编号));

        谱面管理.小节字典.Remove(n删除位置的小节编号);

        // Ascending order works here because key n-1 was vacated just before bar n moves into it.
        for (int n = n删除位置的小节编号 + 1; n <= last; n++)
        {
            var CBarTemp2 = 谱面管理.获取小节(n);
            if (CBarTemp2 != null)
            {
                谱面管理.小节字典.Remove(n);
                --CBarTemp2.小节编号0至3599;
                谱面管理.小节字典.Add(CBarTemp2.小节编号0至3599, CBarTemp2);
            }
        }

        // Deleting the only bar leaves the chart with a new empty bar 0, so the score never has
        // zero bars.
        if (谱面管理.小节字典.Count == 0)
            谱面管理.小节字典.Add(0, new CC小节(0));

        撤销重做管理.t结束事务记录();
        _画布.InvalidateVisual();
        需要保存 = true;
    }

    public void 谱面_剪切()
    {
        // Copying must come first, because deletion removes the selected chips.
        谱面_复制();
        谱面_删除();
    }

    public void 谱面_复制()
    {
        clipboard.t将当前选中的音符复制到剪贴板();
        _主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();
        _画布.InvalidateVisual();
    }

    public void 谱面_粘贴(int n谱面开头到指定位置的网格)
    {
        CC小节 CBarTemp = 谱面管理.获取网格顶部小节(n谱面开头到指定位置的网格);

        if (CBarTemp == null)
        {
            return;
        }

        // Converts the absolute grid position into an offset inside the target bar. Example: a bar
        // whose top is at grid 384 and a target at grid 400 give an offset of 16.
        int n貼り付け対象の小節から指定位置までのgrid = n谱面开头到指定位置的网格 - 谱面管理.获取小节网格顶部位置(CBarTemp.小节编号0至3599);
        clipboard.t将音符从指定位置粘贴(CBarTemp, n貼り付け対象の小節から指定位置までのgrid);

        _主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

        _画布.InvalidateVisual();
    }

    /// <summary>
    /// Handles every selected chip in every bar within one transaction. Chips off lane "L8" are
    /// recorded and removed. Selected chips on that lane are not removed; their 表/里 state is
    /// flipped instead, and an undo cell records the flip.
    /// </summary>
    public void 谱面_删除()
    {
        撤销重做管理.t开始事务记录();

        foreach (var b in 谱面管理.小节字典)
        {
            var CBarTemp = b.Value;

            bool bChanged = false;
            bool isFinish = false;
            int n指定小节内の削除する特殊レーン番号 = 谱面管理.获取轨道编号从名称("L8");
            List<int> updatedIndices = new();
            // Each change breaks out and rescans the bar from the start. updatedIndices lets each
            // "L8" list position flip only once, because a flipped chip stays selected and would
            // otherwise flip again on every rescan. The loop ends when a full pass changes
            // nothing.
            while (isFinish == false)
            {
                isFinish = true;
                for (int i = 0; i < CBarTemp.音符列表.Count; i++)
                {
                    CC音符 N内部で使うchip = CBarTemp.音符列表[i];
                    if (N内部で使うchip.已选择)
                    {
                        CC音符 data = new();
                        data.复制自(N内部で使うchip);
                        CChipUndoRedo chipRedo = new(CBarTemp.小节编号0至3599, data);

                        if (N内部で使うchip.轨道编号0至 != n指定小节内の削除する特殊レーン番号)
                        {
                            撤销重做管理.t添加节点(new CUndoRedoCell<CChipUndoRedo>(null,
                                                       谱面管理.ChipDeleteUndo,
                                                       谱面管理.ChipDeleteRedo,
                                                       chipRedo, chipRedo));
                            CBarTemp.音符列表.Remove(N内部で使うchip);
                            isFinish = false;
                            bChanged = true;
                            break;
                        }

                        // It's solely used for fixed issue of editing chips during deletion #119
                        // replacement doesn't work in deletion phase because it always tries for Neck chip to exist
                        int index = CBarTemp.音符列表.IndexOf(N内部で使うchip);

                        // Check if this index has already been updated
                        if (!updatedIndices.Contains(index))
                        {
                            // Update the chip being used; the flip is recorded as 谱面管理.删除音符 records it
                            CChipPositionUndoRedo l = new(CBarTemp.小节编号0至3599, N内部で使うchip.轨道编号0至, N内部で使うchip.位置Grid, N内部で使うchip.值1至1295);
                            // The position and value are captured before the channel and flag
                            // change.
                            撤销重做管理.t添加节点(new CUndoRedoCell<CChipPositionUndoRedo>(null, 谱面管理.音符表里反转Undo, 谱面管理.音符表里反转Redo, l, l));
                            N内部で使うchip.通道编号00至FF = N内部で使うchip.是里面 ? 248 : 243;
                            N内部で使うchip.是里面 = !N内部で使うchip.是里面;
                            CBarTemp.音符列表[index] = N内部で使うchip; // Update the chip in the list directly

                            // Add the index to the list of updated indices
                            updatedIndices.Add(index);

                            isFinish = false;
                            bChanged = true;
                            break;
                        }
                    }
                }
            }
            updatedIndices.Clear();
            updatedIndices = null;


            // 需要保存 is set only when this bar actually changed.
            if (bChanged)
            {
                需要保存 = true;
            }
        }

        撤销重做管理.t结束事务记录();

        // Refreshing the edit buttons after deletion matters because the selection may now be
        // empty.
        _主窗体.t设置UndoRedo的GUI启用禁用状态();
        _主窗体.根据是否有选中的音符设置编辑GUI的启用或禁用();

        _画布.InvalidateVisual();
    }

    /// <summary>
    /// Opens the bar length dialog preset with the bar's current scale and with 后续变更 off.
    /// Cancelling, or a scale outside 0.5 to 2.0, returns without changing anything, and only
    /// out-of-range values show a message.
    /// </summary>
    public void 谱面_小节长度变更(CC小节 cs)
    {
        BarLengthChangeDialog dialog = new(cs.小节编号0至3599)
        {
            Owner = _主窗体,
            f倍率 = cs.小节缩放,
            b后续变更 = false,
        };

        if (dialog.ShowDialog() != true) return;

        if (dialog.f倍率 < 0.5f)
        {
            MessageBox.Show("倍率の最小値は 0.5倍 です。");
            return;
        }
        if (dialog.f倍率 > 2.0f)
        {
            MessageBox.Show("倍率の最大値は 2.0倍 です。");
            return;
        }

        // The base beat is always passed as 8 from here.
        变更小节长度(cs.小节编号0至3599, dialog.f倍率, dialog.b后续变更, 基础节拍: 8);

    }

    public void Dispose()
    {
        // Only the audio and play managers are disposed; null-conditional calls skip any that were
        // not created.
        音频管理?.Dispose();
        游戏模式管理?.Dispose();
    }
}

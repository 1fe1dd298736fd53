/*
 * Runs the editor's play mode: it scrolls the loaded chart upward at a speed derived from its BPM,
 * triggers note sounds as they reach a judgement line, and draws the moving chart. 从中间开始游戏
 * computes the elapsed time and BGM seek offset for the requested start position, loads the audio,
 * and then starts MainGameLoop on a worker thread. That loop recomputes 滚动位置Grid from wall-clock
 * time each frame, calls 检查音符播放, and asks the UI thread to redraw, which renders through 绘制. The
 * loop and the note checks share the fields 网格Grid偏移, 当前BPM速度 and 游戏开始时间 as a piecewise-linear
 * timeline that each BPM change rebases. Pause, resume and stop shift or cancel that timeline, and
 * Dispose makes every later call a no-op.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DTXEditor.Source.Sound;

namespace DTXEditor.Source
{
    public class CC游戏模式 : IDisposable
    {
        // 主管理器
        private readonly C主管理器 主管理器;
        /// <summary>
        /// Provides the measure dictionary, the measure lookups and all chart drawing helpers that
        /// this class only calls in sequence.
        /// </summary>
        private readonly CC谱面管理 谱面管理;

        private readonly CC音频管理 音频管理;

        // BPM同步相关
        private double 当前BPM;          // 当前BPM值
        /// <summary>
        /// Written by the game loop on a worker thread and read by 绘制 on the UI thread.
        /// </summary>
        private double 滚动位置Grid;        // 当前滚动位置（亚克）
        /// <summary>
        /// Scroll position at the moment the current BPM segment began, so the live position is
        /// this value plus 当前BPM速度 times the seconds since 游戏开始时间.
        /// </summary>
        private double 网格Grid偏移;        // 当BPM变化时，调整网格Grid偏移以保持视觉流速不变
        private double 已演奏时间;          // 从头演奏到开始位置所经过的时间（秒）
        private double 从中间开始演奏秒数;   // 背景音乐从中间开始播放的位置（秒）
        private double 当前BPM速度;       // 每秒移动的Grid数量 (BPM/ 60 * 48)
        private bool 游戏运行中;               // 游戏是否正在运行
        public bool _游戏运行中 { get => 游戏运行中; private set => 游戏运行中 = value; }
        private bool 暂停中;                // 游戏是否暂停
        public bool _暂停中 { get => 暂停中; private set => 暂停中 = value; }
        private DateTime 高精度计时器;       // 高精度计时器，用于平滑更新
        private DateTime 游戏开始时间;        // 游戏开始的真实时间
        private DateTime 游戏暂停时间;        // 游戏暂停游戏的真实时间
        private double 实际刷新频率;          // 当前帧率
        private double FPS统计时间;          // FPS统计时间
        private int 帧计数;              // 帧计数器
        private bool 已释放资源;             // 资源释放状态
        private int 中间演奏WAV编号;       // 用于从中间开始演奏，存储演奏的WAV编号
        private CancellationTokenSource 取消令牌源; // 用于控制游戏循环的取消令牌源
        private bool 从中间播放BGM; // 是否从中间播放背景音乐
        private bool 音频加载中; // 开始演奏后、音频加载完成前为true


        private double 播放速度倍数 = 1.0;              // 播放速度倍数
        /// <summary>
        /// One beat is 48 grids, so the judgement line sits one beat above the bottom of the
        /// canvas, and speed is 48 × BPM / 60 grids per second.
        /// </summary>
        private int 误差修正值 = 48;     // 误差修正值，与游戏模式的滚动偏差有关 必须是48的倍数
        /// <summary>
        /// Toggled every frame, so only every other loop iteration requests a repaint.
        /// </summary>
        private bool 是否刷新 = true;   // 是否刷新

        public CC游戏模式(C主管理器 主管理器)
        {
            this.主管理器 = 主管理器;
            this.谱面管理 = 主管理器.谱面管理;
            this.音频管理 = 主管理器.音频管理;

            滚动位置Grid = 0;
            // Equals 60 BPM (48 × 60 / 60) until a start call sets the real tempo.
            当前BPM速度 = 误差修正值;
            _游戏运行中 = false;
            _暂停中 = false;
            高精度计时器 = DateTime.Now;
            实际刷新频率 = 0;
            FPS统计时间 = 0;
            帧计数 = 0;
            已释放资源 = false;
            取消令牌源 = new CancellationTokenSource(); // 初始化取消令牌源
        }

        /// <summary>
        /// The parameter 滚动位置Grid shadows the field of the same name, so the bare name in this
        /// method means the requested start position and this.滚动位置Grid means the field.
        /// </summary>
        public void 从中间开始游戏(DTX文件 当前DTX文件,double 滚动位置Grid)
        {
            if (!_游戏运行中 && !音频加载中 && !已释放资源 && 当前DTX文件 != null) // 避免启动多个线程，和反复启动线程
            {
                if (_暂停中)
                {
                    // Resuming shifts 游戏开始时间 forward by the paused duration, so the scroll formula
                    // continues from where it stopped without a jump.
                    _游戏运行中 = true;
                    _暂停中 = false;
                    游戏开始时间 += DateTime.Now - 游戏暂停时间;
                    音频管理.播放所有音频();
                    return;
                }
                else
                {
                    主管理器._启动游戏时的编辑器模式 = 主管理器.当前编辑器模式;
                    主管理器.当前编辑器模式 = 编辑器模式.游戏模式;
                    主管理器.选择模式管理.取消所有音符选择();

                    // 重置取消令牌源
                    lock (取消令牌源)
                    {
                        // A stop call cancels the source, so a fresh one is needed before a new
                        // loop can run.
                        if (取消令牌源.IsCancellationRequested)
                        {
                            取消令牌源.Dispose();
                            取消令牌源 = new CancellationTokenSource();
                        }
                    }

                    从中间播放BGM = false;

                    重置音符状态();

                    // 初始化BPM
                    当前BPM = (double)主管理器.当前打开的文件.初始BPM;
                    // Example: an initial BPM of 120 gives 48 × 120 / 60 = 96 grids per second.
                    当前BPM速度 = 误差修正值 * (当前BPM / 60);
                    网格Grid偏移 = 0;
                    this.滚动位置Grid = 0;
                    已演奏时间 = 0;
                    double BGM开始时已演奏时间 = 0;

                    // Notes up to one beat past the start position count as already passed,
                    // because that is where the judgement line is at scroll 0.
                    double 从这里开始演奏 = 滚动位置Grid + 误差修正值;
                    int 小节偏移grid = 0;

                    // Measure offsets are accumulated in the order the dictionary yields the
                    // measures.
                    foreach (var kvp in 谱面管理.小节字典)
                    {
                        foreach (var 音符 in kvp.Value.音符列表)
                        {
                            double 实际位置 = 音符.位置Grid + 小节偏移grid;
                            if (实际位置 <= 从这里开始演奏)
                            {
                                音符.已播放 = true;
                                if (音符[EChannel.BPMEx] && 音符.值 > 0)
                                {
                                    this.滚动位置Grid = 实际位置;
                                    // Closes the previous tempo segment by converting its grid
                                    // length into seconds at that segment's speed before the new
                                    // BPM takes over.
                                    已演奏时间 += (this.滚动位置Grid - 网格Grid偏移) / 当前BPM速度;
                                    网格Grid偏移 += (this.滚动位置Grid - 网格Grid偏移); //赋值
                                    当前BPM = 音符.值;
                                    当前BPM速度 = 误差修正值 * (音符.值 / 60);

                                }
                                else if (音符[EChannel.BGM])
                                {
                                    this.滚动位置Grid = 实际位置;
                                    // Records when the last BGM note before the start point began,
                                    // so the BGM can be seeked to the right spot instead of
                                    // restarted.
                                    BGM开始时已演奏时间 = 已演奏时间 + (this.滚动位置Grid - 网格Grid偏移)/当前BPM速度;
                                    从中间播放BGM = true;
                                    中间演奏WAV编号 = 音符.值1至1295;
                                }
                            }

                        }
                        小节偏移grid += kvp.Value.乘上倍率之后的Grid高度;
                    }

                    // Example: at 120 BPM with no tempo changes and a start of 0, this adds 48 /
                    // 96 = 0.5 s. A BGM note at grid 0 then gives a seek of 0.5 s.
                    已演奏时间 += (从这里开始演奏 - 网格Grid偏移) / 当前BPM速度; // 把剩下的距离换算成时间
                    // The loop will start scrolling from the requested position, not from the
                    // judgement point.
                    网格Grid偏移 = 滚动位置Grid; //赋值

                    // These seconds come from the chart's tempos alone, because 播放速度倍数 is only
                    // applied when the callback recomputes the speed.
                    从中间开始演奏秒数 = 已演奏时间 - BGM开始时已演奏时间;
                    // Play state is set only inside the completion callback. Until audio loading
                    // finishes, the game counts as not running, and the loading flag blocks a
                    // second start call instead.
                    音频加载中 = true;
                    // Everything in this callback runs only after loading ends, including the
                    // start time, so time spent loading does not move the chart.
                    音频管理.加载所有音频(当前DTX文件 , () =>
                    {
                        音频加载中 = false;
                        _游戏运行中 = true;
                        游戏开始时间 = DateTime.Now; // 记录游戏开始时间

                        if (从中间播放BGM)
                        {
                            DTX文件.音符数据? WAV数据 = 主管理器.当前打开的文件.WAV列表.FirstOrDefault(x => x.音符编号 == 中间演奏WAV编号);
                            // The volume falls back to 40 when the WAV entry or its volume is
                            // absent.
                            Task.Run(() => 音频管理.从中间播放音频(中间演奏WAV编号.ToString(), 从中间开始演奏秒数, (int)(WAV数据?.音量 ?? 40), 播放速度倍数));
                        }

                        // Playback rate scales the tempo here, so 设置播放速度 takes effect at the next
                        // start or the next BPM change.
                        当前BPM速度  = 误差修正值 * (当前BPM* 播放速度倍数 / 60);
                        高精度计时器 = DateTime.Now; // 记录上一帧时间
                        FPS统计时间 = 0;
                        帧计数 = 0;

                        // Passing the token to Task.Run as well keeps the loop from starting if
                        // the source is already cancelled.
                        Task.Run(() => MainGameLoop(取消令牌源.Token), 取消令牌源.Token);
                    });
                }

                

            }
        }

        /// <summary>
        /// Only audio is paused. The loop keeps spinning but skips its work while 游戏运行中 is false.
        /// </summary>
        public void 暂停游戏()
        {
            if (_游戏运行中 && !已释放资源)
            {
                _游戏运行中 = false;
                _暂停中 = true;
                音频管理.暂停所有音频();
                游戏暂停时间 = DateTime.Now; // 记录暂停游戏的真实时间
            }
        }

        public void 停止游戏()
        {
            // A paused game can be stopped too, which restores the editor mode saved at start.
            if (_游戏运行中 || _暂停中)
            {
                if (!已释放资源)
                {
                    _游戏运行中 = false;
                    _暂停中 = false;
                   取消令牌源.Cancel(); // 取消游戏循环
                    音频管理.暂停所有音频();
                    // Clearing the played flags lets the next run trigger every note again.
                    重置音符状态();


                    // 先执行恢复UI的操作，不等待完成
                    _ = 主管理器._主窗体.Dispatcher.InvokeAsync(() =>
                    {
                        主管理器.当前编辑器模式 = 主管理器._启动游戏时的编辑器模式;
                        主管理器._画布.InvalidateVisual();
                    });
                }
            }
        }

       public void 绘制(DrawingContext dc)
        {
            // Draws nothing outside play or pause, and the editor's normal rendering applies then.
            if (!_游戏运行中 && !_暂停中) { return; }
            if (已释放资源)  { return;  } 

            Size 可视区域 = new Size(主管理器._画布.ActualWidth, 主管理器._画布.ActualHeight);
            Rect 可视区域矩形 = new Rect(0, 0, 可视区域.Width, 可视区域.Height);
            // Truncates the scroll position to whole grids for drawing.
            int 当前滚动位置 = (int)滚动位置Grid;
            int 可视线底部位置 = 当前滚动位置 + (int)可视区域矩形.Height;
            int 当前总偏移量 = 0;
            int 最大小节编号 = 谱面管理.获取最大小节编号();

            for (int i = 0; i <= 最大小节编号; i++)
            {
                CC小节 小节 = 谱面管理.获取小节(i);
                if (小节 == null) continue;
                int 小节高度 = 小节.乘上倍率之后的Grid高度;

                // Skips measures whose top edge is still below the visible scroll window and adds
                // their height to the running offset.
                if (当前总偏移量 + 小节高度 < 当前滚动位置)
                {
                    当前总偏移量 += 小节高度;
                    continue;
                }

                if (当前总偏移量 > 可视线底部位置)
                {
                    break;
                }
                
                // Chart y grows upward and screen y grows downward, so the measure's top is the
                // canvas height minus its scrolled offset and its own height, both converted to
                // pixels with 一格的高度Dot.
                double 小节顶部 = 可视区域.Height  - (当前总偏移量 - 当前滚动位置) * CC小节.一格的高度Dot - 小节高度 * CC小节.一格的高度Dot;
                Rect 小节区域 = new Rect(0, 小节顶部, 可视区域.Width, 小节高度 * CC小节.一格的高度Dot);
                绘制游戏小节(dc, 小节, 小节区域, 可视区域矩形);

                当前总偏移量 += 小节高度;
            }
            Pen 演奏线 = new Pen(Brushes.Red, 2);
            // Red judgement line drawn 48 grids above the bottom, the same point 检查音符播放 uses to
            // trigger notes.
            dc.DrawLine(演奏线 , new Point(0, 可视区域.Height - 误差修正值  * CC小节.一格的高度Dot), new Point(可视区域.Width , 可视区域.Height - 误差修正值* CC小节.一格的高度Dot));

            // 绘制轨道顶部名称区域
            Rect 轨道顶部Rect = new Rect(0, 0, 可视区域.Width, CC谱面管理.轨道分配音符显示高度点);
            LinearGradientBrush 背景渐变 = new LinearGradientBrush(
                    Color.FromArgb(255, 0, 0, 100), // 暗蓝色
                    Color.FromArgb(255, 100, 100, 255), // 亮蓝色
                    new Point(轨道顶部Rect.X, 轨道顶部Rect.Top),
                    new Point(轨道顶部Rect.X, 轨道顶部Rect.Bottom));
            dc.DrawRectangle(背景渐变, null, 轨道顶部Rect);

            Rect 绘制区域 = new Rect(0, 8, 可视区域.Width, 15);
            谱面管理.绘制轨道名称(dc, 绘制区域);

            // 绘制刷新频率等信息
            绘制游戏信息(dc, 可视区域);

        }
        /// <summary>
        /// Draws one measure in a fixed order: guide lines, beat lines, lane separators, bar line,
        /// a large faint measure number, and finally the notes on top.
        /// </summary>
        private void 绘制游戏小节(DrawingContext dc, CC小节 小节, Rect 小节区域, Rect 可视区域)
        {
            谱面管理.绘制导线(dc, 小节, 小节区域);
            谱面管理.绘制拍线(dc, 小节, 小节区域);
            谱面管理.t绘制谱面_绘制1小节_绘制轨道区分线(dc, 小节, 小节区域);
            谱面管理.t绘制谱面_绘制1小节_绘制小节线(dc, 小节, 小节区域);

            FormattedText 格式化文本 = new FormattedText(
                CC变换.小节编号转为三字符返回(小节.小节编号0至3599),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                50,
                new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                1)
            {
                TextAlignment = TextAlignment.Center,
                MaxTextWidth = 可视区域.Width,
                MaxTextHeight = 可视区域.Height
            };

            谱面管理.绘制小节编号(dc, 小节, 小节区域, 格式化文本);
            谱面管理.绘制音符(dc, 小节, 小节区域);
        }
        /// <summary>
        /// Shows 实际刷新频率, the frame rate measured by MainGameLoop, in small text at the top-left
        /// corner.
        /// </summary>
        private void 绘制游戏信息(DrawingContext dc, Size 区域)
        {
            // 绘制实际刷新频率
            FormattedText 格式化文本 = new FormattedText(
                $"BPM: {实际刷新频率:F2}",
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                7,
                Brushes.White,
                1)
            {
                TextAlignment = TextAlignment.Left,
                MaxTextWidth = 100,
                MaxTextHeight = 20
            };

            dc.DrawText(格式化文本, new Point(5  , 0));
        }
        /// <summary>
        /// Runs on a worker thread until the token is cancelled or the object is disposed, and
        /// exits early when the end of the chart is reached.
        /// </summary>
        private void MainGameLoop(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested && !已释放资源)
                {
                    if (_游戏运行中)
                    {
                        // 计算帧时间
                        DateTime 当前时间 = DateTime.Now;
                        double 帧时间 = (当前时间 - 高精度计时器).TotalSeconds;


                        // 这里是BPM误差如果超过了16.66666666，wpf就会无响应，所以重新使用了高精度计时器
                        if (帧时间 < 0.006666666666666666666666666666667) // 限制到约166fps以保证稳定性
                        {
                            Thread.Sleep((int)((0.006666666666666666666666666666667 - 帧时间) * 1000) + 1);
                            continue;
                        }
                        高精度计时器 = 当前时间;
                        // 更新FPS统计
                        FPS统计时间 += 帧时间;
                        帧计数++;

                        // Averages over at least one second of frames before publishing the rate,
                        // then starts a new window.
                        if (FPS统计时间 >= 1.0)
                        {
                            实际刷新频率 = 帧计数 / FPS统计时间;
                            FPS统计时间 = 0;
                            帧计数 = 0;
                        }

                        // 计算总经过时间(秒)
                        double 总经过时间 = (当前时间 - 游戏开始时间).TotalSeconds;

                        // 基于播放速度计算实际应该移动的位置
                        滚动位置Grid = 网格Grid偏移 + 当前BPM速度 * 总经过时间;

                        // 检查游戏结束
                        int 总高度 = 谱面管理.返回所有小节高度Grid的总和();

                            // Reaching the summed height of all measures ends the run through the
                            // same path as a user stop.
                            if (滚动位置Grid >= 总高度)
                            {
                                停止游戏();
                                return;
                            }

                        // 检查音符
                        检查音符播放();

                        // Invalidating only every other frame halves the UI thread's redraw work,
                        // about 75 Hz at the frame cap.
                        if (是否刷新)
                        {
                            _ = 主管理器._主窗体.Dispatcher.InvokeAsync(() =>
                            {
                                if (主管理器 != null && 主管理器._画布 != null &&   主管理器._画布.IsVisible)
                                {
                                    主管理器._画布.InvalidateVisual();
                                }
                            });
                        }

                            // Flips after each frame, so the next frame makes the opposite choice.
                            是否刷新 = !是否刷新;

                    }
                }
            }

            catch (OperationCanceledException)
            {
                Console.WriteLine("主游戏循环已取消"); // 中文日志：主游戏循环已取消
            }
            catch (Exception ex)
            {
                Console.WriteLine("主游戏循环发生异常: " + ex.Message); // 中文日志：主游戏循环发生异常
            }
            finally
            {
                Console.WriteLine("主游戏循环已停止"); 
            }
        }

        /// <summary>
        /// Only stores the multiplier. Speed and audio calls read it later.
        /// </summary>
        public void 设置播放速度(double 播放速度)
        {
           播放速度倍数 = 播放速度;
        }
        // 提前量，单位格子，设置为1个节拍Grid48
        private void 检查音符播放()
        {
            // One beat ahead of the scroll position, which is the judgement line's chart position.
            double 预测位置 = 滚动位置Grid + 误差修正值;

            // 获取预测顶部小节
            CC小节 小节 = 谱面管理.获取网格顶部小节((int)Math.Ceiling(预测位置));

            // 处理预获取可能为空的情况
            if (小节 == null) return;

            // 可见小节区间
            int 小节网格顶部 = 谱面管理.获取小节网格顶部位置(小节.小节编号0至3599);

            // 遍历可视小节中的音符
            foreach (var 音符 in 小节.音符列表.ToList())
            {
                // Notes are compared in absolute grids, which is the measure's top offset plus the
                // note's position within it.
                int 实际位置 = 小节网格顶部 + 音符.位置Grid;
                if (!音符.已播放 && 实际位置 - 预测位置 <= 0 && 谱面管理.是可演奏音符(音符))
                {
                    音符.已播放 = true;

                    // 处理BPM变化频道
                    if (音符[EChannel.BPMEx])
                    {
                        // 当BPM变化时调整网格Grid偏移以保持视觉流速不变
                        网格Grid偏移 += (滚动位置Grid - 网格Grid偏移); //赋值
                        // Rebasing both the offset and the start time makes the loop's formula
                        // continue from the current position at the new speed, keeping the scroll
                        // continuous.
                        游戏开始时间 = DateTime.Now;

                        当前BPM = 音符.值;
                        当前BPM速度 = 误差修正值 * (音符.值 * 播放速度倍数 / 60);
                        continue;
                    }

                    // 处理BGM频道 - 独立播放
                    if (音符[EChannel.BGM])
                    {
                        var 音频索引 = 主管理器.当前打开的文件.WAV列表.FirstOrDefault(x => x.音符编号 == 音符.值1至1295);
                        // BGM notes play regardless of 是否播放音符 and use a default volume of 40.
                        var 音频 = 音频管理.获取音频(音符.值1至1295.ToString());
                        Task.Run(() => 音频管理.播放音频(音频, (int)(音频索引?.音量 ?? 40), false, 播放速度倍数));
                        continue;
                    }

                    // 常规音符播放
                    if (主管理器.是否播放音符)
                    {

                        CCSound 音频;
                        int 音量 = 100;
                        // Without a sound for the note's WAV number, it falls back to the sound
                        // keyed by channel number plus an underscore, at volume 100.
                        if (音频管理.是否已加载音频(音符.值1至1295.ToString()))
                        {
                            音频 = 音频管理.获取音频(音符.值1至1295.ToString());
                            DTX文件.音符数据? WAV数据 = 主管理器.当前打开的文件.WAV列表.FirstOrDefault(x => x.音符编号 == 音符.值1至1295);
                            音量 = (int)(WAV数据?.音量 ?? 100);
                        }
                        else
                            音频 = 音频管理.获取音频(音符.通道编号00至FF + "_");

                        // 开启镲音切断
                        if (音符[EChannel.HiHatOpen])
                        {
                            // Open hi-hat notes pass true as the third argument, and every other
                            // sound passes false.
                            Task.Run(() => 音频管理.播放音频(音频, 音量, true, 1.0));
                        }
                        else
                        {
                            Task.Run(() => 音频管理.播放音频(音频,  音量, false, 1.0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every note's played flag in every measure, so a later start sees the whole chart
        /// as unplayed.
        /// </summary>
        private void 重置音符状态()
        {
            foreach (var 小节kvp in 谱面管理.小节字典)
            {
                foreach (var 音符 in 小节kvp.Value.音符列表)
                {
                    音符.已播放 = false;
                }
            }
        }

        // 统一的释放方法
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path skips stopping and audio disposal and only sets the flag. After that,
        /// start, pause, draw and the loop all return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (已释放资源) return;

            if (disposing)
            {
                // 释放托管资源
                停止游戏();

                // Dispose音频引擎
                音频管理?.Dispose();
               

            }

            已释放资源 = true;
        }

        // 析构函数
        ~CC游戏模式()
        {
            Dispose(false);
        }
    }
}

/*
 * Reads a DTX chart's text into the chart manager's bars, notes, tempo table and lane assignments,
 * and writes them back out. DTX输入 walks the text with one character enumerator, splits each '#'
 * line into key, value and ';' comment, and passes them to ParseHeaderLine, whose handlers are
 * tried in turn until one accepts. Lines that no handler takes are kept as free text. After
 * parsing, DTX输入 fills in bars, sorts notes, applies bar scale and beat, turns literal BPM notes
 * into table entries, and hands the result to the chart manager. DTX输出 first takes the manager's
 * current bars, then writes headers, resources and per-bar channel lines with shifted bar numbers,
 * channel numbers and note values, which a later DTX输入 undoes because of the "Bemuse" marker on
 * the first line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DTXEditor.Source;

public class DTX文件
{
   private readonly CC谱面管理 _谱面管理;
   /// <summary>
   /// This and the next dictionary hold only the bars whose own line sets a scale or beat, keyed by
   /// bar number; DTX输入 replaces both on every call.
   /// </summary>
   private Dictionary<int, float> dic小节缩放;
   private Dictionary<int, int> dic基础节拍;
   /// <summary>
   /// Extra tempo values from TICK headers, keyed by absolute position (bar × 标准高度Grid + position).
   /// They are looked up while channel F3 and F8 notes are parsed, so a TICK line must come before
   /// the notes it applies to.
   /// </summary>
   private Dictionary<int, float> dic附加BPM;
   /// <summary>
   /// Ids named by CHAN2B before any WAV entry with that id had been read.
   /// </summary>
   private List<int> li背景音乐编号;
   /// <summary>
   /// Set when the first line contains "Bemuse"; it turns on the removal of the bar, channel and
   /// note-value shifts during parsing.
   /// </summary>
   private bool b巴奇备份文件;
   public string _文件路径 { get; set; } = string.Empty;
   public string 曲名 { get; set; }
   public string 制作者 { get; set; }
   public string 曲风 { get; set; }
   public string 注释 { get; set; }
   public string 面板 { get; set; }
   public string 预览文件 { get; set; }
   public string 预览图像 { get; set; }
   public decimal 初始BPM { get; set; }
   public int 难度等级 { get; set; }
   public string 自由输入内容 { get; set; }
   public List<WAV数据> WAV列表 { get; private set; } = [];
   public List<BMP数据> BMP列表 { get; private set; } = [];
   public List<AVI数据> AVI列表 { get; private set; } = [];
   public Dictionary<int, float> bpmTable = [];
   /// <summary>
   /// Bars by number. Parsing keeps the keys contiguous from 0, and TransformWait and
   /// TransformSpeed rely on that when they index from 0 to Count - 1.
   /// </summary>
   public Dictionary<int, CC小节> dic小节字典 = [];
   /// <summary>
   /// Primes tried in turn by Output_ChannelBC to shrink a bar's line to the coarsest grid that
   /// still holds every note.
   /// </summary>
   private readonly int[] primeDivisors = [2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97, 101, 103, 107, 109, 113, 127, 131];
   public DTX文件(CC谱面管理 谱面管理, string 文件路径 = null)
   {
      _谱面管理 = 谱面管理;
      _文件路径 = 文件路径;
      // Used until a #BPM header sets another value.
      初始BPM = 120.0m;
      // The tempo table is the chart manager's, so BPM chips placed in the editor and a file's
      // #BPMxx lines meet in one dictionary.
      bpmTable = 谱面管理.BPM字典;
   }
   /// <summary>
   /// The ref argument is replaced by the normalised text, trimmed at the start and ending in '\n'.
   /// Null or empty input returns at once and leaves all state as it was.
   /// </summary>
   public void DTX输入(ref string 全部内容)
   {
      if (string.IsNullOrEmpty(全部内容))
      {
         return;
      }

      dic小节缩放 = [];
      dic基础节拍 = [];
      dic附加BPM = [];
      li背景音乐编号 = [];
      WAV列表.Clear();
      BMP列表.Clear();
      AVI列表.Clear();
      // Leading blanks are removed so that the "Bemuse" check below looks at the first line that
      // has text.
      全部内容 = 全部内容.TrimStart([' ', '\n', '\r']);
      // Line endings are reduced to '\n' and tabs to spaces, because the readers below only
      // recognise those characters. A closing '\n' lets them finish a last line that has none,
      // since each of them fails when the text runs out.
      全部内容 = 全部内容.Replace(Environment.NewLine, "\n").Replace('\t', ' ') + "\n";
      string firstLine = "";
      int lineEnd = 全部内容.IndexOf('\n');
      if (lineEnd >= 0)
      {
         firstLine = 全部内容[..lineEnd].Trim();
      }

      // The writer puts "; Bemuse" first, so a file saved by DTX输出 turns on the unshifting in
      // TryGetMeasureAndChannel and ParseNotesLine.
      if (firstLine.Contains("Bemuse"))
      {
         b巴奇备份文件 = true;
      }

      StringBuilder freeText = new();
      CharEnumerator enumerator = 全部内容.GetEnumerator();
      // The text always ends with '\n' here, so this call only positions the enumerator on the
      // first character.
      if (!enumerator.MoveNext())
      {
         return;
      }

      while (true)
      {
         // Moves to the first character that is neither a space nor a newline. Lines not starting
         // with '#', such as ';' comment lines, are skipped whole by AdvanceToNextLine.
         if (!SkipBlank(ref enumerator))
         {
            break;
         }

         if (enumerator.Current == '#')
         {
            if (!enumerator.MoveNext())
            {
               break;
            }

            var key = new StringBuilder(32);
            // For "#WAV01 a.wav ;x" the three readers yield key "WAV01", value "a.wav " and
            // comment "x"; for "#TITLE: Song" they yield key "TITLE" and value "Song". If any
            // reader runs out of text, the loop ends.
            if (!ReadUntilColon(ref enumerator, ref key))
            {
               break;
            }

            var value = new StringBuilder(1024);
            if (!ReadUntilSemiOrNewline(ref enumerator, ref value))
            {
               break;
            }

            var comment = new StringBuilder(1024);
            if (!ReadFreeformContent(ref enumerator, ref comment))
            {
               break;
            }

            // An unaccepted line is rebuilt with a colon after the key, whatever separator the
            // file used, and lines are kept in the order read.
            if (!ParseHeaderLine(ref key, ref value, ref comment))
            {
               freeText.Append($"#{key}:{value}");
               if (comment.Length > 0)
               {
                  freeText.Append($";{comment}");
               }

               freeText.Append(Environment.NewLine);
            }
         }

         if (!AdvanceToNextLine(ref enumerator))
         {
            break;
         }
      }

      // Note lines on channels with no lane were already appended to 自由输入内容 during parsing, so
      // they come before these headers.
      自由输入内容 += freeText.ToString();
      // An opened chart has at least the ten bars (0 to 9) that a new chart starts with.
      根据小节编号获取或创建小节(9);
      SortNotesInMeasures();
      // Until TransformWait runs, note positions are slot indexes in each line's own resolution,
      // not grid positions.
      TransformWait();
      TransformSpeed();
      ConvertBPxChannel();
      _谱面管理.设置当前谱面((double)初始BPM, dic小节字典);
   }
   public void 从谱面管理同步()
   {
      // The writer works on the manager's current bar dictionary, which replaces the one this
      // object last built.
      dic小节字典 = _谱面管理.小节字典;
   }
   /// <summary>
   /// With 仅输出背景音乐 set, only WAV entries flagged as background music are written; every other
   /// section is written in full. The sections go out in a fixed order: headers, free text, WAV,
   /// BMP, AVI, bar scales, beats, BPM ids, AUTO notes, note lines, then lane assignments.
   /// </summary>
   public void DTX输出(StreamWriter sw, bool 仅输出背景音乐 = false)
   {
      从谱面管理同步();
      // The first line marks the file as shifted (see 构造源代码行), so DTX输入 undoes the shifts.
      sw.WriteLine("; Bemuse");
      sw.WriteLine("#MIC NAVIGATIONWIDTH 16 ;初始的TJA导航宽度。分隔线无论如何都是中分");
      sw.WriteLine();
      Output_Header(sw);
      Output_FreeText(sw);
      Output_WAV(sw, 仅输出背景音乐);
      Output_BMP(sw);
      Output_AVI(sw);
      Output_ChannelSC(sw);
      Output_ChannelBL(sw);
      Output_ChannelBP(sw);
      Output_Notes(sw);
      Output_ChannelBC(sw);
      Output_LaneAssignment(sw);
   }
   /// <summary>
   /// Bars and channels are shifted by amounts that keep their parity: even numbers gain 22 and 16,
   /// odd ones 20 and 10. TryGetMeasureAndChannel can then tell from the parity which amount to
   /// take off. Example: channel 19 becomes 29, written in hex as "1D"; on reading, 29 is odd, so
   /// 10 is subtracted to give 19 again.
   /// </summary>
   private string 构造源代码行(int 小节编号, int 通道编号, string 数据)
   {
      var 小节文字 = 小节编号 % 2 == 0 ? CC变换.小节编号转为三字符返回(小节编号 + 22) : CC变换.小节编号转为三字符返回(小节编号 + 20);
      var 通道文字 = 通道编号 % 2 == 0 ? CC变换.数值转为两位十六进制数(通道编号 + 16) : CC变换.数值转为两位十六进制数(通道编号 + 10);
      return $"#{小节文字}{通道文字}:{数据}";
   }
   private void Output_Header(StreamWriter writer)
   {
      // A missing title is written as a placeholder, so every file has a TITLE line; BPM is left
      // out when it is 0, and LEVEL is always written.
      writer.WriteLine(string.IsNullOrEmpty(曲名) ? "#TITLE:（未命名）" : "#TITLE:" + 曲名);
      if (!string.IsNullOrEmpty(制作者))
      {
         writer.WriteLine("#ARTIST:" + 制作者);
      }

      if (!string.IsNullOrEmpty(曲风))
      {
         writer.WriteLine("#GENRE:" + 曲风);
      }

      if (!string.IsNullOrEmpty(注释))
      {
         writer.WriteLine("#COMMENT:" + 注释);
      }

      if (!string.IsNullOrEmpty(面板))
      {
         writer.WriteLine("#PANEL:" + 面板);
      }

      if (!string.IsNullOrEmpty(预览文件))
      {
         writer.WriteLine("#PREIMAGE:" + 预览文件);
      }

      if (!string.IsNullOrEmpty(预览图像))
      {
         writer.WriteLine("#PREVIEW:" + 预览图像);
      }

      if (初始BPM != 0m)
      {
         writer.WriteLine($"#BPM:{初始BPM}");
      }

      writer.WriteLine($"#LEVEL:{难度等级}");
      writer.WriteLine();
   }
   private void Output_FreeText(StreamWriter writer)
   {
      if (!string.IsNullOrEmpty(自由输入内容))
      {
         writer.WriteLine(自由输入内容);
         writer.WriteLine();
      }
   }
   /// <summary>
   /// Entries with an empty file name are skipped. The VOLUME, PAN, CHAN2B and MIRROR2B lines
   /// follow their WAV line because ApplyWavHeader applies them only to a WAV already read. Default
   /// values (volume 100, pan 0, gesture 0) are not written.
   /// </summary>
   private void Output_WAV(StreamWriter writer, bool onlyBgm)
   {
      bool wroteAny = false;
      foreach (WAV数据 wav in WAV列表)
      {
         if (wav.文件名.Length > 0 && (!onlyBgm || wav.是背景音乐))
         {
            string text = CC变换.数值转为两位三十六进制数(wav.音符编号);
            writer.Write("#WAV" + text + " " + wav.文件名);
            if (!string.IsNullOrEmpty(wav.标签名))
            {
               writer.Write(" ;" + wav.标签名);
            }

            writer.WriteLine();
            if (wav.音量 != 100.0)
            {
               writer.WriteLine($"#VOLUME{text} {wav.音量}");
            }

            if (wav.声像 != 0)
            {
               writer.WriteLine($"#PAN{text} {wav.声像}");
            }

            if (wav.是背景音乐)
            {
               writer.WriteLine("#CHAN2B " + text);
            }

            if (wav.手势 != 0)
            {
               writer.WriteLine($"#MIRROR2B{text} {wav.手势}");
            }

            wroteAny = true;
         }
      }
      // A blank line closes the section only if at least one entry was written.
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   private void Output_BMP(StreamWriter writer)
   {
      bool wroteAny = false;
      foreach (BMP数据 bmp in BMP列表)
      {
         if (bmp.文件名.Length > 0)
         {
            // 是贴图 selects the BGA key, otherwise BMP; these are the two keys ApplyBmpHeader reads
            // back.
            string text = bmp.是贴图 ? "BGA" : "BMP";
            string s = CC变换.数值转为两位三十六进制数(bmp.音符编号);
            writer.Write($"#{text}{s} {bmp.文件名}");
            if (!string.IsNullOrEmpty(bmp.标签名))
            {
               writer.Write(" ;" + bmp.标签名);
            }

            writer.WriteLine();
            wroteAny = true;
         }
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   private void Output_AVI(StreamWriter writer)
   {
      bool wroteAny = false;
      foreach (var avi in AVI列表)
      {
         if (avi.文件名.Length > 0)
         {
            string arg = CC变换.数值转为两位三十六进制数(avi.音符编号);
            writer.Write($"#AVI{arg} {avi.文件名}");
            if (!string.IsNullOrEmpty(avi.标签名))
            {
               writer.Write(" ;" + avi.标签名);
            }

            writer.WriteLine();
            wroteAny = true;
         }
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   /// <summary>
   /// Writes a channel 02 line only where the scale differs from the previous bar's, starting from
   /// 1, in the dictionary's enumeration order. Example: bars 0 to 3 at 1, bars 4 and 5 at 0.5 and
   /// bar 6 at 1 give lines for bar 4 (0.5) and bar 6 (1). TransformWait carries each value forward
   /// on reading.
   /// </summary>
   private void Output_ChannelSC(StreamWriter writer)
   {
      bool wroteAny = false;
      float scale = 1f;
      foreach (var keyValuePair in dic小节字典)
      {
         var cc小节 = keyValuePair.Value;
         if (cc小节.小节缩放 != scale)
         {
            scale = cc小节.小节缩放;
            writer.WriteLine(构造源代码行(cc小节.小节编号0至3599, 2, scale.ToString()));
            wroteAny = true;
         }
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   /// <summary>
   /// Uses the same change-only scheme as Output_ChannelSC, for channel 09, starting from a beat of
   /// 8, which is also TransformSpeed's starting value.
   /// </summary>
   private void Output_ChannelBL(StreamWriter writer)
   {
      bool wroteAny = false;
      int beat = 8;
      foreach (var keyValuePair in dic小节字典)
      {
         var cc小节 = keyValuePair.Value;
         if (beat != cc小节.基础节拍)
         {
            beat = cc小节.基础节拍;
            writer.WriteLine(构造源代码行(cc小节.小节编号0至3599, 9, beat.ToString()));
            wroteAny = true;
         }
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   /// <summary>
   /// Only ids that are used by a BPMEx note and present in bpmTable are written; the dictionary
   /// keeps one line per id however many notes use it.
   /// </summary>
   private void Output_ChannelBP(StreamWriter writer)
   {
      Dictionary<int, float> usedBpms = [];
      foreach (var keyValuePair in dic小节字典)
      {
         foreach (var cc音符 in keyValuePair.Value.音符列表)
         {
            if (cc音符[EChannel.BPMEx] && bpmTable.ContainsKey(cc音符.值1至1295))
            {
               usedBpms[cc音符.值1至1295] = bpmTable[cc音符.值1至1295];
            }
         }
      }
      bool wroteAny = false;
      foreach (var keyValuePair2 in usedBpms)
      {
         writer.WriteLine($"#BPM{CC变换.数值转为两位三十六进制数(keyValuePair2.Key)}:{keyValuePair2.Value}");
         wroteAny = true;
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   /// <summary>
   /// Notes on the lane named 可视AUTO音符轨道 are written as AUTO lines: a running counter starting at
   /// 0, then the bar number, then ':' position ':' value.
   /// </summary>
   private void Output_Notes(StreamWriter writer)
   {
      bool wroteAny = false;
      int autoLane = _谱面管理.获取轨道编号从名称("可视AUTO音符轨道");
      int count = 0;
      foreach (var keyValuePair in dic小节字典)
      {
         var cc小节 = keyValuePair.Value;
         foreach (var cc音符 in cc小节.音符列表)
         {
            if (cc音符.轨道编号0至 == autoLane)
            {
               writer.WriteLine($"#AUTO{count++}{cc小节.小节编号0至3599}:{cc音符.位置Grid}:{cc音符.值}");
               wroteAny = true;
            }
         }
      }
      if (wroteAny)
      {
         writer.WriteLine();
      }
   }
   /// <summary>
   /// For each bar and each distinct non-zero channel, the notes are laid into a grid as tall as
   /// the bar's scaled grid height. The grid is then shrunk by primes while every dropped slot is
   /// empty, and the remaining slots are written as two-character pairs. A channel whose notes all
   /// have value 0 is not written.
   /// </summary>
   private void Output_ChannelBC(StreamWriter writer)
   {
      foreach (var keyValuePair in dic小节字典)
      {
         var cc小节 = keyValuePair.Value;
         List<int> channels = [];
         foreach (var cc音符 in cc小节.音符列表)
         {
            if (!channels.Contains(cc音符.通道编号00至FF))
            {
               channels.Add(cc音符.通道编号00至FF);
            }
         }
         // The grid has one row per slot of the measure's scaled grid height. A note's 位置Grid must
         // be below that height, or the write below throws.
         int[,] grid = new int[cc小节.乘上倍率之后的Grid高度, 2];
         foreach (int channel in channels)
         {
            if (channel != 0)
            {
               for (int i = 0; i < cc小节.乘上倍率之后的Grid高度; i++)
               {
                  // The grid is reused across channels, so it is cleared before each channel's
                  // notes are placed.
                  grid[i, 0] = (grid[i, 1] = 0);
               }
               foreach (var cc音符 in cc小节.音符列表)
               {
                  if (cc音符.通道编号00至FF == channel)
                  {
                     // Two notes on the same slot and channel leave only the later one in the
                     // list.
                     grid[cc音符.位置Grid, 0] = cc音符.值1至1295;
                  }
               }
               int total = 0;
               for (int i = 0; i < cc小节.乘上倍率之后的Grid高度; i++)
               {
                  total += grid[i, 0];
               }
               if (total != 0)
               {
                  // Example: height 192 with notes at slots 0 and 96. Halving gives 96, 48, 24, 12
                  // and then 6, with the notes at slots 0 and 3. Dividing by 2 then stops because
                  // slot 3 is filled, dividing by 3 reduces 6 to 2, and the line has two pairs.
                  int resolution = cc小节.乘上倍率之后的Grid高度;
                  for (int i = 0; i < this.primeDivisors.Length; i++)
                  {
                     int k = this.primeDivisors[i];
                     while (IsMeasurementDivisibleByXGrid(k, ref grid, resolution))
                     {
                        resolution /= k;
                        for (int j = 0; j < resolution; j++)
                        {
                           // Every slot read lies at or beyond the slot being written, so no value
                           // is read after it has been overwritten.
                           grid[j, 0] = grid[j * k, 0];
                        }
                     }
                  }
                  StringBuilder stringBuilder = new();
                  for (int l = 0; l < resolution; l++)
                  {
                     // Ordinary channels write value + 2 in base 36, so an empty slot's 0 is
                     // written as 2, and the reader's subtraction turns it back into 0, which is
                     // skipped. The BPM channel is written in hex without the offset, as
                     // ParseNotesLine expects.
                     stringBuilder.Append((channel == (int)EChannel.BPM) ? CC变换.数值转为两位十六进制数(grid[l, 0]) : CC变换.数值转为两位三十六进制数(grid[l, 0] + 2));
                  }
                  writer.WriteLine(构造源代码行(cc小节.小节编号0至3599, channel, stringBuilder.ToString()));
               }
            }
         }
      }
   }
   /// <summary>
   /// BPMEx notes get their tempo from bpmTable by id. Each literal BPM-channel note becomes a
   /// BPMEx note: its number becomes its tempo, and the lowest free id from 1 gets a new table
   /// entry holding it. Example: the pair "78" read as hex is 120; with ids 1 and 2 taken, id 3
   /// maps to 120. Every such note takes its own id even when tempos repeat, and if all 1295 ids
   /// are taken, the id stays equal to the tempo number.
   /// </summary>
   private void ConvertBPxChannel()
   {
      foreach (var keyValuePair in dic小节字典)
      {
         var cc小节 = keyValuePair.Value;
         for (int i = 0; i < cc小节.音符列表.Count; i++)
         {
            var cc音符 = cc小节.音符列表[i];
            if (cc音符[EChannel.BPMEx])
            {
               if (bpmTable.TryGetValue(cc音符.值1至1295, out float value))
               {
                  cc音符.值 = value;
               }
            }
            if (cc音符[EChannel.BPM])
            {
               cc音符.通道编号00至FF = (int)EChannel.BPMEx;
               cc音符.值 = cc音符.值1至1295;
               cc音符.是里面 = false;
               for (int j = 1; j <= 1295; j++)
               {
                  if (!bpmTable.ContainsKey(j))
                  {
                     bpmTable.Add(j, cc音符.值);
                     cc音符.值1至1295 = j;
                     break;
                  }
               }
            }
         }
      }
   }
   private void Output_LaneAssignment(StreamWriter writer)
   {
      writer.WriteLine();
      for (int i = 0; i < _谱面管理.轨道列表.Count; i++)
      {
         var cc轨道 = _谱面管理.轨道列表[i];
         if (cc轨道.轨道分配音符_表0或1至1295 > 0 || cc轨道.轨道分配音符_里0或1至1295 > 0)
         {
            // Written in the "LL:FF:BB" layout that ApplyScrollHeader reads, the lane index
            // zero-padded to two digits; lanes with neither id set are skipped.
            writer.WriteLine("#SCROLL {0}:{1}:{2}", i.ToString("D2"), CC变换.数值转为两位三十六进制数(cc轨道.轨道分配音符_表0或1至1295), CC变换.数值转为两位三十六进制数(cc轨道.轨道分配音符_里0或1至1295));
         }
      }
   }
   /// <summary>
   /// Handlers are tried in a fixed order, and the first that returns true wins. The order matters:
   /// the exact BPM key in ApplyMetadataHeader is tested before the BPMxx prefix in
   /// ApplyBpmLaneHeader. ParseNotesLine comes last because it accepts any key whose first five
   /// characters give a bar and a channel. The value is trimmed; the comment is not.
   /// </summary>
   private bool ParseHeaderLine(ref StringBuilder key, ref StringBuilder value, ref StringBuilder comment)
   {
      string keyText = key.ToString();
      string valueText = value.ToString().Trim();
      string commentText = comment.ToString();
      return IsIgnoredHeader(keyText, valueText, commentText) || ApplyMetadataHeader(keyText, valueText, commentText) || ApplyWavHeader(keyText, valueText, commentText) || ApplyBmpHeader(keyText, valueText, commentText) || ApplyAviHeader(keyText, valueText, commentText) || ApplyBpmLaneHeader(keyText, valueText, commentText) || ApplyScrollHeader(keyText, valueText, commentText) || ApplyTickHeader(keyText, valueText, commentText) || ParseNotesLine(keyText, valueText, commentText);
   }
   private bool IsIgnoredHeader(string key, string value, string comment)
   {
      // MIC is the writer's own first header line, which is written anew on every save.
      if (key.Equals("MIC") || key.Equals("IGNORED_HEADER_1") || key.Equals("IGNORED_HEADER_2") || key.Equals("IGNORED_HEADER_3") || key.Equals("IGNORED_HEADER_4") || key.Equals("IGNORED_HEADER_5"))
      {
         return true;
      }
      return false;
   }
   /// <summary>
   /// Keys match without regard to case. A PANEL whose value parses as an integer is declined here.
   /// A BPM that cannot be parsed falls back to 120, and LEVEL is clamped to 0..100, or set to 0
   /// when it is not a number.
   /// </summary>
   private bool ApplyMetadataHeader(string key, string value, string comment)
   {
      if (key.Equals("TITLE", StringComparison.OrdinalIgnoreCase))
      {
         曲名 = value.Trim();
         return true;
      }
      if (key.Equals("ARTIST", StringComparison.OrdinalIgnoreCase))
      {
         制作者 = value.Trim();
         return true;
      }
      if (key.Equals("GENRE", StringComparison.OrdinalIgnoreCase))
      {
         曲风 = value.Trim();
         return true;
      }
      if (key.Equals("COMMENT", StringComparison.OrdinalIgnoreCase))
      {
         注释 = value.Trim();
         return true;
      }
      if (key.Equals("PANEL", StringComparison.OrdinalIgnoreCase) && !int.TryParse(value, out _))
      {
         面板 = value.Trim();
         return true;
      }
      if (key.Equals("PREIMAGE", StringComparison.OrdinalIgnoreCase))
      {
         预览文件 = value.Trim();
         return true;
      }
      if (key.Equals("PREVIEW", StringComparison.OrdinalIgnoreCase))
      {
         预览图像 = value.Trim();
         return true;
      }
      if (key.Equals("BPM", StringComparison.OrdinalIgnoreCase))
      {
         if (!ParseInvariantDecimal(value, out decimal result))
         {
            result = 120.0m;
         }
         初始BPM = result;
         return true;
      }
      if (key.Equals("LEVEL", StringComparison.OrdinalIgnoreCase))
      {
         难度等级 = int.TryParse(value, out var outValue) ? Math.Clamp(outValue, 0, 100) : 0;
         return true;
      }
      return false;
   }
   /// <summary>
   /// Each WAVxx line adds an entry even when the id already exists, and later lookups by id find
   /// the first one. VOLUME, PAN and MIRROR2B change only a WAV already read; when no WAV matches
   /// or the value is not a number they are dropped, yet still accepted. An id outside 1..1295
   /// declines the line, which passes it on to the later handlers.
   /// </summary>
   private bool ApplyWavHeader(string key, string value, string comment)
   {
      if (key.StartsWith("WAV", StringComparison.OrdinalIgnoreCase))
      {
         int id = CC变换.两位三十六进制转整数(key[3..]);
         if (id is < 1 or > 1295)
         {
            return false;
         }
         var 数据实例 = new WAV数据
         {
            音符编号 = id,
            标签名 = comment,
            文件名 = value
         };
         WAV列表.Add(数据实例);
         return true;
      }
      if (key.StartsWith("CHAN2B", StringComparison.OrdinalIgnoreCase))
      {
         int wavId = CC变换.两位三十六进制转整数(value);
         if (wavId is < 1 or > 1295)
         {
            return false;
         }
         WAV数据 w = WAV列表.Find(w => w.音符编号 == wavId);
         if (w != null)
         {
            w.是背景音乐 = true;
         }
         else
         {
            // A CHAN2B read before its WAV line leaves the id here, and the WAV entry read later
            // is not flagged.
            li背景音乐编号.Add(wavId);
         }
         return true;
      }
      if (key.StartsWith("VOLUME", StringComparison.OrdinalIgnoreCase))
      {
         int volumeWavId = CC变换.两位三十六进制转整数(key[6..]);
         if (volumeWavId is < 1 or > 1295)
         {
            return false;
         }
         // double.TryParse uses the current culture here, whereas tempo values go through
         // ParseInvariantDecimal.
         if (double.TryParse(value, out double outValue))
         {
            WAV数据 w = WAV列表.Find(w => w.音符编号 == volumeWavId);
            if (w != null)
            {
               w.音量 = outValue;
            }
         }
         return true;
      }
      if (key.StartsWith("PAN", StringComparison.OrdinalIgnoreCase))
      {
         int panWavId = CC变换.两位三十六进制转整数(key[3..]);
         if (panWavId is < 1 or > 1295)
         {
            return false;
         }
         if (int.TryParse(value, out int outValue))
         {
            WAV数据 w = WAV列表.Find(w => w.音符编号 == panWavId);
            if (w != null)
            {
               w.声像 = outValue;
            }
         }
         return true;
      }
      if (key.StartsWith("MIRROR2B", StringComparison.OrdinalIgnoreCase))
      {
         int gestureWavId = CC变换.两位三十六进制转整数(key[8..]);
         if (gestureWavId is < 1 or > 1295)
         {
            return false;
         }
         if (int.TryParse(value, out int outValue))
         {
            WAV数据 w = WAV列表.Find(w => w.音符编号 == gestureWavId);
            if (w != null)
            {
               w.手势 = outValue;
            }
         }
         return true;
      }
      return false;
   }
   private bool ApplyBmpHeader(string key, string value, string comment)
   {
      if (key.StartsWith("BMP", StringComparison.OrdinalIgnoreCase))
      {
         int id = CC变换.两位三十六进制转整数(key[3..]);
         if (id is < 1 or > 1295)
         {
            return false;
         }
         var 数据实例 = new BMP数据
         {
            音符编号 = id,
            标签名 = comment,
            文件名 = value,
            是贴图 = false
         };
         BMP列表.Add(数据实例);
         return true;
      }
      if (key.StartsWith("BGA", StringComparison.OrdinalIgnoreCase))
      {
         int id = CC变换.两位三十六进制转整数(key[3..]);
         if (id is < 1 or > 1295)
         {
            return false;
         }
         var 数据实例 = new BMP数据
         {
            音符编号 = id,
            标签名 = comment,
            文件名 = value,
            是贴图 = true
         };
         BMP列表.Add(数据实例);
         return true;
      }
      return false;
   }
   private bool ApplyAviHeader(string key, string value, string comment)
   {
      if (key.StartsWith("AVI", StringComparison.OrdinalIgnoreCase))
      {
         int id = CC变换.两位三十六进制转整数(key[3..]);
         if (id is < 1 or > 1295)
         {
            return false;
         }
         var 数据实例 = new AVI数据
         {
            音符编号 = id,
            标签名 = comment,
            文件名 = value
         };
         AVI列表.Add(数据实例);
         return true;
      }
      return false;
   }
   /// <summary>
   /// Accepts BPMxx with an id of 1..1295 and a tempo from 0 to 1000; a repeated id overwrites the
   /// earlier tempo in the shared table.
   /// </summary>
   private bool ApplyBpmLaneHeader(string key, string value, string comment)
   {
      if (!key.StartsWith("BPM", StringComparison.OrdinalIgnoreCase))
      {
         return false;
      }
      int id = CC变换.两位三十六进制转整数(key[3..]);
      if (id is < 1 or > 1295)
      {
         return false;
      }
      if (!ParseInvariantDecimal(value, out decimal result) || result < 0m || result > 1000m)
      {
         return false;
      }
      bpmTable[id] = (float)result;
      return true;
   }
   /// <summary>
   /// The value must be exactly eight characters: a decimal lane index, then two base-36 ids at
   /// offsets 3 and 6. An id of 0 leaves that side of the lane as it was. A lane outside the
   /// manager's list declines the line and passes it on to the remaining handlers.
   /// </summary>
   private bool ApplyScrollHeader(string key, string value, string comment)
   {
      if (!key.Equals("SCROLL", StringComparison.OrdinalIgnoreCase) || value.Length != 8)
      {
         return false;
      }
      if (!int.TryParse(value[..2], out int lane))
      {
         return false;
      }
      int frontNote = CC变换.两位三十六进制转整数(value.Substring(3, 2));
      int backNote = CC变换.两位三十六进制转整数(value.Substring(6, 2));
      if (frontNote < 0 || frontNote > 1295 || backNote < 0 || backNote > 1295)
      {
         return false;
      }
      if (lane >= 0 && lane < _谱面管理.轨道列表.Count)
      {
         if (frontNote != 0)
         {
            _谱面管理.轨道列表[lane].轨道分配音符_表0或1至1295 = frontNote;
         }
         if (backNote != 0)
         {
            _谱面管理.轨道列表[lane].轨道分配音符_里0或1至1295 = backNote;
         }
         return true;
      }
      return false;
   }
   /// <summary>
   /// Reads TICKn with the value "measure,position,tempo". The position is in 标准高度Grid units, so
   /// the key is measure × 标准高度Grid + position. A second TICK for the same point makes
   /// Dictionary.Add throw.
   /// </summary>
   private bool ApplyTickHeader(string key, string value, string comment)
   {
      if (!key.StartsWith("TICK", StringComparison.OrdinalIgnoreCase))
      {
         return false;
      }
      if (CC变换.从字符串获取数值并返回(key[4..], 0) < 0)
      {
         return false;
      }
      string[] parts = value.Split(',', StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 3)
      {
         return false;
      }
      int index = 0;
      int measure = CC变换.从字符串获取数值并返回(parts[index++], 0);
      if (measure < 0)
      {
         return false;
      }
      int position = CC变换.从字符串获取数值并返回(parts[index++], 0);
      if (position < 0)
      {
         return false;
      }
      if (!ParseInvariantDecimal(parts[index], out decimal result) || result < 0m)
      {
         return false;
      }
      dic附加BPM.Add(measure * CC小节.标准高度Grid + position, (float)result);
      return true;
   }
   /// <summary>
   /// Moves past the next '\n'; returns false at the end of the text, which ends the main loop.
   /// </summary>
   private bool AdvanceToNextLine(ref CharEnumerator enumerator)
   {
      while (enumerator.Current != '\n')
      {
         if (!enumerator.MoveNext())
         {
            return false;
         }
      }
      return enumerator.MoveNext();
   }
   /// <summary>
   /// Accepts every key that TryGetMeasureAndChannel can split into a bar and a channel, so it
   /// returns true even when nothing is stored.
   /// </summary>
   private bool ParseNotesLine(string key, string value, string comment)
   {
      if (!TryGetMeasureAndChannel(key, out int measure, out int channel))
      {
         return false;
      }
      CC小节 cc = 根据小节编号获取或创建小节(measure);
      // Channel 02 holds the bar length and 09 the base beat, as Output_ChannelSC and
      // Output_ChannelBL write them; TransformWait and TransformSpeed carry them forward.
      if (channel == 2 || channel == 9)
      {
         // A value that does not parse leaves the bar without its own setting.
         if (ParseInvariantDecimal(value, out decimal number))
         {
            if (channel == 2)
            {
               dic小节缩放[measure] = (float)number;
            }
            else
            {
               dic基础节拍[measure] = (int)number;
            }
         }
         return true;
      }
      if (TryResolveChannel(channel, out int lane, out bool isBehind))
      {
         string text = value.Replace("\t", "");
         // Every two characters are one slot, so the pair count is this line's resolution; a
         // trailing odd character is ignored.
         int resolution = text.Length / 2;
         for (int i = 0; i < resolution; i++)
         {
            // In a shifted file, ordinary values carry +2 (see Output_ChannelBC), so a written 2
            // becomes 0 and is skipped. BPM-channel pairs are hex and never shifted.
            int noteValue = channel == (int)EChannel.BPM ? CC变换.两位十六进制转整数(text.Substring(i * 2, 2)) : (CC变换.两位三十六进制转整数(text.Substring(i * 2, 2)) - (b巴奇备份文件 ? 2 : 0));
            if (noteValue > 0)
            {
               CC音符 cc2 = new CC音符
               {
                  通道编号00至FF = channel,
                  轨道编号0至 = lane,
                  位置Grid = i,
                  导入时分辨率 = resolution,
                  值1至1295 = noteValue,
                  是里面 = isBehind
               };
               // For channels F8 and F3, the slot is converted to 标准高度Grid units to find a TICK
               // tempo; with 4 pairs, slot 1 is a quarter of the standard bar height past the
               // bar's start.
               if (channel == 248 || channel == 243)
               {
                  if (dic附加BPM.TryGetValue(measure * CC小节.标准高度Grid + i * CC小节.标准高度Grid / resolution, out float bpm))
                  {
                     cc2.值 = bpm;
                  }
               }
               cc.音符列表.Add(cc2);
            }
         }
         return true;
      }
      // A channel with no lane assigned is kept in the free text as the writer writes note lines,
      // so that it survives a round trip. Returns true so the caller does not store the line a
      // second time.
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(构造源代码行(measure, channel, value));
      if (!string.IsNullOrEmpty(comment))
      {
         stringBuilder.Append(" ;" + comment);
      }
      stringBuilder.Append(Environment.NewLine);
      自由输入内容 += stringBuilder.ToString();
      return true;
   }
   /// <summary>
   /// Keys shorter than five characters are declined. In shifted files the parity-keeping offsets
   /// of 构造源代码行 are removed. Channel 0 and negative bars are declined.
   /// </summary>
   private bool TryGetMeasureAndChannel(string key, out int measure, out int channel)
   {
      if (key.Length < 5)
      {
         measure = -1;
         channel = -1;
         return false;
      }
      measure = CC变换.小节编号三字符转整数(key[..3]);
      if (b巴奇备份文件)
      {
         measure -= (measure % 2 == 0) ? 22 : 20;
      }
      channel = CC变换.两位十六进制转整数(key.Substring(3, 2));
      if (b巴奇备份文件)
      {
         channel -= ((channel % 2 == 0) ? 16 : 10);
      }
      return measure >= 0 && channel > 0;
   }
   /// <summary>
   /// Lanes are scanned in list order, and each lane's front channel is tested before its back
   /// channel, so the first matching lane wins.
   /// </summary>
   private bool TryResolveChannel(int channel, out int lane, out bool isBehind)
   {
      lane = -1;
      isBehind = false;
      for (int i = 0; i < _谱面管理.轨道列表.Count; i++)
      {
         var cc轨道 = _谱面管理.轨道列表[i];
         if (cc轨道.通道编号_表00至FF == channel)
         {
            lane = i;
            isBehind = false;
            return true;
         }
         if (cc轨道.通道编号_里00至FF == channel)
         {
            lane = i;
            isBehind = true;
            return true;
         }
      }
      return false;
   }
   /// <summary>
   /// Returns the highest bar number, or -1 for an empty dictionary.
   /// </summary>
   private int 获取当前小节段数()
   {
      int maxMeasure = -1;
      foreach (var keyValuePair in dic小节字典)
      {
         if (keyValuePair.Value.小节编号0至3599 > maxMeasure)
         {
            maxMeasure = keyValuePair.Value.小节编号0至3599;
         }
      }
      return maxMeasure;
   }
   /// <summary>
   /// A new bar above the current highest also creates every missing bar in between. Example: on an
   /// empty dictionary, asking for bar 3 adds bars 0, 1 and 2, then 3.
   /// </summary>
   private CC小节 根据小节编号获取或创建小节(int measure)
   {
      if (dic小节字典.TryGetValue(measure, out var cc小节))
      {
         return cc小节;
      }
      cc小节 = new(measure);
      int maxMeasure = 获取当前小节段数();
      if (measure > maxMeasure)
      {
         for (int i = maxMeasure + 1; i < measure; i++)
         {
            dic小节字典.Add(i, new CC小节(i));
         }
      }
      dic小节字典.Add(measure, cc小节);
      return cc小节;
   }
   private void SortNotesInMeasures()
   {
      foreach (var keyValuePair in dic小节字典)
      {
         keyValuePair.Value.音符列表.Sort();
      }
   }
   /// <summary>
   /// Walks bars 0 to Count - 1. The scale carries forward: a bar without its own value keeps the
   /// last one set, starting at 1. Positions are then rescaled from the line's resolution to the
   /// bar's scaled grid height with integer division; with height 192 and 4 pairs, slot 3 becomes 3
   /// × 192 / 4 = 144.
   /// </summary>
   private void TransformWait()
   {
      float scale = 1f;
      for (int i = 0; i < dic小节字典.Count; i++)
      {
         var cc小节 = dic小节字典[i];
         foreach (var keyValuePair in dic小节缩放)
         {
            if (cc小节.小节编号0至3599 == keyValuePair.Key)
            {
               scale = keyValuePair.Value;
            }
         }
         cc小节.小节缩放 = scale;
         for (int j = 0; j < cc小节.音符列表.Count; j++)
         {
            cc小节.音符列表[j].位置Grid = cc小节.音符列表[j].位置Grid * cc小节.乘上倍率之后的Grid高度 / cc小节.音符列表[j].导入时分辨率;
         }
      }
   }
   /// <summary>
   /// Beats carry forward the same way, starting at 8.
   /// </summary>
   private void TransformSpeed()
   {
      int beat = 8;
      for (int i = 0; i < dic小节字典.Count; i++)
      {
         var cc小节 = dic小节字典[i];
         foreach (var keyValuePair in dic基础节拍)
         {
            if (cc小节.小节编号0至3599 == keyValuePair.Key)
            {
               beat = keyValuePair.Value;
            }
         }
         cc小节.基础节拍 = beat;
      }
   }
   /// <summary>
   /// Returns true when resolution is a multiple of divisor and every slot not at a multiple of
   /// divisor is empty, so keeping only those multiples loses no note.
   /// </summary>
   private bool IsMeasurementDivisibleByXGrid(int divisor, ref int[,] grid, int resolution)
   {
      if (resolution % divisor != 0)
      {
         return false;
      }
      for (int i = 0; i < resolution / divisor; i++)
      {
         for (int j = 1; j < divisor; j++)
         {
            if (grid[i * divisor + j, 0] != 0)
            {
               return false;
            }
         }
      }
      return true;
   }
   /// <summary>
   /// Collects the key up to ':', a space, ';' or '\n'. After a colon it also skips the colon and
   /// any spaces; a key that ends at a space leaves the enumerator there for the value reader.
   /// Returns false when the text runs out.
   /// </summary>
   private bool ReadUntilColon(ref CharEnumerator enumerator, ref StringBuilder builder)
   {
      if (SkipSpaces(ref enumerator))
      {
         while (enumerator.Current != ':' && enumerator.Current != ' ' && enumerator.Current != ';' && enumerator.Current != '\n')
         {
            builder.Append(enumerator.Current);
            if (!enumerator.MoveNext())
            {
               return false;
            }
         }
         if (enumerator.Current != ':' || (enumerator.MoveNext() && SkipSpaces(ref enumerator)))
         {
            return true;
         }
      }
      return false;
   }
   /// <summary>
   /// Stops on ';' or '\n' and leaves the enumerator on it. Trailing spaces stay in the value, and
   /// ParseHeaderLine trims them.
   /// </summary>
   private bool ReadUntilSemiOrNewline(ref CharEnumerator enumerator, ref StringBuilder builder)
   {
      if (SkipSpaces(ref enumerator))
      {
         while (enumerator.Current != '\n' && enumerator.Current != ';')
         {
            builder.Append(enumerator.Current);
            if (!enumerator.MoveNext())
            {
               return false;
            }
         }
         return true;
      }
      return false;
   }
   private bool ReadFreeformContent(ref CharEnumerator enumerator, ref StringBuilder builder)
   {
      // Without a ';' there is no comment, and the enumerator stays on the '\n'.
      if (enumerator.Current != ';')
      {
         return true;
      }
      if (!enumerator.MoveNext())
      {
         return false;
      }
      // DTX输入 ends the text with a newline, so a comment on the last line is read whole.
      while (enumerator.Current != '\n')
      {
         builder.Append(enumerator.Current);
         if (!enumerator.MoveNext())
         {
            return false;
         }
      }
      return true;
   }
   private bool SkipBlank(ref CharEnumerator enumerator)
   {
      while (enumerator.Current == ' ' || enumerator.Current == '\n')
      {
         if (!enumerator.MoveNext())
         {
            return false;
         }
      }
      return true;
   }
   private bool SkipSpaces(ref CharEnumerator enumerator)
   {
      while (enumerator.Current == ' ')
      {
         if (!enumerator.MoveNext())
         {
            return false;
         }
      }
      return true;
   }
   /// <summary>
   /// Returns the WAV entry of each BGM note in bar order, one per note, so a sound used by several
   /// notes appears several times. Notes whose id has no WAV entry are skipped.
   /// </summary>
   public List<WAV数据> 获取所有BGM()
   {
      List<WAV数据> list = [];
      foreach (var keyValuePair in dic小节字典)
      {
         foreach (var cc音符 in keyValuePair.Value.音符列表)
         {
            var note = cc音符;
            if (note[EChannel.BGM])
            {
               var item = WAV列表.Find(w => w.音符编号 == note.值1至1295);
               if (item != null)
               {
                  list.Add(item);
               }
            }
         }
      }
      return list;
   }
   /// <summary>
   /// Reads leading numeric text whatever decimal mark the file used. The first pass stops at the
   /// first character that is not a digit, '.', ',', '+' or '-', and takes the last '.' or ','
   /// before it as the decimal mark. The second pass keeps the digits, puts the current culture's
   /// separator in place of that mark, and drops other marks and signs. Example: "1,234.5" gives
   /// 1234.5, "120bpm" gives 120, and "-5" gives 5.
   /// </summary>
   private bool ParseInvariantDecimal(string input, out decimal result)
   {
      int length = input.Length;
      int separatorIndex = length;
      for (int i = 0; i < length; i++)
      {
         char c = input[i];
         if ("1234567890".IndexOf(c) < 0)
         {
            if (".,".IndexOf(c) >= 0)
            {
               separatorIndex = i;
            }
            else if ("+-".IndexOf(c) < 0)
            {
               break;
            }
         }
      }
      StringBuilder stringBuilder = new StringBuilder(16);
      for (int j = 0; j < length; j++)
      {
         char c2 = input[j];
         if ("1234567890".IndexOf(c2) >= 0)
         {
            stringBuilder.Append(c2);
         }
         else if (".,".IndexOf(c2) >= 0 && j == separatorIndex)
         {
            stringBuilder.Append(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
         }
         else if ("+-".IndexOf(c2) < 0 && ".,".IndexOf(c2) < 0)
         {
            break;
         }
      }
      return decimal.TryParse(stringBuilder.ToString(), out result);
   }
   /// <summary>
   /// Holds the fields a resource entry shares: id, label taken from the ';' comment, file name,
   /// and a volume defaulting to 100, which Output_WAV leaves unwritten.
   /// </summary>
   public class 音符数据
   {
      public int 音符编号 { get; set; }
      public string 标签名 { get; set; }
      public string 文件名 { get; set; }
      public double 音量 { get; set; } = 100d;
   }
   /// <summary>
   /// Adds the background-music flag set by CHAN2B, the PAN value and the MIRROR2B gesture value.
   /// </summary>
   public class WAV数据 : 音符数据
   {
      public bool 是背景音乐 { get; set; }
      public int 声像 { get; set; }
      public int 手势 { get; set; }
   }
   public class BMP数据 : 音符数据
   {
      /// <summary>
      /// Records whether the entry came from a BGA line rather than a BMP line.
      /// </summary>
      public bool 是贴图 { get; set; }
   }
   public class AVI数据 : 音符数据
   {
   }
}

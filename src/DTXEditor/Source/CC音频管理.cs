/*
 * Manages the editor's audio. It opens an ASIO or WASAPI output device, creates one decoding float
 * mixer stream that feeds the device's mixer, and keeps loaded samples in a concurrent dictionary
 * keyed by string. Samples are loaded on thread-pool tasks through 加载单个背景音频, either the fixed hit
 * sounds of 初始化 or a chart's WAV list. Playback, pause, resume and disposal take the same lock
 * that guards the mixer step of loading. Once the 已释放 flag is set, most public calls return
 * without effect.
 */
using System.Collections.Concurrent;
using DTXEditor.Source.Sound;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;

namespace DTXEditor.Source
{
    public class CC音频管理 : IDisposable
    {
        public enum AudioDeviceType
        {
            ASIO = 0,
            WASAPI = 1
        }

        public delegate void 音频加载回调();
        private AudioDeviceType 设备类型;
        private ISoundDevice? 音频设备;
        private readonly ConcurrentDictionary<string, CCSound> _音频播放器;
        private readonly object _锁对象 = new object();  
        private bool _已释放 = false;
        private int 混音器句柄;
        private string 当前文件路径 = string.Empty;

        /// <summary>
        /// Construction throws if the mixer stream cannot be created, so a constructed instance
        /// always holds a non-zero mixer handle.
        /// </summary>
        public CC音频管理(AudioDeviceType deviceType = AudioDeviceType.WASAPI)
        {
            设备类型 = deviceType;
            _音频播放器 = new ConcurrentDictionary<string, CCSound>();
            _已释放 = false;

            初始化音频设备();
        }

        private void 初始化音频设备()
        {
            try
            {
                if (设备类型 == AudioDeviceType.ASIO)
                {
                    音频设备 = new CCSoundDeviceASIO(50, 0);
                }
                else
                {
                    音频设备 = new CCSoundDeviceWASAPI(50, -1);
                }

                // The mixer uses the device's own sample rate and channel count. Because it is a
                // decode stream, it produces data only when pulled. Adding it as a channel of the
                // device's hMixer is what routes every sample loaded into it to the output.
                混音器句柄 = BassMix.BASS_Mixer_StreamCreate(
                    (int)音频设备.sampleRate,
                    音频设备.outputChannels,
                    BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_PRESCAN | BASSFlag.BASS_STREAM_DECODE
                );
                // BASS returns 0 on failure, and the error code is put into the exception message.
                if (混音器句柄 == 0)
                {
                    throw new Exception($"创建混音器失败: {Bass.BASS_ErrorGetCode()}");
                }
                BassMix.BASS_Mixer_StreamAddChannel(音频设备.hMixer, 混音器句柄, BASSFlag.BASS_DEFAULT);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each call below loads asynchronously and is silently skipped when its file is missing.
        /// None of these keys starts with "bgm", so a later 加载所有音频 removes them again.
        /// </summary>
        public void 初始化()
        {
            var 当前目录 = AppDomain.CurrentDomain.BaseDirectory;
            预加载音频($"26_", Path.Combine(当前目录, "音效", "gtp.ogg"));
            预加载音频($"17_", Path.Combine(当前目录, "音效", "gts.ogg"));
            预加载音频($"27_", Path.Combine(当前目录, "音效", "hitsoundbassdrum.ogg"));
            预加载音频($"18_", Path.Combine(当前目录, "音效", "hitsoundcrash.ogg"));
            预加载音频($"19_", Path.Combine(当前目录, "音效", "hitsoundhighhatclose.ogg"));
            预加载音频($"20_", Path.Combine(当前目录, "音效", "hitsoundhighhatopen.ogg"));
            预加载音频($"21_", Path.Combine(当前目录, "音效", "hitsoundsnare.ogg"));
            预加载音频($"23_", Path.Combine(当前目录, "音效", "hitsoundtom1.ogg"));
            预加载音频($"22_", Path.Combine(当前目录, "音效", "hitsoundtom2.ogg"));
            预加载音频($"13_", Path.Combine(当前目录, "音效", "nodo.ogg"));
            预加载音频($"24_", Path.Combine(当前目录, "音效", "hitsoundleftcymbal.ogg"));
            预加载音频($"25_", Path.Combine(当前目录, "音效", "hitsoundrightcymbal.ogg"));
        }
        /// <summary>
        /// Loads one sample under key into the shared mixer. 是否加载失败 is true only when an
        /// exception escapes the outer try or the mixer add fails; a duplicate key or a disposed
        /// manager returns null with it still false. 是背景音乐 is not read.
        /// </summary>
        private CCSound? 加载单个背景音频(string key, string 完整路径, bool 是背景音乐, out bool 是否加载失败)
        {
            是否加载失败 = false;
            CCSound 临时声音 = null!;
            try
            {
                // The sound is decoded against this manager's mixer handle before it is
                // registered, so the stream exists before any other thread can fetch it by key.
                临时声音 = new CCSound(完整路径);
                临时声音.创建音频(完整路径, 混音器句柄);
                临时声音.nVolume = 100;
                // If the key is already taken, the existing entry is kept and this new copy is
                // freed, so concurrent loads of one key leave exactly one sound.
                if (!_音频播放器.TryAdd(key, 临时声音))
                {
                    临时声音.释放资源(true);
                    return null;
                }
                lock (_锁对象)
                {
                    // Dispose may have run while the file was decoding. The entry just added is
                    // therefore freed and removed instead of outliving the manager.
                    if (_已释放)
                    {
                        try { 临时声音.释放资源(true); } catch { }
                        _音频播放器.TryRemove(key, out _);
                        return null;
                    }

                    try
                    {
                        // 添加到混音器 reports failure by returning false. Only this case, or an
                        // exception escaping the outer try, sets the out flag.
                        是否加载失败 = !临时声音.添加到混音器();
                        if (是否加载失败)
                        {
                            临时声音.释放资源(true);
                            _音频播放器.TryRemove(key, out _);
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        try { 临时声音.释放资源(true); } catch { }
                        _音频播放器.TryRemove(key, out _);
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                是否加载失败 = true;
                if (临时声音 != null)
                {
                    try { 临时声音.释放资源(true); } catch { }
                    _音频播放器.TryRemove(key, out _);
                }
                return null;
            }
            return 临时声音;
        }
        /// <summary>
        /// With an empty WAV list, the callback runs at once on the caller's thread and the
        /// existing sounds are left untouched. Otherwise the callback runs later, on a pool thread.
        /// </summary>
        public void 加载所有音频(DTX文件 当前DTX文件, 音频加载回调? 回调 = null)
        {
            var 当前DTX文件列表 = 当前DTX文件.WAV列表;
            if (当前DTX文件列表.Count == 0)
            {
                回调?.Invoke();
                return;
            }
            // Every key not starting with "bgm" is removed, including the hit sounds from 初始化. The
            // keys are copied with ToList first so that entries can be removed while iterating.
            foreach (var key in _音频播放器.Where(sound => sound.Key.IndexOf("bgm") != 0).Select(sound => sound.Key).ToList())
            {
                lock (_锁对象)
                {
                    if (_音频播放器.TryGetValue(key , out var oldSound))
                    {
                        try{oldSound?.释放资源(true);} catch { }
                        _音频播放器.TryRemove(key,out _);
                    }
                }
            }
            bool 所有音频加载成功 = true;
            var 任务列表 = new List<Task>();

            foreach (var wav信息 in 当前DTX文件列表)
            {
                // Sample file names are resolved relative to the chart file's own folder, or as they are
                // for a chart that was never saved.
                string 完整路径 = Path.Combine(Path.GetDirectoryName(当前DTX文件._文件路径) ?? "", wav信息.文件名);
                var 加载任务 = Task.Run(() =>
                {
                    // The key is the note number as a string. If two WAV entries share a number,
                    // only the first to finish TryAdd is kept.
                    _ = 加载单个背景音频(wav信息.音符编号.ToString(), 完整路径, true, out bool 是否加载失败);
                    if (是否加载失败)
                    {
                        所有音频加载成功 = false;
                    }
                });
                任务列表.Add(加载任务);
            }

            // The continuation fires after every load task ends, including failed ones. It is
            // skipped if the manager was disposed in the meantime, in which case 当前文件路径 is not
            // updated.
            Task.WhenAll(任务列表).ContinueWith(t =>
            {
                if (!_已释放)
                {
                    当前文件路径 = 当前DTX文件._文件路径;
                    回调?.Invoke();
                }
            });
        }

        /// <summary>
        /// This is fire-and-forget. A missing file invokes the callback synchronously; otherwise
        /// the callback runs on a pool thread after the load attempt, whether it succeeded or not.
        /// </summary>
        public void 预加载音频(string key, string 完整路径, bool 是背景音乐 = false, 音频加载回调? 回调 = null)
        {
            if (_已释放) return;
            if (File.Exists(完整路径) == false)
            {
                回调?.Invoke();
                return;
            }
            Task.Run(() => { _ = 加载单个背景音频(key, 完整路径, 是背景音乐, out bool _); 回调?.Invoke(); }).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike 获取音频, this does not check for disposal. After Dispose the dictionary is empty, so
        /// it returns false.
        /// </summary>
        public bool 是否已加载音频(string 键值)
        {
            return _音频播放器.ContainsKey(键值);
        }

        public CCSound? 获取音频(string 键值)
        {
            if (_已释放) return null;
            if (_音频播放器.TryGetValue(键值, out var sound))
            {
                return sound;
            }
            return null;
        }

        /// <summary>
        /// Rewinding first makes each trigger restart the sample from its beginning. Speed and
        /// volume are applied before playback starts, and failures are logged to the console rather
        /// than thrown.
        /// </summary>
        public void 播放音频(CCSound sound, int 音量, bool 止音 = false, double 播放速度 = 1)
        {
            if (_已释放 || sound == null) return;

            try
            {
                lock (_锁对象)
                {
                    sound.将播放位置重置到开头();
                    sound.dbPlaySpeed = 播放速度;
                    sound.nVolume = 音量;
                    sound.播放声音();
                    if (止音)
                    {
                        sound.模拟止音(150);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"音频播放失败: {sound.strFilePath}, 错误: {ex.Message}");
            }
        }
        /// <summary>
        /// Unlike 播放音频, this seeks to the elapsed time instead of rewinding. An unknown key does
        /// nothing.
        /// </summary>
        public void 从中间播放音频(string 键值, double 已过时间, int 音量, double 播放速度)
        {
            if (_已释放 || !_音频播放器.TryGetValue(键值, out var sound)) return;

            try
            {
                lock (_锁对象)
                {
                    sound.更改播放位置(已过时间);
                    sound.dbPlaySpeed = 播放速度;
                    sound.nVolume = 音量;
                    sound.播放声音();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"音频播放失败: {键值}, 错误: {ex.Message}");
            }
        }

        /// <summary>
        /// Each stop is wrapped separately, so one failing sound does not keep the rest from
        /// stopping.
        /// </summary>
        public void 暂停所有音频()
        {
            if (_已释放) return;

            lock (_锁对象)
            {
                foreach (var sound in _音频播放器.Values)
                {
                    try
                    {
                        sound.停止声音();
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// This starts every loaded sound, not only the ones that were playing before 暂停所有音频.
        /// </summary>
        public void 播放所有音频()
        {
            if (_已释放) return;

            lock (_锁对象)
            {
                foreach (var sound in _音频播放器.Values)
                {
                    try
                    {
                        sound.播放声音();
                    }
                    catch { }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// On the Dispose path, the sounds, the mixer stream and the device are released under the
        /// lock, so this cannot interleave with a load's mixer step. From the finalizer nothing is
        /// released; only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_已释放) return;

            if (disposing)
            {
                lock (_锁对象)
                {
                    foreach (var sound in _音频播放器.Values)
                    {
                        try
                        {
                            sound.释放资源(true);
                        }
                        catch { }
                    }

                    _音频播放器.Clear();

                    if (混音器句柄 != 0)
                    {
                        Bass.BASS_StreamFree(混音器句柄);
                    }

                    音频设备?.Dispose();
                }
            }

            // The flag is set only after cleanup. Loads that wait on the lock then see it set and
            // free their own sounds.
            _已释放 = true;
        }

        ~CC音频管理()
        {
            Dispose(false);
        }
    }
}

/*
 * Plays one audio file through a BASS mixer. 创建音频 decodes the file into a float source stream and
 * builds a tempo stream on top of it. 添加到混音器 adds both streams to the mixer with the flag that
 * 停止声音 uses to pause. 播放声音 and 停止声音 then clear or set that flag on whichever handle hBassStream
 * picks: the source stream at about 1x speed, otherwise the tempo stream. Volume and fades are
 * mixer envelopes on that picked channel. Calls must follow the order constructor, 创建音频, 添加到混音器,
 * then play, stop and seek; 释放资源 or Dispose removes the streams again.
 */
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;


namespace DTXEditor.Source.Sound
{
    /// <summary>
    /// 播放声音的类<br></br>
    /// <list type="bullet">
    /// <item>从文件创建原始音频流和Tempo FX流，<br></br>
    /// 并将其添加到指定的混音器中播放。</item>
    /// </list>
    /// </summary>
    public class CCSound : IDisposable
    {
        /// <summary>
        /// 乐器类型
        /// </summary>
        public enum EInstType
        {
            Unknown = 0,
        }

        /// <summary>
        /// 音频文件路径
        /// </summary>
        public string strFilePath;
        /// <summary>
        /// 这个对象投掷的BassStream的句柄
        /// </summary>
        private int hBassSongStream = 0;
        /// <summary>
        /// 与此对象投掷的BassStream关联的BassFx的句柄
        /// </summary>
        private int hBassFxStream = 0;
        /// <summary>
        /// 该对象使用的BassMixer的句柄
        /// </summary>
        private int hBassMixerRef = 0;
        /// <summary>
        /// Dispose已经执行了true
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// 播放音量(%)的值
        /// </summary>
        private int nVolumeValue;
        /// <summary>
        /// 播放速度的值
        /// </summary>
        private double dbFXPlaySpeed;
        /// <summary>
        /// 播放速度是否为1倍
        /// </summary>
        private bool b再生速度の倍率が1倍;
        /// <summary>
        /// FX加工前的原始采样率
        /// </summary>
        private int FX加工前の音本来のサンプリングレート;
        /// <summary>
        /// true时通过Tempo改变播放速度，false时通过采样率改变
        /// </summary>
        private bool b用Tempo改变速度;
        /// <summary>
        /// 播放音量(%)
        /// </summary>
        public int nVolume
        {
            get
            {
                return this.nVolumeValue;
            }
            set
            {
                // Out-of-range values are clamped, so 150 becomes 100 and -5 becomes 0. Before
                // 创建音频 only the field changes, and 创建音频 applies it later.
                this.nVolumeValue = Math.Clamp(value, 0, 100);
                if (this.hBassSongStream != 0)
                {
                    // 混音器中的通道通过envelope设置音量
                    float volume = (this.nVolumeValue / 100.0f);
                    // A single node at position 0 holds the level flat for the whole channel; for
                    // example, 80 gives 0.8. It goes only to the channel hBassStream picks, so the
                    // speed setter has to reapply it after a switch.
                    BassMix.BASS_Mixer_ChannelSetEnvelope(this.hBassStream, BASSMIXEnvelope.BASS_MIXER_ENV_VOL, new BASS_MIXER_NODE[] { new BASS_MIXER_NODE(0, volume) }, 1);
                }
            }
        }
        /// <summary>
        /// FX参数<br></br>
        /// 播放速度（1.0为原速）
        /// </summary>
        public double dbPlaySpeed
        {
            get
            {
                return this.dbFXPlaySpeed;
            }
            set
            {
                // Only a changed value does anything. The handle is read before the change so that
                // a move between the source and tempo streams can be detected afterwards.
                if (this.dbFXPlaySpeed != value)
                {
                    // 播放速度已更改
                    int 变更前channel = this.hBassStream;
                    this.dbFXPlaySpeed = value;
                    // Speeds within 0.001 of 1 count as 1x, so 1.0005 picks the source stream
                    // while 1.01 picks the tempo stream.
                    this.b再生速度の倍率が1倍 = (Math.Abs(this.dbFXPlaySpeed - 1.0) < 0.001);
                    if (this.hBassSongStream != 0)
                    {
                        int channel = this.hBassStream;
                        // Tempo takes a percent change from normal speed, so 1.5 gives 50 and 0.5
                        // gives -50.
                        if (this.b用Tempo改变速度)
                        {
                            // 仅在b用Tempo改变速度=true时才有效
                            Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_TEMPO, (float)(this.dbFXPlaySpeed * 100.0 - 100.0));  // -95%～5000%
                        }
                        else
                        {
                            // 通过改变采样率改变播放速度
                            // 仅在b用Tempo改变速度=false时有效，本类未使用。
                            Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_FREQ, (float)(this.dbFXPlaySpeed * this.FX加工前の音本来のサンプリングレート));  // 100～100000
                        }
                        // A switch between the original and the tempo stream hands the volume on,
                        // and a playing sound goes on in the new channel while the old one pauses.
                        if (channel != 变更前channel)
                        {
                            this.nVolume = this.nVolumeValue;
                            // Passing BASS_DEFAULT as the mask only reads the old channel's flags.
                            // A clear pause flag means the old channel was playing, so it is
                            // paused and the new channel started; a sound that was already paused
                            // stays paused.
                            if ((BassMix.BASS_Mixer_ChannelFlags(变更前channel, BASSFlag.BASS_DEFAULT, BASSFlag.BASS_DEFAULT) & BASSFlag.BASS_STREAM_PRESCAN) == 0)
                            {
                                BassMix.BASS_Mixer_ChannelFlags(变更前channel, BASSFlag.BASS_STREAM_PRESCAN, BASSFlag.BASS_STREAM_PRESCAN);
                                this.播放声音();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 播放速度不是1倍且已创建FX流时，返回FX流的句柄。
        /// 否则返回原始音频流的句柄。
        /// </summary>
        public int hBassStream
        {
            get
            {
                // Without a tempo stream, as before 创建音频, the source handle is returned even at
                // other speeds. Before creation both handles are 0.
                return (((this.b再生速度の倍率が1倍) || (this.hBassFxStream == 0)) ? this.hBassSongStream : this.hBassFxStream);
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="path">音频文件路径</param>
        public CCSound(string path)
        {
            // Only stores settings. No BASS stream exists until 创建音频, so play, stop and seek calls
            // do nothing before then.
            this.strFilePath = path;
            this.nVolumeValue = 100;
            this.dbFXPlaySpeed = 1.0;
            this.b再生速度の倍率が1倍 = true;
            this.b用Tempo改变速度 = true;
        }

        /// <summary>
        /// 创建一首歌的BassStream和Tempo FX流，并记录要使用的BassMixer。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="hMixer"></param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="Exception"></exception>
        public void 创建音频(string filePath, int hMixer)
        {
            // A second call without 释放资源(true) in between throws, so one object holds at most one
            // pair of streams.
            if (this.hBassSongStream != 0 || this.hBassFxStream != 0)
            {
                throw new InvalidOperationException("流已在构造函数中创建！它不能在这里执行！！！");
            }
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("文件找不到:", filePath);
            }
            // A decode stream only produces data when something pulls from it, here the tempo
            // stream or the mixer; it is never played directly.
            this.hBassSongStream = Bass.BASS_StreamCreateFile(filePath, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);   // 作为原始音频创建
            if (this.hBassSongStream == 0)
            {
                throw new Exception($"创建流时出错:{Bass.BASS_ErrorGetCode()}"); // 获取错误代码
            }
            float num = 0f;
            if (!Bass.BASS_ChannelGetAttribute(hBassSongStream, BASSAttribute.BASS_ATTRIB_FREQ, ref num)) // 将原始采样率保留到变量里
            {
                Bass.BASS_StreamFree(this.hBassSongStream);                                                  // 释放（确保释放）
                this.hBassSongStream = 0;
                throw new Exception($"获取流属性时出错:{Bass.BASS_ErrorGetCode()}"); // 获取错误代码
            }
            // The source rate is kept for the sample-rate speed path; for example, a 44100 Hz file
            // at speed 1.5 would be set to 66150.
            this.FX加工前の音本来のサンプリングレート = (int)num;
            // The tempo stream is built on the source stream and is itself a decode stream for the
            // mixer to pull. If it fails, the source is freed and zeroed so a later call passes
            // the check at the top.
            this.hBassFxStream = Un4seen.Bass.AddOn.Fx.BassFx.BASS_FX_TempoCreate(this.hBassSongStream, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_OVER_VOL);  // 创建 FX对象
            if (this.hBassFxStream == 0)
            {
                Bass.BASS_StreamFree(hBassSongStream);       // 释放（确保释放）
                this.hBassSongStream = 0;
                throw new Exception($"创建立方体流失败:{Bass.BASS_ErrorGetCode()}"); // 获取错误代码
            }
            // The quick algorithm lowers tempo-processing quality in exchange for less CPU.
            Bass.BASS_ChannelSetAttribute(this.hBassFxStream, BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_USE_QUICKALGO, 1);   // 使用快速算法

            // The mixer is only recorded here; nothing joins it until 添加到混音器 runs. The stored
            // volume is then applied to the picked channel.
            this.hBassMixerRef = hMixer;
            this.nVolume = this.nVolumeValue;
        }
        /// <summary>
        /// 将此对象的bassStream添加到指定的bassMixer
        /// </summary>
        public bool 添加到混音器()
        {

            // Returns false before 创建音频 or after 释放资源, since both leave a handle at 0.
            if (this.hBassSongStream == 0 || this.hBassMixerRef == 0)
            {
                return false;
            }

            bool 歌曲流已添加 = false;
            bool FX流已添加 = false;
            if (this.hBassSongStream != 0)
            {
                // Both streams join the mixer with the pause flag set, so nothing sounds until
                // 播放声音 clears it on one of them.
                歌曲流已添加 = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamAddChannel(this.hBassMixerRef, this.hBassSongStream, BASSFlag.BASS_STREAM_PRESCAN);
            }
            if (this.hBassFxStream != 0)
            {
                FX流已添加 = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamAddChannel(this.hBassMixerRef, this.hBassFxStream, BASSFlag.BASS_STREAM_PRESCAN);
            }
            // A partial success counts as success; for example, source added and tempo failed
            // returns true. Only a double failure frees both streams, after which the playback and
            // seek methods return early.
            if ( (!歌曲流已添加) && (!FX流已添加) )   // 仅当所有songStream和fxStream失败时失败
            {
                if (this.hBassSongStream != 0)
                {
                    Bass.BASS_StreamFree(this.hBassSongStream);  // 释放（确保释放）
                    this.hBassSongStream = 0;
                }
                if (this.hBassFxStream != 0)
                {
                    Bass.BASS_StreamFree(this.hBassFxStream);    // 释放（确保释放）
                    this.hBassFxStream = 0;
                }
                return false;
            }

            return true;
        }

        public void 播放声音()
        {
            if (this.hBassSongStream == 0 || this.hBassMixerRef == 0)
            {
                return;
            }

            // Read once so that clearing the pause flag and starting playback act on the same
            // handle.
            int channel = this.hBassStream;

            // 清除通道的BASS_STREAM_PRESCAN标志
            BassMix.BASS_Mixer_ChannelFlags(channel, BASSFlag.BASS_DEFAULT, BASSFlag.BASS_STREAM_PRESCAN);

            // 开始播放
            if (!BassMix.BASS_Mixer_ChannelPlay(channel))
            {
                // When play fails, both streams are added again and the channel restarts from
                // position 0. If adding fails too, 添加到混音器 has already freed both streams.
                if (添加到混音器()) // 播放失败时重新添加到混音器，成功则从开头再次播放
                {
                    this.将播放位置重置到开头();
                    BassMix.BASS_Mixer_ChannelPlay(channel);
                }
            }
        }

        /// <summary>
        /// Fades out instead of pausing: the channel keeps running, silent, and its pause flag
        /// stays clear. A later 播放声音 therefore does not bring the sound back by itself.
        /// </summary>
        public void 模拟止音(int decayTimeMs = 150)
        {
            if (this.hBassSongStream == 0 || this.hBassMixerRef == 0)
            {
                return;
            }

            int channel = this.hBassStream;
            float volume = this.nVolumeValue / 100.0f;

            // The current volume sits at position 0 and falls to 0 after decayTimeMs, in the
            // channel's bytes; the default 150 on a 44100 Hz stereo float stream gives 52920.
            // nVolume itself is unchanged, so setting it again replaces the fade envelope.
            var points = new BASS_MIXER_NODE[]
            {
                new BASS_MIXER_NODE(0, volume),
                new BASS_MIXER_NODE(Bass.BASS_ChannelSeconds2Bytes(channel, decayTimeMs / 1000.0), 0)
            };
            if (!BassMix.BASS_Mixer_ChannelSetEnvelope(channel, BASSMIXEnvelope.BASS_MIXER_ENV_VOL, points, points.Length))
            {
                // A failed envelope is only logged; no exception reaches the caller.
                Console.WriteLine($"应用音量包络线的错误:{Bass.BASS_ErrorGetCode()}");
            }
        }

        /// <summary>
        /// 暂停声音（不设置开始位置等）
        /// </summary>
        public void 停止声音()
        {
            // Pausing keeps the position, so the next 播放声音 resumes where it stopped unless
            // 将播放位置重置到开头 runs first.
            if (this.hBassSongStream == 0 || this.hBassMixerRef == 0)
            {
                return;
            }

            // 设置通道的BASS_STREAM_PRESCAN标志
            BassMix.BASS_Mixer_ChannelFlags(this.hBassStream, BASSFlag.BASS_STREAM_PRESCAN, BASSFlag.BASS_STREAM_PRESCAN);
        }
        /// <summary>
        /// 重置到声音的开头
        /// </summary>
        public void 将播放位置重置到开头()
        {
            if (this.hBassSongStream != 0)
            {
                // Moves only the picked channel. 播放声音 calls this after adding the streams again.
                BassMix.BASS_Mixer_ChannelSetPosition(this.hBassStream, 0L);
            }
        }
        public void 更改播放位置(double 时间_秒)
        {
            // 位置（秒）→ Mixer中的位置指定
            if (this.hBassSongStream != 0)
            {
                // Bytes come from the picked channel's format; for example, 2.0 s of a 44100 Hz
                // stereo float stream is 705600 bytes.
                BassMix.BASS_Mixer_ChannelSetPosition(this.hBassStream, Bass.BASS_ChannelSeconds2Bytes(hBassStream, 时间_秒), BASSMode.BASS_POS_BYTE); // 将秒换算为字节后设置位置
            }
        }


        // 从混音器中取出并释放声音

        /// <summary>
        /// 从Mixer中删除BASS流
        /// </summary>
        /// <param name="freeStream">
        /// 如果是true，则在取消注册时也会释放BassStream。
        /// 如果为false，则仅从Mixer中删除</param>
        public void 释放资源(bool freeStream)
        {
            // With neither handle set, the mixer calls are skipped.
            if (this.hBassSongStream != 0 || this.hBassFxStream != 0)
            {
                // Both streams were added to the mixer, so both are removed.
                BassMix.BASS_Mixer_ChannelRemove(this.hBassSongStream);
                BassMix.BASS_Mixer_ChannelRemove(this.hBassFxStream);

                // 当freeStream=true时，同时释放bassStream
                if (freeStream)
                {
                    if (this.hBassSongStream != 0)
                    {
                        Bass.BASS_StreamFree(this.hBassSongStream);
                        this.hBassSongStream = 0;
                    }
                    if (this.hBassFxStream != 0)
                    {
                        Bass.BASS_StreamFree(this.hBassFxStream);
                        this.hBassFxStream = 0;
                    }
                }
            }
            // Cleared in every case, so play and stop do nothing afterwards. With freeStream false
            // the streams stay allocated, and 创建音频 keeps throwing until 释放资源(true) runs.
            this.hBassMixerRef = 0;

        }





        #region [ IDisposable ]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            // Streams are freed only on the explicit Dispose path; the finalizer passes false and
            // makes no BASS calls.
            if (disposing)
            {
                // 进行丢弃处理。
                this.释放资源(true); // 从混音器中卸下，释放音频流本身
            }
            // Set on the finalizer path as well, so any later Dispose returns at once.
            this.disposed = true;
        }
        ~CCSound()
        {
            this.Dispose(false);
        }
        #endregion
    }
}

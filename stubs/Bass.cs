// Stand-in for the BASS audio libraries (Un4seen.Bass, .AddOn.Mix, .AddOn.Fx, Un4seen.BassAsio,
// Un4seen.BassWasapi), which NuGet does not serve. The audio engine and its output device are not
// rebuilt: this keeps only the members the Sound files and CC音频管理 call. Handles are handed out
// and remembered, a stream needs an existing file, channels keep their position, play flag,
// envelope and attributes, device enumeration offers one default enabled output, and data reads
// return silence. No sound comes out.
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_FLOAT = 1,
        BASS_STREAM_PRESCAN = 2,
        BASS_STREAM_DECODE = 4,
        BASS_SAMPLE_OVER_VOL = 8,
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_FREQ,
        BASS_ATTRIB_VOL,
        BASS_ATTRIB_TEMPO,
        BASS_ATTRIB_TEMPO_OPTION_USE_QUICKALGO,
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
    }

    public enum BASSMode
    {
        BASS_POS_BYTE,
    }

    public enum BASSError
    {
        BASS_OK,
        BASS_ERROR_FILEOPEN,
        BASS_ERROR_HANDLE,
        BASS_ERROR_INIT,
        BASS_ERROR_ALREADY,
        BASS_ERROR_DEVICE,
        BASS_ERROR_NOTAVAIL,
    }

    public class BASS_CHANNELINFO
    {
        public int freq;
        public int chans;
    }

    /// <summary>
    /// One stream, tempo stream or mixer, as the stand-in remembers it.
    /// </summary>
    internal class StandInChannel
    {
        public int Freq;
        public int Chans;
        public BASSFlag Flags;
        public int Mixer;
        public long Position;
        public bool Playing;
        public Un4seen.Bass.AddOn.Mix.BASS_MIXER_NODE[] Envelope;
        public readonly Dictionary<BASSAttribute, float> Attributes = new();
    }

    public static class Bass
    {
        internal static readonly object Lock = new();
        internal static readonly Dictionary<int, StandInChannel> Channels = new();
        private static int nextHandle = 1;
        private static bool initialized;
        [ThreadStatic] private static BASSError lastError;

        internal static bool Fail(BASSError error)
        {
            lastError = error;
            return false;
        }

        internal static bool Ok()
        {
            lastError = BASSError.BASS_OK;
            return true;
        }

        internal static int Create(int freq, int chans, BASSFlag flags)
        {
            lock (Lock)
            {
                if (!initialized)
                {
                    Fail(BASSError.BASS_ERROR_INIT);
                    return 0;
                }
                var channel = new StandInChannel { Freq = freq, Chans = chans, Flags = flags };
                channel.Attributes[BASSAttribute.BASS_ATTRIB_FREQ] = freq;
                channel.Attributes[BASSAttribute.BASS_ATTRIB_VOL] = 1f;
                int handle = nextHandle++;
                Channels[handle] = channel;
                Ok();
                return handle;
            }
        }

        internal static StandInChannel Find(int handle)
        {
            lock (Lock)
            {
                if (Channels.TryGetValue(handle, out var channel))
                {
                    Ok();
                    return channel;
                }
                Fail(BASSError.BASS_ERROR_HANDLE);
                return null;
            }
        }

        /// <summary>
        /// Only the initialised state is recorded. The device, rate, flags and window are ignored,
        /// so an unknown device never fails here with BASS_ERROR_DEVICE as it does in BASS.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (Lock)
            {
                if (initialized)
                {
                    return Fail(BASSError.BASS_ERROR_ALREADY);
                }
                initialized = true;
                return Ok();
            }
        }

        public static bool BASS_Free()
        {
            lock (Lock)
            {
                if (!initialized)
                {
                    return Fail(BASSError.BASS_ERROR_INIT);
                }
                initialized = false;
                Channels.Clear();
                return Ok();
            }
        }

        public static BASSError BASS_ErrorGetCode() => lastError;

        /// <summary>
        /// BASS decodes the file and reports its own rate and channel count. Here any existing file
        /// gives a 44100 Hz stereo channel, and the offset and length are ignored.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!File.Exists(file))
            {
                Fail(BASSError.BASS_ERROR_FILEOPEN);
                return 0;
            }
            return Create(44100, 2, flags);
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Lock)
            {
                return Channels.Remove(handle) ? Ok() : Fail(BASSError.BASS_ERROR_HANDLE);
            }
        }

        /// <summary>
        /// Only attributes that were set are known: rate and volume from creation, tempo on tempo
        /// streams, and anything set later. Any other attribute fails with BASS_ERROR_NOTAVAIL,
        /// whereas BASS returns the current value of any attribute the channel supports.
        /// </summary>
        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var channel = Find(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Lock)
            {
                if (!channel.Attributes.TryGetValue(attrib, out float stored))
                {
                    return Fail(BASSError.BASS_ERROR_NOTAVAIL);
                }
                value = stored;
                return true;
            }
        }

        /// <summary>
        /// Any attribute is stored on any channel, whereas BASS rejects an attribute the channel
        /// does not support.
        /// </summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var channel = Find(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Lock)
            {
                channel.Attributes[attrib] = value;
            }
            return true;
        }

        /// <summary>
        /// Hands back silence: the buffer is zeroed and its whole length counts as read.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, IntPtr buffer, int length)
        {
            // The length is used as a plain byte count; flag bits that BASS reads from it, such as
            // FFT requests, are not read here.
            if (Find(handle) == null)
            {
                return -1;
            }
            if (buffer != IntPtr.Zero && length > 0)
            {
                Marshal.Copy(new byte[length], 0, buffer, length);
            }
            return length;
        }

        public static BASS_CHANNELINFO BASS_ChannelGetInfo(int handle)
        {
            var channel = Find(handle);
            return channel == null ? null : new BASS_CHANNELINFO { freq = channel.Freq, chans = channel.Chans };
        }

        /// <summary>
        /// 32-bit float samples, as every stream here is created.
        /// </summary>
        public static long BASS_ChannelSeconds2Bytes(int handle, double seconds)
        {
            // BASS uses 2 bytes per sample unless the channel is float, but this always uses 4;
            // for example, 0.5 s at 44100 Hz stereo gives 22050 × 2 × 4 = 176400.
            var channel = Find(handle);
            return channel == null ? -1 : (long)(seconds * channel.Freq) * channel.Chans * 4;
        }
    }
}

namespace Un4seen.Bass.AddOn.Mix
{
    public enum BASSMIXEnvelope
    {
        BASS_MIXER_ENV_VOL,
    }

    public struct BASS_MIXER_NODE
    {
        public long pos;
        public float val;

        public BASS_MIXER_NODE(long pos, float val)
        {
            this.pos = pos;
            this.val = val;
        }
    }

    public static class BassMix
    {
        /// <summary>
        /// The channel, when it is plugged into a mixer; otherwise null and a handle error.
        /// </summary>
        private static StandInChannel InMixer(int handle)
        {
            var channel = Bass.Find(handle);
            if (channel == null || channel.Mixer == 0)
            {
                Bass.Fail(BASSError.BASS_ERROR_HANDLE);
                return null;
            }
            return channel;
        }

        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags) => Bass.Create(freq, chans, flags);

        /// <summary>
        /// Any channel handle is accepted as the mixer, where BassMix requires a mixer stream; the
        /// source only records which mixer it belongs to.
        /// </summary>
        public static bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags)
        {
            var mixer = Bass.Find(handle);
            var source = mixer == null ? null : Bass.Find(channel);
            if (source == null || handle == channel)
            {
                return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
            }
            lock (Bass.Lock)
            {
                source.Mixer = handle;
                source.Flags |= flags;
            }
            return true;
        }

        public static bool BASS_Mixer_ChannelRemove(int handle)
        {
            var channel = InMixer(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Bass.Lock)
            {
                channel.Mixer = 0;
                channel.Playing = false;
            }
            return true;
        }

        public static BASSFlag BASS_Mixer_ChannelFlags(int handle, BASSFlag flags, BASSFlag mask)
        {
            var channel = Bass.Find(handle);
            if (channel == null)
            {
                return (BASSFlag)(-1);
            }
            lock (Bass.Lock)
            {
                channel.Flags = (channel.Flags & ~mask) | (flags & mask);
                return channel.Flags;
            }
        }

        public static bool BASS_Mixer_ChannelPlay(int handle)
        {
            var channel = InMixer(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Bass.Lock)
            {
                channel.Playing = true;
            }
            return true;
        }

        public static bool BASS_Mixer_ChannelSetEnvelope(int handle, BASSMIXEnvelope type, BASS_MIXER_NODE[] nodes, int count)
        {
            var channel = InMixer(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Bass.Lock)
            {
                channel.Envelope = nodes.Take(count).ToArray();
            }
            return true;
        }

        public static bool BASS_Mixer_ChannelSetPosition(int handle, long pos) => BASS_Mixer_ChannelSetPosition(handle, pos, BASSMode.BASS_POS_BYTE);

        /// <summary>
        /// The mode is ignored and the value is kept as given; nothing is decoded or seeked.
        /// </summary>
        public static bool BASS_Mixer_ChannelSetPosition(int handle, long pos, BASSMode mode)
        {
            var channel = InMixer(handle);
            if (channel == null)
            {
                return false;
            }
            lock (Bass.Lock)
            {
                channel.Position = pos;
            }
            return true;
        }
    }
}

namespace Un4seen.Bass.AddOn.Fx
{
    public static class BassFx
    {
        /// <summary>
        /// A tempo stream takes its source's rate and channel count.
        /// </summary>
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            var source = Bass.Find(channel);
            if (source == null)
            {
                return 0;
            }
            int handle = Bass.Create(source.Freq, source.Chans, flags);
            if (handle != 0)
            {
                Bass.BASS_ChannelSetAttribute(handle, BASSAttribute.BASS_ATTRIB_TEMPO, 0f);
            }
            return handle;
        }
    }
}

namespace Un4seen.BassAsio
{
    using Un4seen.Bass;

    public delegate int ASIOPROC(bool input, int channel, IntPtr buffer, int length, IntPtr user);

    [Flags]
    public enum BASSASIOInit
    {
        BASS_ASIO_THREAD = 1,
    }

    public enum BASSASIOFormat
    {
        BASS_ASIO_FORMAT_16BIT,
    }

    public class BASS_ASIO_INFO
    {
        public int outputs;
    }

    /// <summary>
    /// One driver, index 0, with two outputs.
    /// </summary>
    public static class BassAsio
    {
        private static bool initialized;
        private static double rate;
        private static int bufferLength;
        private static readonly Dictionary<int, ASIOPROC> enabled = new();
        private static BASSError lastError;

        private static bool Result(bool ok, BASSError error)
        {
            lastError = ok ? BASSError.BASS_OK : error;
            return ok;
        }

        public static bool BASS_ASIO_Init(int device, BASSASIOInit flags)
        {
            if (device != 0)
            {
                return Result(false, BASSError.BASS_ERROR_DEVICE);
            }
            if (initialized)
            {
                return Result(false, BASSError.BASS_ERROR_ALREADY);
            }
            initialized = true;
            rate = 0;
            return Result(true, BASSError.BASS_OK);
        }

        public static BASS_ASIO_INFO BASS_ASIO_GetInfo() => initialized ? new BASS_ASIO_INFO { outputs = 2 } : null;

        public static bool BASS_ASIO_Free()
        {
            bool ok = initialized;
            initialized = false;
            enabled.Clear();
            return Result(ok, BASSError.BASS_ERROR_INIT);
        }

        public static double BASS_ASIO_GetRate() => initialized ? rate : 0;

        public static bool BASS_ASIO_SetRate(double value)
        {
            if (initialized)
            {
                rate = value;
            }
            return Result(initialized, BASSError.BASS_ERROR_INIT);
        }

        public static BASSError BASS_ASIO_ErrorGetCode() => lastError;

        public static bool BASS_ASIO_ChannelEnable(bool input, int channel, ASIOPROC proc, IntPtr user)
        {
            if (initialized && !input && channel is >= 0 and < 2)
            {
                enabled[channel] = proc;
                return Result(true, BASSError.BASS_OK);
            }
            return Result(false, initialized ? BASSError.BASS_ERROR_HANDLE : BASSError.BASS_ERROR_INIT);
        }

        public static bool BASS_ASIO_ChannelJoin(bool input, int channel, int channel2)
        {
            bool ok = initialized && !input && channel is >= 0 and < 2 && enabled.ContainsKey(channel2);
            return Result(ok, BASSError.BASS_ERROR_HANDLE);
        }

        public static bool BASS_ASIO_ChannelSetFormat(bool input, int channel, BASSASIOFormat format)
        {
            return Result(initialized && !input && enabled.ContainsKey(channel), BASSError.BASS_ERROR_HANDLE);
        }

        /// <summary>
        /// The ASIOPROC callbacks stored by BASS_ASIO_ChannelEnable are never called, so no output
        /// buffers are ever requested.
        /// </summary>
        public static bool BASS_ASIO_Start(int buflen)
        {
            if (initialized)
            {
                bufferLength = buflen;
            }
            return Result(initialized, BASSError.BASS_ERROR_INIT);
        }

        public static int BASS_ASIO_GetLatency(bool input) => initialized ? bufferLength : -1;
    }
}

namespace Un4seen.BassWasapi
{
    using Un4seen.Bass;

    public delegate int WASAPIPROC(IntPtr buffer, int length, IntPtr user);

    [Flags]
    public enum BASSWASAPIInit
    {
        BASS_WASAPI_AUTOFORMAT = 1,
        BASS_WASAPI_BUFFER = 2,
    }

    [Flags]
    public enum BASSWASAPIDeviceInfo
    {
        BASS_DEVICE_ENABLED = 1,
        BASS_DEVICE_DEFAULT = 2,
        BASS_DEVICE_INPUT = 4,
    }

    public class BASS_WASAPI_DEVICEINFO
    {
        public string name;
        public BASSWASAPIDeviceInfo flags;
        public int mixfreq;
        public float minperiod;
        public bool IsDefault => (flags & BASSWASAPIDeviceInfo.BASS_DEVICE_DEFAULT) != 0;
    }

    public class BASS_WASAPI_INFO
    {
        public int freq;
        public int chans;
        public int buflen;
    }

    /// <summary>
    /// One default, enabled output device at index 0.
    /// </summary>
    public static class BassWasapi
    {
        private static BASS_WASAPI_INFO info;
        private static bool started;

        public static BASS_WASAPI_DEVICEINFO BASS_WASAPI_GetDeviceInfo(int device)
        {
            if (device != 0)
            {
                return null;
            }
            return new BASS_WASAPI_DEVICEINFO
            {
                name = "Default output (stand-in)",
                flags = BASSWASAPIDeviceInfo.BASS_DEVICE_ENABLED | BASSWASAPIDeviceInfo.BASS_DEVICE_DEFAULT,
                mixfreq = 44100,
                minperiod = 0.003f,
            };
        }

        /// <summary>
        /// A zero rate or channel count takes the device's own; the buffer is sized for 32-bit
        /// float samples.
        /// </summary>
        public static bool BASS_WASAPI_Init(int device, int freq, int chans, BASSWASAPIInit flags, float buffer, float period, WASAPIPROC proc, IntPtr user)
        {
            var device信息 = BASS_WASAPI_GetDeviceInfo(device);
            if (device信息 == null)
            {
                return Bass.Fail(BASSError.BASS_ERROR_DEVICE);
            }
            if (info != null)
            {
                return Bass.Fail(BASSError.BASS_ERROR_ALREADY);
            }
            int rate = freq > 0 ? freq : device信息.mixfreq;
            int channels = chans > 0 ? chans : 2;
            // No device is opened and the proc is never called. For example, a 0.1 s buffer at
            // 44100 Hz stereo records a buflen of 4410 × 2 × 4 = 35280.
            info = new BASS_WASAPI_INFO { freq = rate, chans = channels, buflen = (int)(buffer * rate) * channels * 4 };
            return Bass.Ok();
        }

        public static BASS_WASAPI_INFO BASS_WASAPI_GetInfo() => info;

        public static bool BASS_WASAPI_Start()
        {
            started = info != null;
            return started ? Bass.Ok() : Bass.Fail(BASSError.BASS_ERROR_INIT);
        }

        public static bool BASS_WASAPI_Stop(bool reset)
        {
            bool wasStarted = started;
            started = false;
            return wasStarted ? Bass.Ok() : Bass.Fail(BASSError.BASS_ERROR_INIT);
        }

        public static bool BASS_WASAPI_Free()
        {
            bool ok = info != null;
            info = null;
            started = false;
            return ok ? Bass.Ok() : Bass.Fail(BASSError.BASS_ERROR_INIT);
        }

        /// <summary>
        /// Nothing is ever queued for output, so the buffered amount is always 0.
        /// </summary>
        public static int BASS_WASAPI_GetData(float[] buffer, int length) => info == null ? -1 : 0;
    }
}

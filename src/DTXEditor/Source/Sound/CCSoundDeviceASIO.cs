/*
 * Plays audio through an ASIO driver by pulling 16-bit PCM out of BASS decode mixers inside the
 * driver's callback. Initialize starts BASS on device 0, which has no output, opens the ASIO
 * driver, joins every output channel to channel 0, and builds two decoding mixers with the inner
 * mixerHandle routed into outputMixerHandle. Sounds made by 创建声音 get the inner mixer's handle.
 * AsioCallback reads from the outer mixer on the driver's thread once BASS_ASIO_Start succeeds.
 * Dispose frees the streams before ASIO and BASS.
 */
using System;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.BassAsio;

namespace DTXEditor.Source.Sound;

public class CCSoundDeviceASIO : ISoundDevice, IDisposable
{
    /// <summary>
    /// Inner mixer handed to new sounds; it is a source of outputMixerHandle and is never read
    /// directly by the callback.
    /// </summary>
    private int mixerHandle;
    /// <summary>
    /// Mixer the ASIO callback pulls from; being decode-only, it advances only as the callback
    /// reads it.
    /// </summary>
    private int outputMixerHandle;
    private bool disposed;
    private int bufferSizeMs;
    public double _sampleRate;
    private int outputChannelCount;
    /// <summary>
    /// Bytes per second of the 16-bit mixer output, computed once in Initialize.
    /// </summary>
    private long bytesPerSecond;
    private long totalBytesRendered;
    /// <summary>
    /// Kept in a field so the delegate passed to native code stays reachable for the life of the
    /// device.
    /// </summary>
    private ASIOPROC asioProc;

    public int hMixer
    {
        get
        {
            return mixerHandle;
        }
        set
        {
            // Replaces the handle that 创建声音 hands out and that Dispose frees; the previous stream
            // is not freed here.
            mixerHandle = value;
        }
    }

    public double sampleRate
    {
        get
        {
            return _sampleRate;
        }
        set
        {
            _sampleRate = value;
        }
    }

    public int outputChannels
    {
        get
        {
            return outputChannelCount;
        }
        set
        {
            outputChannelCount = value;
        }
    }

    public CCSoundDeviceASIO(int bufferSizeMs, int deviceIndex)
    {
        this.bufferSizeMs = bufferSizeMs;
        Initialize(deviceIndex);
    }

    private void Initialize(int deviceIndex)
    {
        // Device 0 initializes BASS without an output so its decoding streams and mixers can run,
        // while ASIO does the actual playback.
        if (!Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero))
        {
            throw new Exception($"BASS_Init failed: {Bass.BASS_ErrorGetCode()}");
        }

        if (!BassAsio.BASS_ASIO_Init(deviceIndex, BASSASIOInit.BASS_ASIO_THREAD))
        {
            // The error code is read before BASS_Free so that call cannot overwrite it.
            BASSError error = Bass.BASS_ErrorGetCode();
            Bass.BASS_Free();
            throw new Exception($"BASS_ASIO_Init failed: {error}");
        }

        BASS_ASIO_INFO asioInfo = BassAsio.BASS_ASIO_GetInfo();
        if (asioInfo == null)
        {
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception("BASS_ASIO_GetInfo failed");
        }

        // When the driver reports a rate of 0, 44100 Hz is forced; any nonzero rate is kept as
        // reported.
        _sampleRate = BassAsio.BASS_ASIO_GetRate();
        if (_sampleRate == 0.0)
        {
            _sampleRate = 44100.0;
            if (!BassAsio.BASS_ASIO_SetRate(_sampleRate))
            {
                BassAsio.BASS_ASIO_Free();
                Bass.BASS_Free();
                throw new Exception($"BASS_ASIO_SetRate failed: {BassAsio.BASS_ASIO_ErrorGetCode()}");
            }
        }

        outputChannelCount = asioInfo.outputs;
        asioProc = AsioCallback;
        // Only channel 0 gets the callback; the loop below joins channels 1 to outputs-1 to it so
        // one callback fills them all, e.g. 8 outputs gives joins for channels 1 through 7.
        if (!BassAsio.BASS_ASIO_ChannelEnable(input: false, 0, asioProc, IntPtr.Zero))
        {
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"BASS_ASIO_ChannelEnable failed: {BassAsio.BASS_ASIO_ErrorGetCode()}");
        }

        for (int i = 1; i < outputChannelCount; i++)
        {
            if (!BassAsio.BASS_ASIO_ChannelJoin(input: false, i, 0))
            {
                BassAsio.BASS_ASIO_Free();
                Bass.BASS_Free();
                throw new Exception($"BASS_ASIO_ChannelJoin({i}) failed: {BassAsio.BASS_ASIO_ErrorGetCode()}");
            }
        }

        // The mixers are created without BASS_SAMPLE_FLOAT, so they produce 16-bit samples, and
        // this format lets the callback copy their bytes straight through.
        if (!BassAsio.BASS_ASIO_ChannelSetFormat(input: false, 0, BASSASIOFormat.BASS_ASIO_FORMAT_16BIT))
        {
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"BASS_ASIO_ChannelSetFormat failed: {BassAsio.BASS_ASIO_ErrorGetCode()}");
        }

        // The decode flag makes both mixers pull-only, so audio advances solely through
        // BASS_ChannelGetData in the callback.
        BASSFlag flags = BASSFlag.BASS_STREAM_PRESCAN | BASSFlag.BASS_STREAM_DECODE;
        mixerHandle = BassMix.BASS_Mixer_StreamCreate((int)_sampleRate, outputChannelCount, flags);
        if (mixerHandle == 0)
        {
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"BASS_Mixer_StreamCreate failed: {Bass.BASS_ErrorGetCode()}");
        }

        outputMixerHandle = BassMix.BASS_Mixer_StreamCreate((int)_sampleRate, outputChannelCount, flags);
        if (outputMixerHandle == 0)
        {
            Bass.BASS_StreamFree(mixerHandle);
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"Output mixer creation failed: {Bass.BASS_ErrorGetCode()}");
        }

        // Routes the inner mixer into the output mixer so the callback receives everything added
        // to hMixer.
        if (!BassMix.BASS_Mixer_StreamAddChannel(outputMixerHandle, mixerHandle, BASSFlag.BASS_DEFAULT))
        {
            Bass.BASS_StreamFree(mixerHandle);
            Bass.BASS_StreamFree(outputMixerHandle);
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"Mixer routing failed: {Bass.BASS_ErrorGetCode()}");
        }

        BASS_CHANNELINFO channelInfo = Bass.BASS_ChannelGetInfo(mixerHandle);
        int bytesPerSample = 2;
        // 2 bytes per sample times channels times rate, e.g. 2 channels at 48000 Hz gives 192000
        // bytes per second.
        long bytesPerFrame = (long)channelInfo.chans * bytesPerSample;
        bytesPerSecond = bytesPerFrame * channelInfo.freq;
        // Buffer length is passed in samples: 10 ms at 48000 Hz gives 480.
        if (!BassAsio.BASS_ASIO_Start((int)(bufferSizeMs * _sampleRate / 1000.0)))
        {
            Bass.BASS_StreamFree(mixerHandle);
            Bass.BASS_StreamFree(outputMixerHandle);
            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
            throw new Exception($"BASS_ASIO_Start failed: {BassAsio.BASS_ASIO_ErrorGetCode()}");
        }

        int latency = BassAsio.BASS_ASIO_GetLatency(input: false);
        // Overwrites the requested size with the driver's actual output latency in ms, e.g. 512
        // samples at 48000 Hz gives 10, truncated from 10.67.
        bufferSizeMs = (int)(latency * 1000.0 / _sampleRate);
    }

    /// <summary>
    /// Invoked by ASIO engine to request audio data.
    /// We read from our sound mixer and write to the ASIO host buffer.
    /// </summary>
    private int AsioCallback(bool input, int channel, nint buffer, int length, nint user)
    {
        // Input requests return no data, since only output channels were enabled.
        if (input)
        {
            return 0;
        }

        int data = Bass.BASS_ChannelGetData(outputMixerHandle, buffer, length);
        // An error result of -1 becomes 0 bytes so the driver never receives a negative length.
        if (data == -1)
        {
            data = 0;
        }

        totalBytesRendered += data;
        return data;
    }

    /// <summary>
    /// Gives the new CCSound the inner mixer's handle, the one routed into the output mixer, rather
    /// than the output mixer itself.
    /// </summary>
    public CCSound 创建声音(string str文件名)
    {
        CCSound sound = new CCSound(str文件名);
        sound.创建音频(str文件名, mixerHandle);
        return sound;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Calls after the first do nothing.
        if (disposed)
        {
            return;
        }

        // Only an explicit Dispose releases native resources; the finalizer path only marks the
        // object disposed.
        if (disposing)
        {
            if (mixerHandle != 0)
            {
                Bass.BASS_StreamFree(mixerHandle);
                mixerHandle = 0;
            }

            if (outputMixerHandle != 0)
            {
                Bass.BASS_StreamFree(outputMixerHandle);
                outputMixerHandle = 0;
            }

            BassAsio.BASS_ASIO_Free();
            Bass.BASS_Free();
        }

        disposed = true;
    }

    ~CCSoundDeviceASIO()
    {
        Dispose(disposing: false);
    }
}

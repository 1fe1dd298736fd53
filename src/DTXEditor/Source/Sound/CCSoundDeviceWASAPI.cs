/*
 * Plays audio through WASAPI by pulling float samples from BASS decode mixers inside the WASAPI
 * callback. Initialize picks the default enabled output device, starts BASS with no output, and
 * opens WASAPI in the device's own format. It then builds two decoding mixers, with the inner
 * mixerHandle routed into outputMixerHandle. Sounds from 创建声音 get the inner mixer's handle, master
 * volume acts on the output mixer, and WasapiCallback reads the output mixer while tracking
 * rendered and buffered time in milliseconds. A setup failure shows a message box and rethrows;
 * Dispose stops the device before freeing streams, WASAPI and BASS.
 */
using System;
using System.Windows;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.BassWasapi;

namespace DTXEditor.Source.Sound;

public class CCSoundDeviceWASAPI : ISoundDevice, IDisposable
{
    private int mixerHandle;
    private int outputMixerHandle;
    private bool disposed;
    private double deviceSampleRate;
    private int outputChannelCount;
    /// <summary>
    /// Float output bytes per second; Initialize checks it is nonzero because the callback and the
    /// buffer math divide by it.
    /// </summary>
    private long bytesPerSecond;
    private long totalBytesRendered;
    private int bufferSizeMs;
    /// <summary>
    /// Kept in a field so the delegate passed to native code stays reachable until WASAPI is freed.
    /// </summary>
    private WASAPIPROC wasapiProc;
    /// <summary>
    /// Milliseconds of audio pulled from the output mixer so far, updated in each callback.
    /// </summary>
    private long renderedTimeMs;
    /// <summary>
    /// Milliseconds queued in the WASAPI buffer; it starts at the buffer length and is refreshed
    /// each callback.
    /// </summary>
    private long bufferedTimeMs;

    public int hMixer
    {
        get
        {
            return mixerHandle;
        }
        set
        {
            mixerHandle = value;
        }
    }

    public double sampleRate
    {
        get
        {
            return deviceSampleRate;
        }
        set
        {
            deviceSampleRate = value;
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

    public CCSound 创建声音(string str文件名)
    {
        CCSound sound = new CCSound(str文件名);
        sound.创建音频(str文件名, mixerHandle);
        return sound;
    }

    /// <summary>
    /// Works in percent on the output mixer's volume, so it scales everything routed through it;
    /// the getter truncates, e.g. 0.996 reads as 99, and returns 100 if the attribute cannot be
    /// read.
    /// </summary>
    public int nMasterVolume
    {
        get
        {
            float level = 0f;
            if (Bass.BASS_ChannelGetAttribute(outputMixerHandle, BASSAttribute.BASS_ATTRIB_VOL, ref level))
            {
                return (int)(level * 100f);
            }
            return 100;
        }
        set
        {
            // Clamps to 0..1, e.g. 150 becomes 1.0 and -5 becomes 0.
            float volume = Math.Clamp(value / 100f, 0f, 1f);
            Bass.BASS_ChannelSetAttribute(outputMixerHandle, BASSAttribute.BASS_ATTRIB_VOL, volume);
        }
    }

    public CCSoundDeviceWASAPI(int bufferSizeMs, int deviceIndex)
    {
        this.bufferSizeMs = bufferSizeMs;
        Initialize(deviceIndex);
    }

    private void Initialize(int deviceIndex)
    {
        try
        {
            wasapiProc = WasapiCallback;
            // The passed index is only a fallback: the loop replaces it with the first device that
            // is default, not an input, and enabled.
            int outputDevice = deviceIndex;
            BASS_WASAPI_DEVICEINFO deviceInfo = null;
            int index = 0;
            while ((deviceInfo = BassWasapi.BASS_WASAPI_GetDeviceInfo(index)) != null)
            {
                if (deviceInfo.IsDefault && (deviceInfo.flags & BASSWASAPIDeviceInfo.BASS_DEVICE_INPUT) == 0 && (deviceInfo.flags & BASSWASAPIDeviceInfo.BASS_DEVICE_ENABLED) != 0)
                {
                    outputDevice = index;
                    System.Diagnostics.Trace.TraceInformation($"WASAPI Default Output Determined: [{index}] {deviceInfo.name}, Default={deviceInfo.IsDefault}, mixfreq={deviceInfo.mixfreq}");
                    break;
                }
                index++;
            }
            // Reached only when no default output was found and the caller passed -1.
            if (outputDevice == -1)
            {
                throw new Exception("No Default WASAPI Output Device");
            }

            // Device 0 initializes BASS without an output so its decoding mixers can run, while
            // WASAPI does the playback.
            if (!Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero))
            {
                throw new Exception($"BASS_Init(0) failed: {Bass.BASS_ErrorGetCode()}");
            }

            deviceInfo = BassWasapi.BASS_WASAPI_GetDeviceInfo(outputDevice);
            // The update period falls back to 5 ms when the device info cannot be read.
            float period = ((deviceInfo != null) ? deviceInfo.minperiod : 0.005f);
            // A frequency and channel count of 0 with AUTOFORMAT let the device's format be used;
            // bufferSizeMs is converted to seconds, e.g. 100 becomes 0.1.
            if (!BassWasapi.BASS_WASAPI_Init(outputDevice, 0, 0, BASSWASAPIInit.BASS_WASAPI_AUTOFORMAT | BASSWASAPIInit.BASS_WASAPI_BUFFER, bufferSizeMs / 1000f, period, wasapiProc, IntPtr.Zero))
            {
                BASSError error = Bass.BASS_ErrorGetCode();
                Bass.BASS_Free();
                throw new Exception($"BASS_WASAPI_Init failed: {error}");
            }

            BASS_WASAPI_INFO wasapiInfo = BassWasapi.BASS_WASAPI_GetInfo();
            if (wasapiInfo == null)
            {
                BassWasapi.BASS_WASAPI_Free();
                Bass.BASS_Free();
                throw new Exception("BASS_WASAPI_GetInfo failed");
            }

            // The mixers are created at the rate and channel count WASAPI reports, so their output
            // matches what the device opened with.
            deviceSampleRate = wasapiInfo.freq;
            outputChannelCount = wasapiInfo.chans;
            // The float flag makes samples 4 bytes wide, matching bytesPerSample below; decode
            // makes the mixers advance only when the callback reads them.
            BASSFlag flags = BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_PRESCAN | BASSFlag.BASS_STREAM_DECODE;
            mixerHandle = BassMix.BASS_Mixer_StreamCreate((int)deviceSampleRate, outputChannelCount, flags);
            if (mixerHandle == 0)
            {
                BassWasapi.BASS_WASAPI_Free();
                Bass.BASS_Free();
                throw new Exception($"BASS_Mixer_StreamCreate failed: {Bass.BASS_ErrorGetCode()}");
            }

            outputMixerHandle = BassMix.BASS_Mixer_StreamCreate((int)deviceSampleRate, outputChannelCount, flags);
            if (outputMixerHandle == 0)
            {
                Bass.BASS_StreamFree(mixerHandle);
                BassWasapi.BASS_WASAPI_Free();
                Bass.BASS_Free();
                throw new Exception($"Output mixer creation failed: {Bass.BASS_ErrorGetCode()}");
            }

            // Routes the inner mixer into the output mixer so the callback receives everything
            // added to hMixer.
            if (!BassMix.BASS_Mixer_StreamAddChannel(outputMixerHandle, mixerHandle, BASSFlag.BASS_DEFAULT))
            {
                Bass.BASS_StreamFree(mixerHandle);
                Bass.BASS_StreamFree(outputMixerHandle);
                BassWasapi.BASS_WASAPI_Free();
                Bass.BASS_Free();
                throw new Exception($"Mixer routing failed: {Bass.BASS_ErrorGetCode()}");
            }

            BASS_CHANNELINFO channelInfo = Bass.BASS_ChannelGetInfo(mixerHandle);
            int bytesPerSample = 4;
            long bytesPerFrame = (long)channelInfo.chans * bytesPerSample;
            // e.g. 2 channels at 48000 Hz: 2 × 4 × 48000 = 384000 bytes per second.
            bytesPerSecond = bytesPerFrame * channelInfo.freq;
            // A zero rate would cause a division by zero below and in the callback.
            if (bytesPerSecond == 0L)
            {
                throw new Exception("WASAPI Rate Error - Zero");
            }

            if (!BassWasapi.BASS_WASAPI_Start())
            {
                Bass.BASS_StreamFree(mixerHandle);
                Bass.BASS_StreamFree(outputMixerHandle);
                BassWasapi.BASS_WASAPI_Free();
                Bass.BASS_Free();
                throw new Exception($"BASS_WASAPI_Start failed: {Bass.BASS_ErrorGetCode()}");
            }

            // Replaces the requested size with the buffer WASAPI allocated, e.g. 38400 bytes at
            // 384000 bytes per second gives 100 ms.
            bufferSizeMs = (int)(wasapiInfo.buflen * 1000f / bytesPerSecond);
            bufferedTimeMs = bufferSizeMs;
        }
        catch (Exception ex)
        {
            MessageBox.Show("WASAPI Init Failed (Audio Disabled):\n" + ex.Message, "Audio Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            // With disposing false this only sets disposed, so a later Dispose does nothing; the
            // cleanup before each throw is what releases native resources.
            Dispose(disposing: false);
            throw;
        }
    }

    /// <summary>
    /// WASAPI callback - reads from our sound mixer
    /// </summary>
    private int WasapiCallback(IntPtr buffer, int length, IntPtr user)
    {
        try
        {
            // Reads up to length bytes of mixed float audio from the output mixer straight into
            // the WASAPI buffer.
            int bytesRead = Bass.BASS_ChannelGetData(outputMixerHandle, buffer, length);
            if (bytesRead == -1)
            {
                bytesRead = 0;
            }

            totalBytesRendered += bytesRead;
            // e.g. 768000 bytes at 384000 bytes per second gives 2000 ms.
            renderedTimeMs = totalBytesRendered * 1000 / bytesPerSecond;
            // A null buffer with length 0 asks how many bytes are queued instead of fetching data;
            // a result of -1 leaves the previous value.
            int bufferedBytes = BassWasapi.BASS_WASAPI_GetData((float[])null, 0);
            if (bufferedBytes != -1)
            {
                bufferedTimeMs = bufferedBytes * 1000 / bytesPerSecond;
            }

            return bytesRead;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            // Stops the device first so the callback no longer reads from the output mixer while
            // it is being freed.
            BassWasapi.BASS_WASAPI_Stop(reset: false);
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

            BassWasapi.BASS_WASAPI_Free();
            Bass.BASS_Free();
            // Cleared only after WASAPI is freed, since the native side can call the delegate
            // until then.
            wasapiProc = null;
        }

        disposed = true;
    }

    ~CCSoundDeviceWASAPI()
    {
        Dispose(disposing: false);
    }
}

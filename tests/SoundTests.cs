/*
 * Runs CCSound through BASS: each test gets an empty temporary file loaded into a sound that is
 * plugged into a decode-only float mixer, then checks how playback speed, volume and fade-out
 * shape the channel state.
 */
using DTXEditor.Source.Sound;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Xunit;

namespace DTXEditor.Tests;

/// <summary>
/// A sound as the audio manager sets it up: both streams created and plugged into a mixer.
/// </summary>
public class CCSoundTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates a zero-byte file, which Dispose deletes only after the sound has
    /// been disposed.
    /// </summary>
    private readonly string file = Path.GetTempFileName();
    private readonly CCSound sound;

    public CCSoundTests()
    {
        Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
        int mixer = BassMix.BASS_Mixer_StreamCreate(44100, 2, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
        sound = new CCSound(file);
        sound.创建音频(file, mixer);
        sound.添加到混音器();
    }

    public void Dispose()
    {
        sound.Dispose();
        File.Delete(file);
    }

    // The sound pauses a channel with the BASS_STREAM_PRESCAN flag and clears it to play.
    private static bool Paused(int channel) =>
        (BassMix.BASS_Mixer_ChannelFlags(channel, BASSFlag.BASS_DEFAULT, BASSFlag.BASS_DEFAULT) & BASSFlag.BASS_STREAM_PRESCAN) != 0;

    [Fact]
    public void ASpeedChangeWhilePlayingHandsVolumeAndPlaybackToTheTempoStream()
    {
        sound.nVolume = 50;
        sound.播放声音();
        int original = sound.hBassStream;

        sound.dbPlaySpeed = 1.5;
        int tempo = sound.hBassStream;

        Assert.NotEqual(original, tempo);
        // Volume 50 becomes envelope level 0.5 on the tempo stream, which takes over playback
        // while the original stream stays paused.
        Assert.Equal(0.5f, Bass.Channels[tempo].Envelope[0].val);
        Assert.True(Paused(original));
        Assert.False(Paused(tempo));
        sound.停止声音();
        Assert.True(Paused(tempo));
    }

    [Fact]
    public void TheFadeOutReachesSilenceAfterTheDecayTime()
    {
        sound.nVolume = 80;
        sound.模拟止音(150);

        var envelope = Bass.Channels[sound.hBassStream].Envelope;
        Assert.Equal(0.8f, envelope[0].val);
        // The 150 ms decay is measured in bytes of the stream, so the fade falls from 0.8 to
        // silence at the byte offset of 0.15 s.
        Assert.Equal(Bass.BASS_ChannelSeconds2Bytes(sound.hBassStream, 0.15), envelope[1].pos);
        Assert.Equal(0f, envelope[1].val);
    }
}

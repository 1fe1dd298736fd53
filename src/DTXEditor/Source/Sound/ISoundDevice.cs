/*
 * Declares a disposable sound device with mixer, sample-rate and channel settings that builds a
 * CCSound from a string.
 */
using System;
using System.Runtime.CompilerServices;

namespace DTXEditor.Source.Sound
{
    public interface ISoundDevice : IDisposable
    {
        int hMixer { get; set; }
        double sampleRate { get; set; }
        int outputChannels { get; set; }

        CCSound 创建声音(string str文件名);
    }
}

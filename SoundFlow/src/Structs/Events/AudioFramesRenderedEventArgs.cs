using SoundFlow.Abstracts.Devices;

namespace SoundFlow.Structs.Events;

/// <summary>
/// Provides data for the <see cref="AudioDevice.AudioFramesRendered"/> event, which occurs when audio frames have been rendered and copied to the buffer after data callback.
/// </summary>
public sealed class AudioFramesRenderedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AudioFramesRenderedEventArgs"/> class.
    /// </summary>
    /// <param name="device">The audio device that rendered the frames.</param>
    /// <param name="frameCount">The number of frames that were rendered.</param>
    public AudioFramesRenderedEventArgs(AudioDevice device, int frameCount)
    {
        // Both values are stored as given, without checks. FrameCount is the running total
        // reported by the device.
        Device = device;
        FrameCount = frameCount;
    }

    /// <summary>
    /// Gets the audio device that rendered the frames.
    /// </summary>
    internal AudioDevice Device
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the number of frames that were rendered and copied to the output buffer so far.
    /// </summary>
    internal int FrameCount
    {
        get;
        set;
    }
}

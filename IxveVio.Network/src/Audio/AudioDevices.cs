using IxveVio.Core.Models;
using SoundFlow.Abstracts;
using SoundFlow.Abstracts.Devices;
using SoundFlow.Backends.MiniAudio;
using SoundFlow.Backends.MiniAudio.Devices;
using SoundFlow.Backends.MiniAudio.Enums;
using SoundFlow.Enums;
using SoundFlow.Structs;

namespace IxveVio.Network.Audio;

/// <summary>
/// The machine's audio devices through SoundFlow (miniaudio): lists them and opens capture and
/// playback in the voice format (48 kHz, mono, float).
/// </summary>
public sealed class AudioDevices : IDisposable
{
    public static readonly AudioFormat Format = new()
    {
        SampleRate = VoicePipeline.SampleRate,
        Channels = 1,
        Format = SampleFormat.F32
    };

    private readonly MiniAudioEngine _engine = new();

    public IReadOnlyList<DeviceInformation> InputDevices => List(() => _engine.CaptureDevices);

    public IReadOnlyList<DeviceInformation> OutputDevices => List(() => _engine.PlaybackDevices);

    /// <summary>
    /// Starts capture on the chosen device (else the first listed), handing it every block of
    /// samples; unprocessed asks the platforms that offer it for raw input.
    /// </summary>
    public AudioCaptureDevice StartCapture(string? product, Action<ReadOnlySpan<float>> onSamples, bool unprocessed = false)
    {
        var config = new MiniAudioDeviceConfig
        {
            AAudio = new AAudioSettings
            {
                InputPreset = unprocessed ? AAudioInputPreset.Unprocessed : AAudioInputPreset.VoiceCommunication
            },
            OpenSL = new OpenSlSettings
            {
                RecordingPreset = unprocessed ? OpenSlRecordingPreset.VoiceUnprocessed : OpenSlRecordingPreset.VoiceCommunication
            }
        };
        var device = _engine.InitializeCaptureDevice(Pick(_engine.CaptureDevices, product), Format, config);
        device.OnAudioProcessed += (samples, _) => onSamples(samples);
        device.Start();
        return device;
    }

    /// <summary>
    /// Starts playback on the chosen device (else the first listed), asking fill for every block.
    /// </summary>
    public AudioPlaybackDevice StartPlayback(string? product, Action<Span<float>> fill)
    {
        var device = _engine.InitializePlaybackDevice(Pick(_engine.PlaybackDevices, product), Format);
        device.MasterMixer.AddComponent(new Source(_engine, fill));
        device.Start();
        return device;
    }

    public void Dispose() => _engine.Dispose();

    private IReadOnlyList<DeviceInformation> List(Func<DeviceInfo[]> devices)
    {
        _engine.UpdateAudioDevicesInfo();
        return devices().Select(d => new DeviceInformation(d.Name, d.Name)).ToList();
    }

    /// <summary>
    /// A listed device is opened by its DeviceInfo: opening the default (null) fails where the
    /// system has no sound card.
    /// </summary>
    private DeviceInfo Pick(DeviceInfo[] devices, string? product)
    {
        _engine.UpdateAudioDevicesInfo();
        if (devices.Length == 0) throw new InvalidOperationException("No audio device is available.");
        return devices.FirstOrDefault(d => d.Name == product, devices[0]);
    }

    private sealed class Source(AudioEngine engine, Action<Span<float>> fill) : SoundComponent(engine, AudioDevices.Format)
    {
        public override string Name { get; set; } = "IxveVio voice";

        protected override void GenerateAudio(Span<float> buffer, int channels) => fill(buffer);
    }
}

using System.Collections.Concurrent;
using IxveVio.Network.Clients;
using OpusSharp.Core;
using SoundFlow.Abstracts.Devices;

namespace IxveVio.Network.Audio;

/// <summary>
/// The voice path of a client: captured samples become 20 ms frames that are measured, gated
/// (sensitivity, push-to-talk, mute), Opus-encoded and sent; received frames wait in a jitter
/// buffer per speaker and are decoded, weighted (speaker volume, local mute, distance), mixed,
/// scaled by the output volume and clipped for the playback device.
/// </summary>
public sealed class VoicePipeline : IDisposable
{
    public const int SampleRate = 48000;
    public const int FrameSize = SampleRate / 50;
    private const int MaxPacketBytes = 1275;
    private const int CueLength = SampleRate / 10;

    private readonly IxveVioNetworkClient _client;
    private readonly OpusEncoder _encoder = new(SampleRate, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP);
    private readonly byte[] _packet = new byte[MaxPacketBytes];
    private readonly float[] _captureFrame = new float[FrameSize];
    private readonly float[] _mixFrame = new float[FrameSize];
    private readonly float[] _decoded = new float[FrameSize];
    private readonly ConcurrentDictionary<Guid, Speaker> _speakers = new();
    private int _captureCount;
    private int _mixPosition = FrameSize;
    private bool _pushToTalkHeld;
    private int _cueSamples;
    private float _cueFrequency;
    private AudioDevices? _devices;
    private AudioCaptureDevice? _capture;
    private AudioPlaybackDevice? _playback;

    public VoicePipeline(IxveVioNetworkClient client, VoiceSettings settings)
    {
        _client = client;
        Settings = settings;
        _client.VoiceReceived += OnVoiceReceived;
    }

    public VoiceSettings Settings { get; }

    /// <summary>
    /// Held push-to-talk key; only read while Settings.PushToTalk is on. With the cue on, pressing
    /// plays a high tone and releasing a low one.
    /// </summary>
    public bool PushToTalkHeld
    {
        get => _pushToTalkHeld;
        set
        {
            if (_pushToTalkHeld == value) return;
            _pushToTalkHeld = value;
            if (!Settings.PushToTalk || !Settings.PlayPushToTalkCue) return;
            _cueFrequency = value ? 880f : 660f;
            _cueSamples = CueLength;
        }
    }

    /// <summary>
    /// Run on every captured frame, in order, after the input volume.
    /// </summary>
    public List<IVoicePreprocessor> Preprocessors { get; } = [];

    /// <summary>
    /// The last frame's peak level after the input volume, from 0 to 1.
    /// </summary>
    public float InputLevel { get; private set; }

    public bool IsDetectingVoice { get; private set; }

    /// <summary>
    /// Opens the chosen capture and playback devices and joins them to the pipeline.
    /// </summary>
    public void Start()
    {
        _devices = new AudioDevices();
        _capture = _devices.StartCapture(Settings.InputDevice, ProcessCapture, Settings.DisableHardwarePreprocessors);
        _playback = _devices.StartPlayback(Settings.OutputDevice, ReadOutput);
    }

    public void Stop()
    {
        _capture?.Dispose();
        _playback?.Dispose();
        _devices?.Dispose();
        (_capture, _playback, _devices) = (null, null, null);
    }

    /// <summary>
    /// The entry point of captured audio: any number of mono samples at 48 kHz.
    /// </summary>
    public void ProcessCapture(ReadOnlySpan<float> samples)
    {
        while (!samples.IsEmpty)
        {
            var count = Math.Min(FrameSize - _captureCount, samples.Length);
            samples[..count].CopyTo(_captureFrame.AsSpan(_captureCount));
            _captureCount += count;
            samples = samples[count..];
            if (_captureCount < FrameSize) continue;
            _captureCount = 0;
            ProcessFrame(_captureFrame);
        }
    }

    /// <summary>
    /// The entry point of playback: fills output with the mix, frame by frame.
    /// </summary>
    public void ReadOutput(Span<float> output)
    {
        while (!output.IsEmpty)
        {
            if (_mixPosition == FrameSize)
            {
                MixFrame(_mixFrame);
                _mixPosition = 0;
            }

            var count = Math.Min(FrameSize - _mixPosition, output.Length);
            _mixFrame.AsSpan(_mixPosition, count).CopyTo(output);
            _mixPosition += count;
            output = output[count..];
        }
    }

    public void SetVolume(Guid speaker, float volume) => GetSpeaker(speaker).Volume = volume;

    public void SetLocalMute(Guid speaker, bool muted) => GetSpeaker(speaker).LocalMute = muted;

    /// <summary>
    /// Mixes one 20 ms frame of every speaker whose jitter buffer is ready.
    /// </summary>
    public void MixFrame(Span<float> mix)
    {
        mix.Clear();
        var depth = Math.Max(1, Settings.JitterBufferMs / 20);
        foreach (var (id, speaker) in _speakers)
        {
            if (!speaker.Playing && speaker.Frames.Count < depth) continue;
            if (!speaker.Frames.TryDequeue(out var frame))
            {
                // Ran dry: wait until the buffer holds its depth again.
                speaker.Playing = false;
                continue;
            }

            speaker.Playing = true;
            var samples = speaker.Decoder.Decode(frame, frame.Length, _decoded, FrameSize, false);
            if (speaker.LocalMute) continue;
            var gain = speaker.Volume * DistanceGain(id);
            for (var i = 0; i < samples; i++)
                mix[i] += _decoded[i] * gain;
        }

        for (var i = 0; i < mix.Length; i++, _cueSamples--)
        {
            if (_cueSamples > 0)
                mix[i] += 0.2f * MathF.Sin(2 * MathF.PI * _cueFrequency * _cueSamples / SampleRate);
            mix[i] = Clip(mix[i] * Settings.OutputVolume);
        }

        if (_cueSamples < 0) _cueSamples = 0;
    }

    public void Dispose()
    {
        Stop();
        _client.VoiceReceived -= OnVoiceReceived;
        _encoder.Dispose();
        foreach (var speaker in _speakers.Values) speaker.Decoder.Dispose();
        foreach (var preprocessor in Preprocessors) preprocessor.Dispose();
    }

    private void ProcessFrame(float[] frame)
    {
        for (var i = 0; i < frame.Length; i++)
            frame[i] *= Settings.InputVolume;
        foreach (var preprocessor in Preprocessors)
            preprocessor.Process(frame, _mixFrame);
        // A sample that is no number (a device that leaves its buffer unwritten) is not counted.
        var peak = 0f;
        foreach (var sample in frame)
            if (Math.Abs(sample) > peak) peak = Math.Abs(sample);

        InputLevel = Math.Min(1f, peak);
        IsDetectingVoice = InputLevel >= Settings.Sensitivity;
        if (!_client.IsConnected) return;
        var speaking = IsDetectingVoice && (!Settings.PushToTalk || PushToTalkHeld) && !_client.Muted &&
                       !_client.ServerMuted;
        _client.SetSpeaking(speaking);
        if (!speaking) return;
        var length = _encoder.Encode(frame, FrameSize, _packet, _packet.Length);
        _client.SendVoice(_packet[..length]);
    }

    private void OnVoiceReceived(Guid sender, byte[] frame)
    {
        if (_client.Deafened || _client.ServerDeafened) return;
        var speaker = GetSpeaker(sender);
        speaker.Frames.Enqueue(frame);
        // Keeps the delay bounded when playback falls behind.
        var limit = 2 * Math.Max(1, Settings.JitterBufferMs / 20) + 2;
        while (speaker.Frames.Count > limit) speaker.Frames.TryDequeue(out _);
    }

    /// <summary>
    /// Full up to the min distance, falling in a straight line to nothing at the max distance.
    /// </summary>
    private float DistanceGain(Guid speaker)
    {
        if (!_client.Entities.TryGetValue(speaker, out var entity)) return 1f;
        var distance = entity.Position.DistanceTo(_client.Position);
        float min = _client.MinDistance, max = _client.MaxDistance;
        if (distance <= min) return 1f;
        return distance >= max ? 0f : 1f - (distance - min) / (max - min);
    }

    private float Clip(float sample) => Settings.Clipper switch
    {
        EAudioClipper.Hard => Math.Clamp(sample, -1f, 1f),
        EAudioClipper.Soft => MathF.Tanh(sample),
        _ => sample
    };

    private Speaker GetSpeaker(Guid id) => _speakers.GetOrAdd(id, _ => new Speaker());

    private sealed class Speaker
    {
        public readonly OpusDecoder Decoder = new(SampleRate, 1);
        public readonly ConcurrentQueue<byte[]> Frames = new();
        public bool Playing;
        public float Volume = 1f;
        public bool LocalMute;
    }
}

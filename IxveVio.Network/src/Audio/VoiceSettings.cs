namespace IxveVio.Network.Audio;

public enum EAudioClipper : byte
{
    None,
    Hard,
    Soft
}

/// <summary>
/// The audio settings the voice pipeline reads on every frame, filled from an app's settings.
/// </summary>
public sealed class VoiceSettings
{
    /// <summary>
    /// The chosen devices' ids (DeviceInformation.product); null takes the first listed device.
    /// </summary>
    public string? InputDevice { get; set; }

    public string? OutputDevice { get; set; }
    public float InputVolume { get; set; } = 1f;

    /// <summary>
    /// The peak level (0 to 1) from which a frame counts as voice.
    /// </summary>
    public float Sensitivity { get; set; } = 0.05f;

    public bool PushToTalk { get; set; }

    /// <summary>
    /// A short tone in the output when push-to-talk is pressed and released.
    /// </summary>
    public bool PlayPushToTalkCue { get; set; }

    /// <summary>
    /// Asks the system for unprocessed capture (no voice-call processing of its own).
    /// </summary>
    public bool DisableHardwarePreprocessors { get; set; }
    public float OutputVolume { get; set; } = 1f;
    public EAudioClipper Clipper { get; set; } = EAudioClipper.Hard;
    public int JitterBufferMs { get; set; } = 60;
}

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
    public float OutputVolume { get; set; } = 1f;
    public EAudioClipper Clipper { get; set; } = EAudioClipper.Hard;
    public int JitterBufferMs { get; set; } = 60;
}

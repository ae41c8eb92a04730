using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Network.Audio;

namespace IxveVio.Maui.Models;

/// <summary>
/// The MAUI client's settings.
/// </summary>
public partial class SettingsModel : ObservableObject
{
    /// <summary>
    /// The local UDP port the voice client uses (1025 to 65535).
    /// </summary>
    [ObservableProperty] private int clientPort = 9051;

    [ObservableProperty] private bool clientSidedPositioning;
    [ObservableProperty] private bool customClientProtocol;
    [ObservableProperty] private bool directionalAudioEnabled;
    [ObservableProperty] private bool hideAddress;

    /// <summary>
    /// Indexes into the device lists.
    /// </summary>
    [ObservableProperty] private int inputDevice;

    [ObservableProperty] private int outputDevice;

    /// <summary>
    /// Milliseconds, 40 to 2000.
    /// </summary>
    [ObservableProperty] private int jitterBufferSize = 80;

    [ObservableProperty] private bool linearVolume = true;
    [ObservableProperty] private float microphoneDetectionPercentage = 0.05f;
    [ObservableProperty] private bool softLimiterEnabled;
    [ObservableProperty] private float softLimiterGain = 1f;

    /// <summary>
    /// Hands the settings to the voice pipeline, with the devices' ids from the lists.
    /// </summary>
    public void CopyTo(VoiceSettings voice, IReadOnlyList<string> inputDevices, IReadOnlyList<string> outputDevices)
    {
        voice.InputDevice = InputDevice >= 0 && InputDevice < inputDevices.Count ? inputDevices[InputDevice] : null;
        voice.OutputDevice = OutputDevice >= 0 && OutputDevice < outputDevices.Count ? outputDevices[OutputDevice] : null;
        voice.Sensitivity = MicrophoneDetectionPercentage;
        voice.JitterBufferMs = JitterBufferSize;
        voice.Clipper = SoftLimiterEnabled ? EAudioClipper.Soft : EAudioClipper.Hard;
        voice.OutputVolume = SoftLimiterEnabled ? MathF.Pow(10, SoftLimiterGain / 20) : 1f;
    }
}

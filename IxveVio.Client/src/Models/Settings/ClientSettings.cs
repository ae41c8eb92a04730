/*
 * Holds the client's persisted settings as observable objects, so bound views see changes through
 * PropertyChanged. The whole tree of servers, appearance, audio and hotkey bindings is serialized
 * to the settings file. AudioSettings.CopyTo pushes the audio values into the voice pipeline's
 * settings; the preprocessor names are not copied there and are read by Preprocessors.Create
 * instead.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Network.Audio;

namespace IxveVio.Client.Models.Settings;

/// <summary>
/// Everything the client keeps in its settings file.
/// </summary>
public partial class ClientSettings : ObservableObject
{
    [ObservableProperty] private bool _hideServerAddresses;

    /// <summary>
    /// Null until the user answered the telemetry consent modal.
    /// </summary>
    [ObservableProperty] private bool? _telemetryConsent;

    /// <summary>
    /// Defaults to the operating system's user name.
    /// </summary>
    [ObservableProperty] private string _playerName = Environment.UserName;

    /// <summary>
    /// Where telemetry goes (the endpoint's base address).
    /// </summary>
    [ObservableProperty] private string _telemetryAddress = "http://127.0.0.1:5080/";

    public ObservableCollection<Server> Servers { get; set; } = [];
    public AppearanceSettings AppearanceSettings { get; set; } = new();
    public AudioSettings AudioSettings { get; set; } = new();
    /// <summary>
    /// Maps each action to a key name, which is compared with Key.ToString() when keys arrive; an
    /// action without an entry has no key.
    /// </summary>
    public Dictionary<HotKeyAction, string> HotKeys { get; set; } = [];
}

public partial class AppearanceSettings : ObservableObject
{
    /// <summary>
    /// An id that matches no entry falls back to the first theme or background in ThemeService.
    /// </summary>
    [ObservableProperty] private Guid _selectedTheme = ClientBranding.ZenralinThemeGuid;
    [ObservableProperty] private Guid _selectedBackgroundImage = ClientBranding.ZenralinBackgroundGuid;
}

public partial class AudioSettings : ObservableObject
{
    [ObservableProperty] private string? _inputDevice;
    [ObservableProperty] private string? _outputDevice;
    [ObservableProperty] private float _inputVolume = 1f;
    [ObservableProperty] private float _microphoneSensitivity = 0.05f;
    [ObservableProperty] private bool _pushToTalk;
    [ObservableProperty] private bool _playPttCue;
    [ObservableProperty] private float _outputVolume = 1f;
    [ObservableProperty] private EAudioClipper _audioClipper = EAudioClipper.Hard;
    /// <summary>
    /// Preprocessor ids per slot; "None", or any id without a registered factory, creates nothing.
    /// </summary>
    [ObservableProperty] private string _denoiser = "None";
    [ObservableProperty] private string _automaticGainController = "None";
    [ObservableProperty] private string _echoCanceler = "None";
    [ObservableProperty] private bool _disableHardwarePreprocessors;
    /// <summary>
    /// Jitter buffer depth in milliseconds, passed to the pipeline unchanged.
    /// </summary>
    [ObservableProperty] private int _jitterBufferMs = 60;

    /// <summary>
    /// Hands the settings to the voice pipeline.
    /// </summary>
    public void CopyTo(VoiceSettings voice)
    {
        // Preprocessor choices are not copied here, so they take effect only when a session
        // connects, not live.
        voice.InputDevice = InputDevice;
        voice.OutputDevice = OutputDevice;
        voice.InputVolume = InputVolume;
        voice.Sensitivity = MicrophoneSensitivity;
        voice.PushToTalk = PushToTalk;
        voice.PlayPushToTalkCue = PlayPttCue;
        voice.DisableHardwarePreprocessors = DisableHardwarePreprocessors;
        voice.OutputVolume = OutputVolume;
        voice.Clipper = AudioClipper;
        voice.JitterBufferMs = JitterBufferMs;
    }
}

/// <summary>
/// Keys of the HotKeys map; they are saved as names because SettingsService uses a string enum
/// converter.
/// </summary>
public enum HotKeyAction
{
    Mute,
    Deafen,
    PushToTalk
}

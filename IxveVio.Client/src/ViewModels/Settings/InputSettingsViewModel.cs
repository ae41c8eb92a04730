/*
 * Backs the Input settings page. DeviceSelectorViewModel exposes the audio input settings and
 * their choices, and each setter writes into the shared AudioSettings and saves at once.
 * InputSettingsViewModel adds a microphone test. The test copies the settings into a VoiceSettings
 * and runs a VoicePipeline with the configured preprocessors on its own network client. Every 50
 * ms a UI-thread timer copies the settings again and publishes the input level and the voice
 * detection flag. Stopping the test disposes the pipeline and client and zeroes both meters.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Core.Models;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;

namespace IxveVio.Client.ViewModels.Settings;

/// <summary>
/// The input settings, each saved as it changes.
/// </summary>
public sealed class DeviceSelectorViewModel(SettingsService settings, IReadOnlyList<DeviceInformation> inputDevices)
{
    /// <summary>
    /// Read through the service on every access, so the properties follow its current settings
    /// object.
    /// </summary>
    private AudioSettings Audio => settings.Settings.AudioSettings;

    public IReadOnlyList<DeviceInformation> InputDevices { get; } = inputDevices;
    public IReadOnlyList<DeviceMethod> Denoisers => Preprocessors.Denoisers;
    public IReadOnlyList<DeviceMethod> AutomaticGainControllers => Preprocessors.AutomaticGainControllers;
    public IReadOnlyList<DeviceMethod> EchoCancelers => Preprocessors.EchoCancelers;

    public string? SelectedInputDevice
    {
        // With no saved input, this shows the first device's product name without saving it. It is
        // null when no devices are listed.
        get => Audio.InputDevice ?? InputDevices.FirstOrDefault()?.product;
        set => Save(() => Audio.InputDevice = value);
    }

    public float InputVolume
    {
        get => Audio.InputVolume;
        set => Save(() => Audio.InputVolume = value);
    }

    public float MicrophoneSensitivity
    {
        get => Audio.MicrophoneSensitivity;
        set => Save(() => Audio.MicrophoneSensitivity = value);
    }

    public string SelectedDenoiser
    {
        get => Audio.Denoiser;
        set => Save(() => Audio.Denoiser = value);
    }

    public string SelectedAutomaticGainController
    {
        get => Audio.AutomaticGainController;
        set => Save(() => Audio.AutomaticGainController = value);
    }

    public string SelectedEchoCanceler
    {
        get => Audio.EchoCanceler;
        set => Save(() => Audio.EchoCanceler = value);
    }

    public bool DisableHardwarePreprocessors
    {
        get => Audio.DisableHardwarePreprocessors;
        set => Save(() => Audio.DisableHardwarePreprocessors = value);
    }

    public bool PushToTalk
    {
        get => Audio.PushToTalk;
        set => Save(() => Audio.PushToTalk = value);
    }

    public bool PlayPttCue
    {
        get => Audio.PlayPttCue;
        set => Save(() => Audio.PlayPttCue = value);
    }

    /// <summary>
    /// Every setter goes through here, so each change is followed by a save.
    /// </summary>
    private void Save(Action change)
    {
        change();
        settings.Save();
    }
}

/// <summary>
/// The Input settings page, with the microphone test: the input's level as it comes, and whether
/// it counts as voice.
/// </summary>
public partial class InputSettingsViewModel : ObservableObject
{
    private readonly AppServices _services;
    private IxveVioNetworkClient? _testClient;
    private VoicePipeline? _test;
    private DispatcherTimer? _levelTimer;

    [ObservableProperty] private bool _isMicTesting;
    [ObservableProperty] private float _voiceLevel;
    [ObservableProperty] private bool _isDetectingVoice;

    public InputSettingsViewModel(AppServices services)
    {
        _services = services;
        // The enumerator is disposed when the constructor ends, after the selector has taken its
        // input device list.
        using var devices = new AudioDevices();
        DeviceSelectorViewModel = new DeviceSelectorViewModel(services.Settings, devices.InputDevices);
    }

    public DeviceSelectorViewModel DeviceSelectorViewModel { get; }

    /// <summary>
    /// The pipeline of the running microphone test (null when none runs).
    /// </summary>
    public VoicePipeline? MicrophoneTest => _test;

    [RelayCommand]
    private void CloseSettings()
    {
        // Stops any running test before leaving, so the pipeline and its client are disposed
        // rather than left running.
        StopTest();
        _services.Navigation.GoBack();
    }

    [RelayCommand]
    private void ToggleMicrophoneTest()
    {
        if (_test is null) StartTest();
        else StopTest();
        // Set from the pipeline field, so it is true only while a test is running.
        IsMicTesting = _test is not null;
    }

    private void StartTest()
    {
        var voice = new VoiceSettings();
        // The pipeline gets its own settings object. The timer copies into it again, so edits made
        // during the test reach the object the pipeline was given.
        _services.Settings.Settings.AudioSettings.CopyTo(voice);
        _testClient = new IxveVioNetworkClient();
        _test = new VoicePipeline(_testClient, voice);
        // Preprocessors are created from the settings only here, when the test starts.
        _test.Preprocessors.AddRange(Preprocessors.Create(_services.Settings.Settings.AudioSettings));
        _test.Start();
        // Runs on the UI thread at background priority, so the observable properties can be set
        // directly. The test is read through ?. because StopTest sets it to null.
        _levelTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background, (_, _) =>
        {
            _services.Settings.Settings.AudioSettings.CopyTo(voice);
            VoiceLevel = _test?.InputLevel ?? 0;
            IsDetectingVoice = _test?.IsDetectingVoice ?? false;
        });
        _levelTimer.Start();
    }

    private void StopTest()
    {
        // Stops the timer first, then disposes the pipeline before the client it was built on.
        _levelTimer?.Stop();
        _test?.Dispose();
        _testClient?.Dispose();
        (_test, _testClient, _levelTimer) = (null, null, null);
        // Zeroes the meters so the page shows no level once the test has stopped.
        VoiceLevel = 0;
        IsDetectingVoice = false;
    }
}

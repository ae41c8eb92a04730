/*
 * Builds the device name lists once, exposes the stored settings, and runs a microphone test. The
 * test is a VoicePipeline on a private client that is never connected, and a 50 ms timer copies
 * its input level into MicrophoneDetection for the page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;

namespace IxveVio.Maui.ViewModels;

/// <summary>
/// The settings, saved when the page disappears; the device lists; the microphone test with its
/// detection level.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    private readonly StorageService _storage = ServiceHelper.Get<StorageService>();
    private IxveVioNetworkClient? _testClient;
    private VoicePipeline? _test;
    private Timer? _levelTimer;

    [ObservableProperty] private bool isRecording;
    [ObservableProperty] private float microphoneDetection;

    public SettingsViewModel()
    {
        // The devices are opened only to list their names and are disposed as the constructor
        // ends, so the lists are never refreshed afterwards.
        using var devices = new AudioDevices();
        InputDevices = devices.InputDevices.Select(d => d.DeviceName).ToList();
        OutputDevices = devices.OutputDevices.Select(d => d.DeviceName).ToList();
    }

    public SettingsModel Settings => _storage.Settings;
    public IReadOnlyList<string> InputDevices { get; }
    public IReadOnlyList<string> OutputDevices { get; }

    /// <summary>
    /// The running microphone test (null when none runs).
    /// </summary>
    public VoicePipeline? MicrophoneTest => _test;

    [RelayCommand]
    private void SaveSettings(object? page) => _storage.Save();

    [RelayCommand]
    private void OpenCloseMicrophone()
    {
        if (_test is null)
        {
            var voice = new VoiceSettings();
            Settings.CopyTo(voice, InputDevices, OutputDevices);
            // This client never connects, so the pipeline measures each frame and returns before
            // it sets speaking or encodes anything.
            _testClient = new IxveVioNetworkClient();
            _test = new VoicePipeline(_testClient, voice);
            _test.Start();
            // The timer fires at once and then every 50 ms on a pool thread. The null check covers
            // a tick that comes after the test was cleared.
            _levelTimer = new Timer(_ => MicrophoneDetection = _test?.InputLevel ?? 0, null, 0, 50);
        }
        else
        {
            // The order is timer, then pipeline, then client, so the pipeline closes its devices
            // and unsubscribes from the client before the client itself is disposed.
            _levelTimer?.Dispose();
            _test.Dispose();
            _testClient?.Dispose();
            (_test, _testClient, _levelTimer) = (null, null, null);
            MicrophoneDetection = 0;
        }

        // After either branch, IsRecording mirrors whether a test is running.
        IsRecording = _test is not null;
    }
}

/*
 * Backs the output settings page: the device list is built once at construction, and TestOutput
 * plays a 440 Hz sine tone on the chosen output device for TestLength. The tone's amplitude is
 * read from AudioSettings.OutputVolume on every buffer, so a volume change during the test is
 * heard at once. IsPlaying brackets the test and PlayedSamples counts the samples written so far.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Data;
using IxveVio.Network.Audio;

namespace IxveVio.Client.ViewModels.Settings;

/// <summary>
/// The Output settings page; Test output plays a tone on the chosen device.
/// </summary>
public partial class OutputSettingsViewModel : ObservableObject
{
    public static readonly TimeSpan TestLength = TimeSpan.FromSeconds(1);
    private readonly AppServices _services;

    [ObservableProperty] private bool _isPlaying;

    public OutputSettingsViewModel(AppServices services)
    {
        _services = services;
        // ToList copies the device entries into a list before the using disposes devices at the
        // end of the constructor.
        using var devices = new AudioDevices();
        AudioSettings = new AudioSettingsDataViewModel(services.Settings,
            devices.OutputDevices.Select(d => new AudioDeviceDataViewModel(d.DeviceName, d.product)).ToList());
    }

    public AudioSettingsDataViewModel AudioSettings { get; }

    /// <summary>
    /// How many samples the last test played.
    /// </summary>
    public int PlayedSamples { get; private set; }

    [RelayCommand]
    private void GoBack() => _services.Navigation.GoBack();

    [RelayCommand]
    private async Task TestOutput()
    {
        IsPlaying = true;
        PlayedSamples = 0;
        // The callback captures phase and keeps counting across buffers, so sample n of the test
        // always has phase n and the sine continues with no jump between buffers.
        var phase = 0;
        using (var devices = new AudioDevices())
        using (devices.StartPlayback(AudioSettings.OutputDevice, buffer =>
               {
                   for (var i = 0; i < buffer.Length; i++, phase++)
                       buffer[i] = 0.2f * AudioSettings.OutputVolume * MathF.Sin(2 * MathF.PI * 440 * phase / VoicePipeline.SampleRate);
                   PlayedSamples = phase;
               }))
        {
            // When the delay ends, the inner using disposes the playback handle first and the
            // outer one then disposes the devices.
            await Task.Delay(TestLength);
        }

        IsPlaying = false;
    }
}

/*
 * Wraps the saved audio settings for the Output page. Each setter writes straight into the shared
 * AudioSettings and saves at once, and each getter reads the value back. The two records are the
 * choices a picker binds to, each pairing a display name or key with the value that is stored.
 */
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Network.Audio;

namespace IxveVio.Client.ViewModels.Data;

public sealed record AudioDeviceDataViewModel(string Name, string Value);

public sealed record AudioClipperDataViewModel(string Name, EAudioClipper Id);

/// <summary>
/// The output settings with the choices they take, each saved as it changes.
/// </summary>
public sealed class AudioSettingsDataViewModel(SettingsService settings, IReadOnlyList<AudioDeviceDataViewModel> outputDevices)
{
    /// <summary>
    /// The settings service is read on every access, so the properties follow the service's current
    /// settings object.
    /// </summary>
    private AudioSettings Audio => settings.Settings.AudioSettings;

    public IReadOnlyList<AudioDeviceDataViewModel> OutputDevices { get; } = outputDevices;

    /// <summary>
    /// Holds one entry per EAudioClipper value, each named by a localization key of the form
    /// Settings.Output.Clipper.&lt;value&gt;.
    /// </summary>
    public IReadOnlyList<AudioClipperDataViewModel> AudioClippers { get; } =
        Enum.GetValues<EAudioClipper>().Select(c => new AudioClipperDataViewModel($"Settings.Output.Clipper.{c}", c)).ToList();

    public string? OutputDevice
    {
        // With no saved device, this shows the first listed device's value without saving it. It
        // is null when the list is also empty.
        get => Audio.OutputDevice ?? OutputDevices.FirstOrDefault()?.Value;
        set
        {
            Audio.OutputDevice = value;
            // Saves on every set, so a control that changes the value many times saves each time.
            settings.Save();
        }
    }

    public float OutputVolume
    {
        get => Audio.OutputVolume;
        set
        {
            Audio.OutputVolume = value;
            settings.Save();
        }
    }

    public EAudioClipper AudioClipper
    {
        get => Audio.AudioClipper;
        set
        {
            Audio.AudioClipper = value;
            settings.Save();
        }
    }
}

namespace IxveVio.Core.Models;

/// <summary>
/// An audio device as the settings pages list it; product is the id a setting keeps.
/// </summary>
public record DeviceInformation(string DeviceName, string product);

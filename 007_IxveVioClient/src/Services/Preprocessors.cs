using IxveVio.Core.Models;

namespace IxveVio.Client.Services;

/// <summary>
/// The input preprocessors a start offers, beside "None".
/// </summary>
public static class Preprocessors
{
    public static readonly DeviceMethod None = new("Settings.Input.None", "None");
    public static List<DeviceMethod> Denoisers { get; } = [None];
    public static List<DeviceMethod> AutomaticGainControllers { get; } = [None];
    public static List<DeviceMethod> EchoCancelers { get; } = [None];
}

using IxveVio.Client.Models.Settings;
using IxveVio.Core.Models;
using IxveVio.Network.Audio;

namespace IxveVio.Client.Services;

/// <summary>
/// The input preprocessors a start offers, beside "None", and how each is made.
/// </summary>
public static class Preprocessors
{
    public static readonly DeviceMethod None = new("Settings.Input.None", "None");
    private static readonly Dictionary<string, Func<IVoicePreprocessor>> Factories = [];

    public static List<DeviceMethod> Denoisers { get; } = [None];
    public static List<DeviceMethod> AutomaticGainControllers { get; } = [None];
    public static List<DeviceMethod> EchoCancelers { get; } = [None];

    public static void Register(List<DeviceMethod> list, DeviceMethod method, Func<IVoicePreprocessor> create)
    {
        list.Add(method);
        Factories[method.DenoiserId] = create;
    }

    /// <summary>
    /// The chosen denoiser, gain controller and echo canceller, in that order.
    /// </summary>
    public static IEnumerable<IVoicePreprocessor> Create(AudioSettings audio)
        => new[] { audio.Denoiser, audio.AutomaticGainController, audio.EchoCanceler }
            .Where(Factories.ContainsKey).Select(id => Factories[id]());
}

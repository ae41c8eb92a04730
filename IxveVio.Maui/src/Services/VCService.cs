using IxveVio.Maui.Models;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;

namespace IxveVio.Maui.Services;

/// <summary>
/// The voice client of the MAUI app: the network client and its voice pipeline, for the server
/// chosen on the details page.
/// </summary>
public sealed class VCService(StorageService storage)
{
    public IxveVioNetworkClient? VCClient { get; private set; }
    public VoicePipeline? Pipeline { get; private set; }
    public ServerModel? Server { get; set; }

    /// <summary>
    /// The running connection attempt (true once joined).
    /// </summary>
    public Task<bool> Connecting { get; private set; } = Task.FromResult(false);

    /// <summary>
    /// Makes a new client for Server and starts joining it.
    /// </summary>
    public void Start()
    {
        Stop();
        var server = Server ?? throw new InvalidOperationException("No server was chosen.");
        var settings = storage.Settings;
        VCClient = new IxveVioNetworkClient();
        var voice = new VoiceSettings();
        using (var devices = new AudioDevices())
            settings.CopyTo(voice, devices.InputDevices.Select(d => d.product).ToList(),
                devices.OutputDevices.Select(d => d.product).ToList());
        Pipeline = new VoicePipeline(VCClient, voice);
        Connecting = ConnectAsync(VCClient, Pipeline, server);
    }

    public void Stop()
    {
        Pipeline?.Dispose();
        VCClient?.Dispose();
        (Pipeline, VCClient) = (null, null);
    }

    private static async Task<bool> ConnectAsync(IxveVioNetworkClient client, VoicePipeline pipeline, ServerModel server)
    {
        if (!await client.ConnectAsync(server.IP, server.Port, Environment.UserName, TimeSpan.FromSeconds(10)))
            return false;
        pipeline.Start();
        return true;
    }
}

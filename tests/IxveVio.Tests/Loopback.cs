using IxveVio.Network.Audio;
using IxveVio.Network.Clients;
using IxveVio.Network.Servers;
using OpusSharp.Core;

namespace IxveVio.Tests;

/// <summary>
/// A real server on 127.0.0.1 (a port the system picks) and clients of the network client class.
/// </summary>
public sealed class Loopback : IDisposable
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    private readonly List<IxveVioNetworkClient> _clients = [];

    public Loopback(ServerPropertiesStructure? properties = null)
    {
        properties ??= new ServerPropertiesStructure();
        properties.BindAddress = "127.0.0.1";
        properties.Port = 0;
        Server = new IxveVioServer(properties);
        Server.Start();
    }

    public IxveVioServer Server { get; }
    public int Port => Server.ServerManager.LocalPort;

    public async Task<IxveVioNetworkClient> ConnectAsync(string name)
    {
        var client = new IxveVioNetworkClient();
        _clients.Add(client);
        Assert.True(await client.ConnectAsync("127.0.0.1", Port, name, Wait));
        await Until(() => Server.ClientManager.Clients.Values.Any(c => c.ID == client.Id));
        return client;
    }

    public IxveVioClient ServerSide(IxveVioNetworkClient client) => Server.ClientManager.Clients[client.Id];

    /// <summary>
    /// Sends one Opus frame of a tone from one client and tells whether the other receives it.
    /// </summary>
    public static async Task<bool> VoiceReaches(IxveVioNetworkClient from, IxveVioNetworkClient to)
    {
        var received = 0;
        void Count(Guid sender, byte[] frame) => Interlocked.Increment(ref received);
        to.VoiceReceived += Count;
        try
        {
            using var encoder = new OpusEncoder(VoicePipeline.SampleRate, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP);
            var pcm = Enumerable.Range(0, VoicePipeline.FrameSize).Select(i => 0.5f * MathF.Sin(i / 10f)).ToArray();
            var packet = new byte[1275];
            from.SendVoice(packet[..encoder.Encode(pcm, VoicePipeline.FrameSize, packet, packet.Length)]);
            var end = DateTime.UtcNow.AddMilliseconds(400);
            while (DateTime.UtcNow < end && received == 0) await Task.Delay(10);
            return received > 0;
        }
        finally
        {
            to.VoiceReceived -= Count;
        }
    }

    /// <summary>
    /// Has talker say a tone of the given frames, waits until listener received them all, then
    /// mixes them in mixer (the listener's pipeline, its devices stopped) and returns the loudest
    /// sample after the first two frames.
    /// </summary>
    public static async Task<float> PeakOfMixedTone(VoicePipeline talker, IxveVioNetworkClient listener, VoicePipeline mixer,
        int frames, float amplitude)
    {
        var received = 0;
        void Count(Guid sender, byte[] frame) => Interlocked.Increment(ref received);
        listener.VoiceReceived += Count;
        talker.ProcessCapture(Enumerable.Range(0, VoicePipeline.FrameSize * frames)
            .Select(i => amplitude * MathF.Sin(i / 10f)).ToArray());
        await Until(() => received == frames, "the frames");
        listener.VoiceReceived -= Count;
        var mix = new float[VoicePipeline.FrameSize];
        var peak = 0f;
        for (var i = 0; i < frames; i++)
        {
            mixer.MixFrame(mix);
            if (i >= 2) peak = Math.Max(peak, mix.Max(Math.Abs));
        }

        return peak;
    }

    public static async Task Until(Func<bool> condition, string? what = null)
    {
        var end = DateTime.UtcNow + Wait;
        while (!condition())
        {
            if (DateTime.UtcNow > end) Assert.Fail($"Timed out waiting for {what ?? "the condition"}.");
            await Task.Delay(10);
        }
    }

    public void Dispose()
    {
        foreach (var client in _clients) client.Dispose();
        Server.Dispose();
    }
}

/*
 * Tests the voice path from captured samples through encoding, the server and a receiving client
 * to the mixed output. It covers voice detection, push to talk, which clients the server forwards
 * voice to, per-speaker volume and mute, output volume and clipping, fall-off with distance, and
 * the audio devices themselves. TwoClients starts a loopback server with two clients that already
 * know each other, and the caller owns and disposes the returned Loopback. Received frames are
 * counted through VoiceReceived and waited for before any output is read.
 */
using IxveVio.Core;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;
using IxveVio.Network.Servers;
using static IxveVio.Tests.Loopback;

namespace IxveVio.Tests;

public class VoiceTests
{
    /// <summary>
    /// Tone and mix lengths are sized in this frame, so they follow the pipeline's own frame size.
    /// </summary>
    private const int Frame = VoicePipeline.FrameSize;

    /// <summary>
    /// Builds a mono tone of whole frames at the pipeline's sample rate, and the amplitude sets its
    /// peak.
    /// </summary>
    private static float[] Tone(int frames, float amplitude, double hz = 440)
        => Enumerable.Range(0, Frame * frames)
            .Select(i => amplitude * (float)Math.Sin(2 * Math.PI * hz * i / VoicePipeline.SampleRate)).ToArray();

    /// <summary>
    /// Takes the largest absolute sample, so a negative swing counts as much as a positive one. An
    /// empty span gives 0.
    /// </summary>
    private static float Peak(ReadOnlySpan<float> samples)
    {
        var peak = 0f;
        foreach (var s in samples) peak = Math.Max(peak, Math.Abs(s));
        return peak;
    }

    private static int ZeroCrossings(ReadOnlySpan<float> samples)
    {
        var count = 0;
        for (var i = 1; i < samples.Length; i++)
            if (samples[i - 1] < 0 != samples[i] < 0) count++;
        return count;
    }

    /// <summary>
    /// Returns only once each client holds an entry for the other.
    /// </summary>
    private static async Task<(Loopback, IxveVioNetworkClient, IxveVioNetworkClient)> TwoClients(
        ServerPropertiesStructure? properties = null)
    {
        var loop = new Loopback(properties);
        var a = await loop.ConnectAsync("Alice");
        var b = await loop.ConnectAsync("Bob");
        await Until(() => a.Entities.ContainsKey(b.Id) && b.Entities.ContainsKey(a.Id), "both to see each other");
        return (loop, a, b);
    }


    [Fact]
    public async Task ToneFromAComesOutOfBsMix()
    {
        var (loop, a, b) = await TwoClients();
        // The discarded using variable takes ownership of the loop so the server is disposed with
        // the test.
        using var _ = loop;
        using var sender = new VoicePipeline(a, new VoiceSettings());
        // Eight frames are read but only the eighth is measured, so silence at the start of the
        // read does not fail the test.
        using var receiver = new VoicePipeline(b, new VoiceSettings { JitterBufferMs = 200 });
        var received = 0;
        b.VoiceReceived += (_, _) => Interlocked.Increment(ref received);

        sender.ProcessCapture(Tone(10, 0.5f));
        Assert.True(sender.IsDetectingVoice);
        await Until(() => received >= 10, "B to receive the frames");
        await Until(() => b.Entities[a.Id].Speaking, "B to see A speaking");

        var output = new float[Frame * 8];
        receiver.ReadOutput(output);
        var last = output.AsSpan(Frame * 7);
        Assert.InRange(ZeroCrossings(last), 16, 19);
        // The tone was sent at 0.5, and after coding its peak may land anywhere from 0.3 to 0.7.
        Assert.InRange(Peak(last), 0.3f, 0.7f);
    }

    [Fact]
    public async Task SilenceSendsNothingAndPushToTalkGates()
    {
        var (loop, a, b) = await TwoClients();
        using var _ = loop;
        // A sensitivity of 0.1 is above the 0.05 tone, so the tone is not detected as voice and
        // nothing is sent.
        var settings = new VoiceSettings { Sensitivity = 0.1f };
        using var sender = new VoicePipeline(a, settings);
        var received = 0;
        b.VoiceReceived += (_, _) => Interlocked.Increment(ref received);

        sender.ProcessCapture(Tone(5, 0.05f));
        Assert.False(sender.IsDetectingVoice);
        Assert.False(a.Speaking);

        settings.PushToTalk = true;
        // With push to talk on and the key not held, loud input is still detected but the client
        // does not speak. The 300 ms wait gives any stray packet time to arrive before zero is
        // asserted.
        sender.ProcessCapture(Tone(5, 0.5f));
        Assert.True(sender.IsDetectingVoice);
        Assert.False(a.Speaking);
        await Task.Delay(300);
        Assert.Equal(0, received);

        sender.PushToTalkHeld = true;
        sender.ProcessCapture(Tone(5, 0.5f));
        Assert.True(a.Speaking);
        // Exactly 5 frames, those of the held capture, because the earlier frames were never sent.
        await Until(() => received == 5, "the held frames");
        await Until(() => b.Entities[a.Id].Speaking, "B to see A speaking");
    }

    [Fact]
    public async Task ServerPassesVoiceOnlyToThoseWhoCanHear()
    {
        var (loop, a, b) = await TwoClients(new ServerPropertiesStructure { DefaultMaxDistance = 10 });
        using var _ = loop;
        var aOnServer = loop.ServerSide(a);
        var bOnServer = loop.ServerSide(b);
        Task<bool> Reaches() => VoiceReaches(a, b);

        // Each case sets one condition, checks that voice is blocked and clears it again, so only
        // one reason blocks at a time. The last cases show the 10-unit limit: 11 blocks and 9
        // passes.
        Assert.True(await Reaches());

        a.SetMuted(true);
        // A mute set on the client is waited for on the server before checking, while the
        // server-side calls below are checked without waiting.
        await Until(() => aOnServer.Entity.Muted, "A's own mute on the server");
        Assert.False(await Reaches());
        a.SetMuted(false);
        await Until(() => !aOnServer.Entity.Muted, "A's unmute on the server");

        aOnServer.SetMuted(true);
        Assert.False(await Reaches());
        aOnServer.SetMuted(false);

        b.SetDeafened(true);
        await Until(() => bOnServer.Entity.Deafened, "B's deafen on the server");
        Assert.False(await Reaches());
        b.SetDeafened(false);
        await Until(() => !bOnServer.Entity.Deafened, "B's undeafen on the server");

        bOnServer.SetDeafened(true);
        Assert.False(await Reaches());
        bOnServer.SetDeafened(false);

        // Another world blocks voice even at the same position.
        bOnServer.Position.WorldId = 2;
        Assert.False(await Reaches());
        bOnServer.Position.WorldId = 0;

        bOnServer.Position.Position = new Position3D(0, 0, 11);
        Assert.False(await Reaches());
        bOnServer.Position.Position = new Position3D(0, 0, 9);
        Assert.True(await Reaches());
    }

    [Fact]
    public async Task MixFollowsVolumesMuteAndClippers()
    {
        var (loop, a, b) = await TwoClients();
        using var _ = loop;
        using var sender = new VoicePipeline(a, new VoiceSettings());
        var settings = new VoiceSettings { JitterBufferMs = 400, Clipper = EAudioClipper.None };
        using var receiver = new VoicePipeline(b, settings);
        var received = 0;
        b.VoiceReceived += (_, _) => Interlocked.Increment(ref received);
        // Twenty frames at 0.8 are sent and all waited for. Each NextPeak call mixes and uses up
        // one frame, and the test draws nine, so the supply never runs out.
        sender.ProcessCapture(Tone(20, 0.8f));
        await Until(() => received == 20, "the frames");

        var mix = new float[Frame];
        float NextPeak()
        {
            receiver.MixFrame(mix);
            return Peak(mix);
        }

        // The first three mixed frames are discarded before full is measured.
        for (var i = 0; i < 3; i++) NextPeak();
        var full = NextPeak();
        Assert.InRange(full, 0.6f, 1.0f);

        receiver.SetVolume(a.Id, 0.5f);
        // Half the volume should halve the peak, so the reading must fall between 0.4 and 0.6 of
        // full.
        Assert.InRange(NextPeak(), full * 0.4f, full * 0.6f);
        receiver.SetLocalMute(a.Id, true);
        // A local mute must give exact silence.
        Assert.Equal(0f, NextPeak());
        receiver.SetLocalMute(a.Id, false);
        receiver.SetVolume(a.Id, 1f);

        settings.OutputVolume = 2f;
        // An output volume of 2 with no clipper lifts a peak near 0.8 to about 1.6, which is past
        // 1.2.
        Assert.True(NextPeak() > 1.2f);
        settings.Clipper = EAudioClipper.Hard;
        // Hard clipping caps the doubled signal at exactly 1.
        Assert.Equal(1f, NextPeak());
        settings.Clipper = EAudioClipper.Soft;
        // Soft clipping keeps the doubled signal below 1 but above 0.85.
        Assert.InRange(NextPeak(), 0.85f, 0.999f);
    }

    [Fact]
    public async Task VoiceFallsWithDistance()
    {
        var (loop, a, b) = await TwoClients(new ServerPropertiesStructure { DefaultMinDistance = 2, DefaultMaxDistance = 12 });
        using var _ = loop;
        var aOnServer = loop.ServerSide(a);
        // Alice is moved on the server, and the test waits for Bob to see X = 7 so the receiver
        // knows her position before any voice is sent.
        aOnServer.Position.Position = new Position3D(7, 0, 0);
        aOnServer.InvokeInternalPositionUpdate();
        await Until(() => b.Entities[a.Id].Position.X == 7, "A's move");

        using var sender = new VoicePipeline(a, new VoiceSettings());
        using var receiver = new VoicePipeline(b, new VoiceSettings { JitterBufferMs = 200 });
        var received = 0;
        b.VoiceReceived += (_, _) => Interlocked.Increment(ref received);
        sender.ProcessCapture(Tone(10, 0.8f));
        await Until(() => received == 10, "the frames");
        var output = new float[Frame * 8];
        // Bob stays where he joined, so the gap is 7 and (7 − 2) / (12 − 2) = 0.5. A 0.8 tone at
        // half level peaks near 0.4, between 0.3 and 0.5.
        receiver.ReadOutput(output);
        // Halfway between 2 and 12: half the level.
        Assert.InRange(Peak(output.AsSpan(Frame * 7)), 0.3f, 0.5f);
    }

    [Fact]
    public void DevicesAreListedAndStart()
    {
        // This test needs real audio hardware: both device lists must be non-empty, and the
        // capture and playback callbacks must each deliver samples within 3 seconds.
        using var devices = new AudioDevices();
        Assert.NotEmpty(devices.InputDevices);
        Assert.NotEmpty(devices.OutputDevices);
        Assert.All(devices.InputDevices, d => Assert.False(string.IsNullOrEmpty(d.DeviceName)));

        var captured = 0;
        var played = 0;
        using var capture = devices.StartCapture(devices.InputDevices[0].product, s => Interlocked.Add(ref captured, s.Length));
        using var playback = devices.StartPlayback(null, s => Interlocked.Add(ref played, s.Length));
        SpinWait.SpinUntil(() => captured > 0 && played > 0, 3000);
        Assert.True(captured > 0 && played > 0);

        using var client = new IxveVioNetworkClient();
        // A pipeline on a client that never connected must still start and stop without throwing.
        using var pipeline = new VoicePipeline(client, new VoiceSettings());
        pipeline.Start();
        pipeline.Stop();
    }
}

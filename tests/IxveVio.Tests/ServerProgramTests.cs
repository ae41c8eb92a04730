/*
 * Runs the real server Program from a temporary properties file on a free loopback port and drives
 * it through Execute with console command lines. Effects are checked through connected clients,
 * info requests, the log and the server's client list. The constructor starts the server and
 * subscribes to its log, and Dispose closes the clients, stops the server and removes the folder,
 * so each test gets a fresh server. Program keeps its state in static members, so the class joins
 * the "Program" collection and no two such tests run at once.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using IxveVio.Core.Enums;
using IxveVio.Core.Network;
using IxveVio.Network.Clients;
using IxveVio.Server.Runtime;
using static IxveVio.Tests.Loopback;

namespace IxveVio.Tests;

/// <summary>
/// The server program as its start builds it, driven through its console lines.
/// </summary>
[Collection("Program")]
public sealed class ServerProgramTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder for the properties file and the crash logs.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("ixvevio-server").FullName;
    /// <summary>
    /// Clients made by Connect are kept so Dispose can close them before the server stops.
    /// </summary>
    private readonly List<IxveVioNetworkClient> _clients = [];
    /// <summary>
    /// Log lines arrive through the LogWritten event and are queued so a test can read the most
    /// recent one.
    /// </summary>
    private readonly ConcurrentQueue<string> _log = new();
    private readonly int _port;
    /// <summary>
    /// The task returned by Start completes when the server stops, and StopEndsTheServer awaits it.
    /// </summary>
    private readonly Task _stopped;

    public ServerProgramTests()
    {
        // Binding UDP port 0 lets the system choose a free port. The port is read back and the
        // socket closed so the server can bind it.
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            _port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        var properties = Path.Combine(_folder, Program.PropertiesPath);
        // The $$ raw string keeps single braces literal for the JSON and fills in the port with
        // double braces. The setpos test relies on DefaultMaxDistance being 10.
        File.WriteAllText(properties, $$"""
            { "Name": "Test Server", "Description": "For tests", "BindAddress": "127.0.0.1", "Port": {{_port}},
              "DefaultMaxDistance": 10, "Worlds": [ { "Id": 0, "Name": "Lobby" } ] }
            """);
        // Subscribing before Start also catches the log lines written during startup.
        Program.LogWritten += _log.Enqueue;
        _stopped = Program.Start(properties);
    }

    public void Dispose()
    {
        Program.LogWritten -= _log.Enqueue;
        foreach (var client in _clients) client.Dispose();
        // The stop is waited on synchronously, since Dispose is not async, and the folder is
        // deleted only afterwards.
        Program.TriggerStop().Wait();
        Directory.Delete(_folder, true);
    }

    private async Task<IxveVioNetworkClient> Connect(string name)
    {
        var client = new IxveVioNetworkClient();
        _clients.Add(client);
        Assert.True(await client.ConnectAsync("127.0.0.1", _port, name, Wait));
        // Waiting until the server lists the client means console commands that follow can find it
        // by id or by name.
        await Until(() => Program.Server!.ClientManager.Clients.ContainsKey(client.Id), "the server to list " + name);
        return client;
    }

    [Fact]
    public async Task StartListensWhereThePropertiesSay()
    {
        // The bound port must equal the one written to the properties.
        Assert.Equal(_port, Program.Server!.ServerManager.LocalPort);
        using var asker = new IxveVioNetworkClient();
        var info = await asker.RequestInfoAsync("127.0.0.1", _port, Wait);
        Assert.Equal(("Test Server", "For tests"), (info!.Name, info.Description));
    }

    [Fact]
    public async Task ListPrintsTheClientsNames()
    {
        await Connect("Alice");
        await Connect("Bob");
        Program.Execute("list");
        // The list command's output is checked in the last log entry alone, which must hold the
        // count and both names.
        var listed = _log.Last();
        Assert.Contains("Clients - (2)", listed);
        Assert.Contains("Alice", listed);
        Assert.Contains("Bob", listed);
    }

    [Fact]
    public async Task KickDisconnectsWithTheReason()
    {
        var alice = await Connect("Alice");
        var disconnected = new TaskCompletionSource<Context.DisconnectedEventArgs>();
        alice.Disconnected += (_, e) => disconnected.TrySetResult(e);
        // The reason is quoted so it is taken as one argument despite its space.
        Program.Execute($"kick {alice.Id} \"Be nice\"");
        var args = await disconnected.Task.WaitAsync(Wait);
        Assert.Equal((EDisconnectReason.Kicked, "Be nice"), (args.Reason, args.Message));
    }

    [Fact]
    public async Task MuteAndUnmuteReachEveryClient()
    {
        var alice = await Connect("Alice Smith");
        var bob = await Connect("Bob");
        Program.Execute($"mute {alice.Id}");
        await Until(() => alice.ServerMuted && bob.Entities[alice.Id].ServerMuted, "the mute");
        // VoiceReaches(alice, bob) asks whether Alice's voice arrives at Bob. While she is
        // server-muted it must not.
        Assert.False(await VoiceReaches(alice, bob));
        // A player can be named instead of given by id, and a name with a space must be quoted.
        Program.Execute("unmute \"Alice Smith\"");
        await Until(() => !alice.ServerMuted && !bob.Entities[alice.Id].ServerMuted, "the unmute");
        Assert.True(await VoiceReaches(alice, bob));
    }

    [Fact]
    public async Task DeafenAndUndeafenReachEveryClient()
    {
        var alice = await Connect("Alice");
        var bob = await Connect("Bob");
        Program.Execute($"deafen {alice.Id}");
        await Until(() => alice.ServerDeafened && bob.Entities[alice.Id].ServerDeafened, "the deafen");
        // Deafening is checked from the other side: Bob's voice must not reach the deafened Alice.
        Assert.False(await VoiceReaches(bob, alice));
        Program.Execute("undeafen Alice");
        await Until(() => !alice.ServerDeafened && !bob.Entities[alice.Id].ServerDeafened, "the undeafen");
        Assert.True(await VoiceReaches(bob, alice));
    }

    [Fact]
    public async Task SetNameAndDescriptionReachInfoAndClients()
    {
        var alice = await Connect("Alice");
        Program.Execute("setname \"Renamed Server\"");
        Program.Execute("setdescription \"A new text\"");
        // Both the connected client and a fresh info request must see the new name and
        // description.
        await Until(() => alice.ServerName == "Renamed Server" && alice.ServerDescription == "A new text", "the client");
        using var asker = new IxveVioNetworkClient();
        var info = await asker.RequestInfoAsync("127.0.0.1", _port, Wait);
        Assert.Equal(("Renamed Server", "A new text"), (info!.Name, info.Description));
    }

    [Fact]
    public async Task SetPosAndSetWorldIdMoveThePlayers()
    {
        var alice = await Connect("Alice");
        var bob = await Connect("Bob");
        await Until(() => alice.Entities.TryGetValue(bob.Id, out var b) && b.Visible, "B visible");
        // 50 units is beyond the DefaultMaxDistance of 10, so Bob disappears for Alice while his
        // own client receives the new X.
        Program.Execute("setpos Bob 50 0 0");
        await Until(() => !alice.Entities[bob.Id].Visible && bob.Position.X == 50, "B out of range");
        // "Bob&&Alice" names both players, moving them to the same point so Bob becomes visible to
        // Alice again.
        Program.Execute("setpos Bob&&Alice 1 0 0");
        await Until(() => alice.Entities[bob.Id].Visible, "B back in range");

        // An emitter is added first so the check after setworldid with true can show the list
        // being emptied.
        Program.Server!.ClientManager.Clients[bob.Id].Entity.ThirdPersonEmitters.Add(default);
        Program.Execute("setworldid Bob 4 true");
        await Until(() => !alice.Entities[bob.Id].Visible && bob.WorldId == 4, "B in world 4");
        Assert.Empty(Program.Server!.ClientManager.Clients[bob.Id].Entity.ThirdPersonEmitters);
    }

    [Fact]
    public async Task SetTitleSendsTheTitleWithTheSectionSign()
    {
        var alice = await Connect("Alice");
        Program.Execute(@"settitle Alice \u00A7aAdmin");
        await Until(() => alice.Titles == "\u00A7aAdmin", "the title");
    }

    [Fact]
    public async Task StopEndsTheServer()
    {
        var alice = await Connect("Alice");
        Program.Execute("stop");
        // The task from Start completes, Program.Server is cleared, and the connected client is
        // dropped.
        await _stopped.WaitAsync(Wait);
        Assert.Null(Program.Server);
        await Until(() => !alice.IsConnected, "the client to be dropped");
    }

    [Fact]
    public async Task MistakesChangeNothing()
    {
        var alice = await Connect("Alice");
        // Console output is captured so the error for the unbalanced quote can be read. The
        // original writer is restored in finally even if Execute throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Each line is wrong in its own way: a malformed id, an unknown name, and an opening
            // or a closing quote with no partner. None of them may change Alice's state.
            Program.Execute("mute not-a-guid");
            Program.Execute("unmute Nobody");
            Program.Execute("setpos \"Alice 5 5 5");
            Program.Execute("settitle Alice\" Boss");
        }
        finally
        {
            Console.SetOut(console);
        }

        var client = Program.Server!.ClientManager.Clients[alice.Id];
        Assert.False(client.Muted);
        Assert.Equal(default, client.Position.Position);
        Assert.Equal("", client.Titles);
        // The error message quotes the offending name together with its stray quote.
        Assert.Contains("Unbalanced quote in player name: Alice\"", output.ToString());
    }

    [Fact]
    public void CrashLogsAreWrittenAndLegacyOnesRead()
    {
        var folder = Path.Combine(_folder, Program.CrashLogsFolder);
        // The crash log is written to a folder under the temporary folder and read back with the
        // exception's type, message and inner message.
        var path = Program.WriteCrashLog(new InvalidOperationException("boom", new IOException("disk")), folder);
        var log = Program.ReadCrashLog(path);
        Assert.Equal((typeof(InvalidOperationException).FullName, "boom", "disk"), (log.Type, log.Message, log.InnerException?.Message));

        var legacy = Path.Combine(folder, "legacy.json");
        // The older layout holds a date and one exception string. Reading it puts that string in
        // Message and the date in Time.
        File.WriteAllText(legacy, """{ "Date": "2024-05-01T10:00:00Z", "Exception": "System.Exception: old" }""");
        log = Program.ReadCrashLog(legacy);
        Assert.Equal(("System.Exception: old", 2024), (log.Message, log.Time.Year));
    }
}

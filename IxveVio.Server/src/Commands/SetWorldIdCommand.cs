/*
 * Registers a "setworldid" console command that moves each named voice client to another world id,
 * optionally wiping its entity's third person emitters first. Targets are resolved by the shared
 * NameQuoting parse and comma or "&&" split, and names without a connected client are skipped.
 */
using System.CommandLine;
using System.Text.RegularExpressions;
using IxveVio.Network.Managers;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime.Commands;

public sealed class SetWorldIdCommand : Command
{
    public SetWorldIdCommand(IxveVioPlayers players, IxveVioWorlds worlds) : base("setworldid",
        "Sets the world id of the Voice Client.")
    {
        var nameArg = new Argument<string>("player")
        {
            Description = "The name of the player to set the position of."
        };
        var worldIdArg = new Argument<uint>("worldId")
        {
            Description = "The world id to set."
        };
        var clearDataArg = new Argument<bool>("clearData")
        {
            Description = "Whether to clear all third person emitter data."
        };

        Add(nameArg);
        Add(worldIdArg);
        Add(clearDataArg);

        SetAction(result =>
        {
            var playerArgRaw = result.GetValue(nameArg)!;
            if (!NameQuoting.TryParse(playerArgRaw, out var playerName, out var playerErr))
            {
                Console.WriteLine(playerErr);
                return;
            }

            var worldId = result.GetValue(worldIdArg);
            var clearData = result.GetValue(clearDataArg);
            var targets = Regex.Split(playerName, @"(,|&&)")
                .Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p) && p != "," && p != "&&")
                .ToArray();
            foreach (var vcClient in targets
                         .Select(t => players.Clients.FirstOrDefault(c => c.Name == t))
                         .OfType<IxveVioClient>())
            {
                // Clearing runs before the world id changes, so the position update below already
                // sees an empty emitter list; Entity is asserted non-null here.
                if (clearData) vcClient.Entity!.ThirdPersonEmitters.Clear();
                vcClient.Position.WorldId = worldId;
                // Raised once after both changes, so listeners observe the new world id together
                // with any cleared emitters.
                vcClient.InvokeInternalPositionUpdate();
            }
        });
    }
}

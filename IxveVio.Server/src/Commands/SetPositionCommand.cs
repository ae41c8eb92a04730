/*
 * Registers a "setpos" console command that takes a player selector and three float coordinates,
 * then moves each matching connected voice client to that point. The selector is parsed by
 * NameQuoting and split into names on commas or "&&". Each name is matched against the player list
 * before the position is written and an internal update is raised.
 */
using System.CommandLine;
using System.Text.RegularExpressions;
using IxveVio.Core;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime.Commands;

public sealed class SetPositionCommand : Command
{
    public SetPositionCommand(IxveVioPlayers players) : base("setpos", "Sets the position of a Voice Client.")
    {
        var playerNameArg = new Argument<string>("player")
        {
            Description = "The name of the player to set the position of."
        };
        var xArg = new Argument<float>("x")
        {
            Description = "The X position of the player."
        };
        var yArg = new Argument<float>("y")
        {
            Description = "The Y position of the player."
        };
        var zArg = new Argument<float>("z")
        {
            Description = "The Z position of the player."
        };
        Add(playerNameArg);
        Add(xArg);
        Add(yArg);
        Add(zArg);

        SetAction(result =>
        {
            var playerArgRaw = result.GetValue(playerNameArg)!;
            if (!NameQuoting.TryParse(playerArgRaw, out var playerName, out var playerErr))
            {
                Console.WriteLine(playerErr);
                return;
            }

            var x = result.GetValue(xArg);
            var y = result.GetValue(yArg);
            var z = result.GetValue(zArg);
            // The capturing group makes Regex.Split keep the separators, so they are filtered out
            // after trimming: "Ann, Bob&&Cy" becomes Ann, Bob and Cy.
            var targets = Regex.Split(playerName, @"(,|&&)")
                .Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p) && p != "," && p != "&&")
                .ToArray();
            // Names with no exact, case-sensitive match yield null and are dropped by OfType, so
            // unknown players are skipped silently.
            foreach (var vcClient in targets
                         .Select(t => players.Clients.FirstOrDefault(c => c.Name == t))
                         .OfType<IxveVioClient>())
            {
                // Only the coordinates are replaced; rotation and world id keep their values.
                vcClient.Position.Position = new Position3D(x, y, z);
                vcClient.InvokeInternalPositionUpdate();
            }
        });
    }
}

/*
 * Registers an "undeafen" console command that clears the deafened flag on each named voice client
 * and notifies that client with an undeafen packet. Name parsing and splitting work as in the
 * other player commands.
 */
using System.CommandLine;
using System.Text.RegularExpressions;
using IxveVio.Network.Packets;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime.Commands;

public sealed class UndeafenCommand : Command
{
    public UndeafenCommand(IxveVioPlayers players) : base("undeafen", "Undeafens a Voice Client.")
    {
        var nameArg = new Argument<string>("player")
        {
            Description = "The name of the player to undeafen."
        };
        Add(nameArg);

        SetAction(result =>
        {
            var playerArgRaw = result.GetValue(nameArg)!;
            if (!NameQuoting.TryParse(playerArgRaw, out var playerName, out var playerErr))
            {
                Console.WriteLine(playerErr);
                return;
            }

            var targets = Regex.Split(playerName, @"(,|&&)")
                .Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p) && p != "," && p != "&&")
                .ToArray();
            foreach (var vcClient in targets
                         .Select(t => players.Clients.FirstOrDefault(c => c.Name == t))
                         .OfType<IxveVioClient>())
            {
                // Undeafening also clears the mute flag, so a client that was muted before being
                // deafened comes back unmuted as well.
                vcClient.Deafened = false;
                vcClient.Muted = false;
                // The packet goes out only after both flags are set, reliably and in order.
                vcClient.Send(new InvokePlayerUnDeafenPacket(), DeliveryMethod.ReliableOrdered);
            }
        });
    }
}

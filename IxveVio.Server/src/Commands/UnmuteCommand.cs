/*
 * Registers an "unmute" console command that clears the muted flag on each named voice client and
 * tells that client through an unmute packet. Unlike undeafen, the deafened flag is left
 * untouched.
 */
using System.CommandLine;
using System.Text.RegularExpressions;
using IxveVio.Network.Packets;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime.Commands;

public sealed class UnmuteCommand : Command
{
    public UnmuteCommand(IxveVioPlayers players) : base("unmute", "Unmutes a Voice Client.")
    {
        var nameArg = new Argument<string>("player")
        {
            Description = "The name of the player to unmute."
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

            // For example, "Ann&&Bob" splits into Ann, "&&" and Bob; the filter drops the
            // separator, leaving two names.
            var targets = Regex.Split(playerName, @"(,|&&)")
                .Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p) && p != "," && p != "&&")
                .ToArray();
            foreach (var vcClient in targets
                         .Select(t => players.Clients.FirstOrDefault(c => c.Name == t))
                         .OfType<IxveVioClient>())
            {
                vcClient.Muted = false;
                // Sent reliably and in order, after the server-side flag has changed.
                vcClient.Send(new InvokePlayerUnMutePacket(), DeliveryMethod.ReliableOrdered);
            }
        });
    }
}

/*
 * Registers a "settitle" console command that stores a new title on each named voice client and
 * pushes that client's full player info back to it. Names go through the same NameQuoting parse
 * and comma or "&&" split as the other player commands, and names without a match are ignored.
 */
using System.CommandLine;
using System.Text.RegularExpressions;
using IxveVio.Network.Packets;
using IxveVio.Network.Servers;

namespace IxveVio.Server.Runtime.Commands;

public sealed class SetTitleCommand : Command
{
    public SetTitleCommand(IxveVioPlayers players) : base("settitle",
        "Sets the title of a Voice Client. Does not change the Player Name but \\u00A7r gets treated as an escape character.")
    {
        var nameArg = new Argument<string>("player")
        {
            Description = "The name of the player to set the title of."
        };
        var titleArg = new Argument<string>("title")
        {
            Description = "The title of the player. Can be set to empty to remove the title."
        };
        Add(nameArg);
        Add(titleArg);
        SetAction(result =>
        {
            var playerArgRaw = result.GetValue(nameArg)!;
            if (!NameQuoting.TryParse(playerArgRaw, out var playerName, out var playerErr))
            {
                Console.WriteLine(playerErr);
                return;
            }

            var title = result.GetValue(titleArg)!;
            var targets = Regex.Split(playerName, @"(,|&&)")
                .Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p) && p != "," && p != "&&")
                .ToArray();
            foreach (var vcClient in targets
                         .Select(t => players.Clients.FirstOrDefault(c => c.Name == t))
                         .OfType<IxveVioClient>())
            {
                vcClient.Titles = title.Replace("\\u00A7", "\u00A7");
                // Besides the new title, the packet repeats the client's current mute, deafen,
                // positioning, distance, position and rotation values.
                var packet = new PlayerInfoPacket
                {
                    Titles = vcClient.Titles,
                    Muted = vcClient.Muted,
                    Deafened = vcClient.Deafened,
                    PositioningType = vcClient.Positioning,
                    MaxDistance = vcClient.MaxDistance,
                    MinDistance = vcClient.MinDistance,
                    Position = vcClient.Position.Position,
                    Rotation = vcClient.Position.Rotation
                };
                // Sent only to the affected client, reliably and in order.
                vcClient.Send(packet, DeliveryMethod.ReliableOrdered);
            }
        });
    }
}

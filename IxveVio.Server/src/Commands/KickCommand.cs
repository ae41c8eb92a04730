/*
 * Defines the "kick" command, which takes a client id and a free-text reason. It disconnects the
 * matching client with the Kicked reason and passes that text along. It returns without any output
 * when there is no server, when the id is not a Guid or when no client has that ID.
 */
using System.CommandLine;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class KickCommand : Command
    {
        public KickCommand() : base("kick")
        {
            Add(new Argument<string>("id"));
            Add(new Argument<string>("reason"));
            SetAction(new KickHandler().Handle);
        }

        private sealed class KickHandler
        {
            internal void Handle(ParseResult result)
            {
                var clientId = result.GetRequiredValue<string>("id");
                var reason = result.GetRequiredValue<string>("reason");

                if (Program.Server is null) return;
                if (!Guid.TryParse(clientId, out var id))
                {
                    return;
                }

                // Scans every client and takes the first whose ID equals the parsed Guid; null
                // here means no client matched.
                var client = Program.Server.ClientManager.Clients.Values.FirstOrDefault(x => x.ID == id);
                if (client is null)
                {
                    return;
                }

                client.Disconnect(Core.Enums.EDisconnectReason.Kicked, reason);
            }
        }
    }
}

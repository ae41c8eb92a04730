/*
 * Defines the console command "deafen", which takes one client id. It parses the id as a Guid and
 * marks the matching client as deafened. An unparsable id, a missing server or an unknown id each
 * make it return silently.
 */
using System.CommandLine;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class DeafenCommand : Command
    {
        public DeafenCommand() : base("deafen")
        {
            Add(new Argument<string>("id"));
            SetAction(new DeafenHandler().Handle);
        }

        private sealed class DeafenHandler
        {
            internal void Handle(ParseResult result)
            {
                var clientId = result.GetRequiredValue<string>("id");
                // Convert the string to a Guid
                if (!Guid.TryParse(clientId, out var id))
                {
                    return;
                }

                if (Program.Server is null)
                {
                    return;
                }

                // The client is found by a direct key lookup on the Guid, while kick and mute scan
                // the values for a matching ID.
                if (Program.Server.ClientManager.Clients.TryGetValue(id, out var client))
                {
                    client.SetDeafened(true);
                }
            }
        }
    }
}

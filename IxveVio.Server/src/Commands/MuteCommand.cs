/*
 * Defines the "mute" command. It parses a client id as a Guid, finds the first client whose ID
 * matches and sets that client muted. A missing server, a bad id or an unknown client is ignored
 * without a message.
 */
using System.CommandLine;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class MuteCommand : Command
    {
        public MuteCommand() : base("mute")
        {
            Add(new Argument<string>("id"));
            SetAction(new MuteHandler().Handle);
        }

        private sealed class MuteHandler
        {
            internal void Handle(ParseResult result)
            {
                var clientId = result.GetRequiredValue<string>("id");
                if (Program.Server is null) return;
                if (!Guid.TryParse(clientId, out var id))
                {
                    return;
                }

                var client = Program.Server.ClientManager.Clients.Values.FirstOrDefault(x => x.ID == id);
                // The null-conditional call covers the case where no client matched.
                client?.SetMuted(true);
            }
        }
    }
}

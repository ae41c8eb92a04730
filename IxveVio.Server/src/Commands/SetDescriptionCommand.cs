/*
 * Defines the "setdescription" command, which stores the given text as the server's description
 * override. Only while the server manager reports it is running does it then resend handshake
 * responses to all.
 */
using System.CommandLine;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class SetDescriptionCommand : Command
    {
        public SetDescriptionCommand() : base("setdescription")
        {
            Add(new Argument<string>("description"));
            SetAction(new SetDescriptionHandler().Handle);
        }

        private sealed class SetDescriptionHandler
        {
            internal void Handle(ParseResult result)
            {
                var description = result.GetRequiredValue<string>("description");
                if (Program.Server is null)
                    return;
                Program.Server.DescriptionRequest.SetOverride(description);
                // When the server manager is not running, the override is still kept but nothing
                // is sent.
                if (Program.Server.ServerManager.IsRunning)
                    Program.Server.ServerManager.SendHandshakeResponsesToAll();
            }
        }
    }
}

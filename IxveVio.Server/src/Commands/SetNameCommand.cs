/*
 * Defines the "setname" command. It stores the given text as the server's name override and then
 * reliably broadcasts a generic callback message carrying the UpdateServerInfo event through the
 * client manager.
 */
using System.CommandLine;
using IxveVio.Network;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class SetNameCommand : Command
    {
        public SetNameCommand() : base("setname")
        {
            Add(new Argument<string>("name"));
            SetAction(new SetNameHandler().Handle);
        }

        private sealed class SetNameHandler
        {
            internal void Handle(ParseResult result)
            {
                var name = result.GetRequiredValue<string>("name");
                if (Program.Server is null)
                    return;
                Program.Server.NameRequest.SetOverride(name);
                // Unlike setdescription, this broadcast is sent without checking whether the
                // server manager is running.
                var message = new GenericCallbackMessage(ECallbackMessageEvent.UpdateServerInfo);
                Program.Server.ClientManager.BroadcastReliable(message);
            }
        }
    }
}

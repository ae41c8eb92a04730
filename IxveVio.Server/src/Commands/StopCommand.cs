/*
 * Defines the "stop" command, which calls Program.TriggerStop and discards what it returns, so the
 * handler does not wait on it.
 */
using System.CommandLine;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class StopCommand : Command
    {
        public StopCommand() : base("stop")
        {
            SetAction(new StopHandler().Handle);
        }

        private sealed class StopHandler
        {
            internal void Handle(ParseResult result)
            {
                _ = Program.TriggerStop();
            }
        }
    }
}

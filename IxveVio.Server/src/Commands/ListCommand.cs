/*
 * Builds a one-off summary of the connected clients and writes it through Program.Log at Debug
 * level in white. The summary is a header with the count, then the names joined by commas. Nothing
 * is logged when there is no server.
 */
using System.CommandLine;
using System.Text;

namespace IxveVio.Server.Runtime.Commands
{
    public sealed class ListCommand : Command
    {
        public ListCommand() : base("list")
        {
            SetAction(new ListHandler().Handle);
        }

        private sealed class ListHandler
        {
            internal void Handle(ParseResult result)
            {
                var clients = Program.Server?.ClientManager.Clients;
                if (clients is null) return;

                StringBuilder sb = new();
                sb.AppendLine($"Clients - ({clients.Count})");
                // With zero clients only the header, e.g. "Clients - (0)", is logged, so no empty
                // names line is added.
                if (clients.Count > 0)
                {
                    var names = clients.Values.Select(client => client.Name);
                    sb.AppendLine(string.Join(", ", names));
                }

                Program.Log(LogType.Debug, ConsoleColor.White, sb.ToString());
            }
        }
    }
}

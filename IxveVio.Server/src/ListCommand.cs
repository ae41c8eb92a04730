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

        [Serializable]
        private sealed class ClientNameSelector
        {
            public static readonly ClientNameSelector Instance;

            static ClientNameSelector()
            {
                Instance = new ClientNameSelector();
            }

            /// <summary>
            /// Maps a client dictionary entry to that client's name, which may be null.
            /// </summary>
            internal string? GetClientName(KeyValuePair<Guid, IxveVio.Network.Servers.IxveVioClient> x)
            {
                return x.Value.Name;
            }

            internal string GetName(string name)
            {
                return name;
            }
        }
        private sealed class ListHandler
        {
            internal void Handle(ParseResult __)
            {
                var clients = Program.Server?.ClientManager.Clients;
                if (clients is null) return;

                StringBuilder sb = new();
                sb.AppendLine($"Clients - ({clients.Count})");
                // With no clients only the header line is written, for example "Clients - (0)".
                if (clients.Count > 0)
                {
                    // Names can be null, and string.Join writes a null entry as an empty string,
                    // so three clients with one unnamed one give "a, , c".
                    var names = clients.Select(ClientNameSelector.Instance.GetClientName).Select(ClientNameSelector.Instance.GetName);
                    sb.AppendLine(string.Join(", ", names));
                }

                // The list is logged at Debug level.
                Program.Log(LogType.Debug, ConsoleColor.White, sb.ToString());
            }
        }
    }
}

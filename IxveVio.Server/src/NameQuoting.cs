namespace IxveVio.Server.Runtime;

/// <summary>
/// Reads a player argument in which parts may be quoted, so that a name with spaces stays one
/// argument: the quotes are taken out, and an unbalanced quote is an error.
/// </summary>
public static class NameQuoting
{
    public static bool TryParse(string raw, out string name, out string error)
    {
        if (raw.Count(c => c == '"') % 2 != 0)
        {
            name = string.Empty;
            error = $"Unbalanced quote in player name: {raw}";
            return false;
        }

        name = raw.Replace("\"", string.Empty);
        error = string.Empty;
        return true;
    }
}

namespace IxveVio.Network.Servers;

/// <summary>
/// A server text (name, description) read from the properties unless a command overrides it.
/// </summary>
public sealed class ServerValueRequest(Func<string> fromProperties)
{
    private string? _override;

    public string Value => _override ?? fromProperties();

    public void SetOverride(string? value) => _override = value;
}

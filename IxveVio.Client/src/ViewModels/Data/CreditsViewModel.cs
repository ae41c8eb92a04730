/*
 * Builds the Credits page data once, in the constructor. It reads the embedded credits.json asset
 * and turns its studio object and each entry of its contributors array into the same record shape.
 * It also formats the versions of three assemblies. The constructor throws if the asset, a
 * required property or an avatar asset is missing.
 */
using System.Reflection;
using System.Text.Json;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using IxveVio.Core;
using IxveVio.Network.Servers;

namespace IxveVio.Client.ViewModels.Data;

public sealed record ContributorLinkViewModel(string Name, Uri Uri);

public sealed record ContributorDataViewModel(
    string Name,
    Bitmap? AvatarImage,
    IReadOnlyList<string> Tags,
    IReadOnlyList<ContributorLinkViewModel> ProjectLinks);

/// <summary>
/// The Credits page: versions, the studio card and the contributors of Assets/credits.json.
/// </summary>
public sealed class CreditsViewModel
{
    public CreditsViewModel()
    {
        using var stream = AssetLoader.Open(new Uri("avares://IxveVio.Client/Assets/credits.json"));
        var credits = JsonDocument.Parse(stream).RootElement;
        CurrentStudio = Read(credits.GetProperty("studio"));
        EmbeddedData = credits.GetProperty("contributors").EnumerateArray().Select(Read).ToList();
    }

    public string AppVersion { get; } = $"IxveVio.Client {Version(typeof(CreditsViewModel))}";
    public string CoreVersion { get; } = $"IxveVio.Core {Version(typeof(Position3D))}";
    public string NetworkVersion { get; } = $"IxveVio.Network {Version(typeof(IxveVioServer))}";
    public ContributorDataViewModel CurrentStudio { get; }
    public IReadOnlyList<ContributorDataViewModel> EmbeddedData { get; }

    private static string Version(Type type)
        => type.Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
           ?? type.Assembly.GetName().Version!.ToString(3);

    private static ContributorDataViewModel Read(JsonElement person)
    {
        // The avatar property must exist but may be JSON null, which gives no image. A string is
        // opened as an asset URI.
        var avatar = person.GetProperty("avatar").GetString();
        // Name, and each link's name and uri, are required. Tags and links may be absent, in which
        // case they become empty lists.
        return new ContributorDataViewModel(
            person.GetProperty("name").GetString()!,
            avatar is null ? null : new Bitmap(AssetLoader.Open(new Uri(avatar))),
            person.TryGetProperty("tags", out var tags) ? tags.EnumerateArray().Select(t => t.GetString()!).ToList() : [],
            person.TryGetProperty("links", out var links)
                ? links.EnumerateArray().Select(l => new ContributorLinkViewModel(
                    l.GetProperty("name").GetString()!, new Uri(l.GetProperty("uri").GetString()!))).ToList()
                : []);
    }
}

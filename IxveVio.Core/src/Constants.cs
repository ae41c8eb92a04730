namespace IxveVio.Core;

/// <summary>
/// The project's links shown in the clients' credits. They are placeholders until the project
/// has its own addresses.
/// </summary>
public static class Constants
{
    public static readonly Uri WebsiteButtonUri = new("https://example.org/ixvevio");
    public static readonly Uri SourceButtonUri = new("https://example.org/ixvevio/source");
    public static readonly Uri DocsWebsiteButtonUri = new("https://example.org/ixvevio/docs");
}

/*
 * Builds the Home page's four tabs and shows the selected one. Picking a tab copies its page and
 * title key into Content and Title. Each tab's page is created on first access and then reused, so
 * switching back to a tab keeps its state.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels.Data;
using IxveVio.Client.ViewModels.Home;

namespace IxveVio.Client.ViewModels;

/// <summary>
/// A tab of the Home page: its icon, its title key and its page, made when first opened.
/// </summary>
public sealed class ListItemTemplate(string title, string icon, Func<object> createContent)
{
    private object? _content;

    /// <summary>
    /// Looks up the icon geometry among the application resources. It is null when there is no
    /// application, no such key, or a resource that is not a Geometry.
    /// </summary>
    public Geometry? Item { get; } =
        Application.Current?.TryGetResource(icon, null, out var geometry) == true ? geometry as Geometry : null;

    public string Title { get; } = title;
    /// <summary>
    /// Created on first read and kept after that.
    /// </summary>
    public object Content => _content ??= createContent();
}

public partial class HomeViewModel : ObservableObject
{
    [ObservableProperty] private ListItemTemplate? _selectedListItem;
    [ObservableProperty] private object? _content;
    [ObservableProperty] private string _title = string.Empty;

    public HomeViewModel(AppServices services)
    {
        Items =
        [
            new("Home.Servers", "ServerRegular", () => new ServersViewModel(services)),
            new("Home.Settings", "SettingsRegular", () => new SettingsViewModel(services)),
            new("Home.Credits", "InfoRegular", () => new CreditsViewModel()),
            new("Home.HostServer", "DesktopRegular", () => new HostServerViewModel(services))
        ];
        // Setting the selection here runs the change handler, so the Servers page is created and
        // shown at once.
        SelectedListItem = Items[0];
    }

    public IReadOnlyList<ListItemTemplate> Items { get; }

    partial void OnSelectedListItemChanged(ListItemTemplate? value)
    {
        // Clearing the selection keeps the last page and title on screen.
        if (value is null) return;
        Content = value.Content;
        Title = value.Title;
    }
}

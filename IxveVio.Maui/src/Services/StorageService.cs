using System.Collections.ObjectModel;
using System.Text.Json;
using IxveVio.Maui.Models;

namespace IxveVio.Maui.Services;

/// <summary>
/// The saved servers and the settings, in store.json in the user's application-data folder
/// (Preferences needs a platform).
/// </summary>
public sealed class StorageService
{
    private sealed record Store(List<ServerModel> Servers, SettingsModel Settings);

    public StorageService()
    {
        Load();
    }

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxveVio.Maui", "store.json");

    public ObservableCollection<ServerModel> Servers { get; private set; } = [];
    public SettingsModel Settings { get; private set; } = new();

    /// <summary>
    /// The server the details and edit pages show; null on the edit page adds a new one.
    /// </summary>
    public ServerModel? SelectedServer { get; set; }

    public void Load()
    {
        var store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null;
        Servers = new ObservableCollection<ServerModel>(store?.Servers ?? []);
        Settings = store?.Settings ?? new SettingsModel();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(new Store([.. Servers], Settings)));
    }
}

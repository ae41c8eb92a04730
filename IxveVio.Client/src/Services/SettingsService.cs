/*
 * Keeps one ClientSettings instance for the app, read from settings.json in the app-data folder on
 * construction and written back on Save. Enums are stored by name, and the file is indented. A
 * missing file or invalid JSON gives defaults. ResetAll replaces the instance, so holders of the
 * old object must listen to Reset.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxveVio.Client.Models.Settings;

namespace IxveVio.Client.Services;

/// <summary>
/// Loads and saves the client's settings as settings.json in the user's application-data folder.
/// </summary>
public sealed class SettingsService
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public SettingsService()
    {
        Folder = DefaultFolder;
        Settings = Load();
    }

    public static string DefaultFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxveVio");

    public string Folder { get; }
    public string FilePath => Path.Combine(Folder, "settings.json");
    public ClientSettings Settings { get; private set; }

    /// <summary>
    /// The settings were replaced by their defaults.
    /// </summary>
    public event Action? Reset;

    public void Save()
    {
        Directory.CreateDirectory(Folder);
        // Creates the folder on each save, since it may not exist on the first run.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Settings, Options));
    }

    public void ResetAll()
    {
        Settings = new ClientSettings();
        Save();
        Reset?.Invoke();
    }

    private ClientSettings Load()
    {
        try
        {
            // A file containing JSON null also gives defaults. Only JsonException is caught, so
            // read errors propagate.
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(FilePath), Options) ?? new ClientSettings()
                : new ClientSettings();
        }
        catch (JsonException)
        {
            return new ClientSettings();
        }
    }
}

/*
 * Maps each view model type to a factory for its view, so Avalonia's data templating can turn a
 * view model set as page or modal content into a control. Match reports whether a type has an
 * entry, and Build calls that entry's factory to make a new view.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Data;
using IxveVio.Client.ViewModels.Home;
using IxveVio.Client.ViewModels.Modals;
using IxveVio.Client.ViewModels.Settings;
using IxveVio.Client.Views;
using IxveVio.Client.Views.Home;
using IxveVio.Client.Views.Modals;
using IxveVio.Client.Views.Settings;

namespace IxveVio.Client;

/// <summary>
/// Builds the view of a view model shown as page or modal content.
/// </summary>
public sealed class ViewLocator : IDataTemplate
{
    /// <summary>
    /// Lookup is by exact runtime type, so a subclass of a listed view model finds no entry. Each
    /// factory makes a fresh control, so building the same view model twice gives two separate
    /// views.
    /// </summary>
    private static readonly Dictionary<Type, Func<Control>> Views = new()
    {
        [typeof(HomeViewModel)] = () => new HomeView(),
        [typeof(ServersViewModel)] = () => new ServersView(),
        [typeof(SettingsViewModel)] = () => new SettingsView(),
        [typeof(CreditsViewModel)] = () => new CreditsView(),
        [typeof(HostServerViewModel)] = () => new HostServerView(),
        [typeof(HostServerConsoleViewModel)] = () => new HostServerConsoleView(),
        [typeof(AddServerViewModel)] = () => new AddServerView(),
        [typeof(EditServerViewModel)] = () => new EditServerView(),
        [typeof(SelectedServerViewModel)] = () => new SelectedServerView(),
        [typeof(VoiceViewModel)] = () => new VoiceView(),
        [typeof(AppearanceSettingsViewModel)] = () => new AppearanceSettingsView(),
        [typeof(AdvancedSettingsViewModel)] = () => new AdvancedSettingsView(),
        [typeof(InputSettingsViewModel)] = () => new InputSettingsView(),
        [typeof(OutputSettingsViewModel)] = () => new OutputSettingsView(),
        [typeof(HotKeySettingsViewModel)] = () => new HotKeySettingsView(),
        [typeof(TelemetryConsentViewModel)] = () => new TelemetryConsentView(),
        [typeof(EntityDataSettingsViewModel)] = () => new EntityDataSettingsView(),
        [typeof(HotKeyCaptureViewModel)] = () => new HotKeyCaptureView()
    };

    /// <summary>
    /// If the type has an entry, its factory runs. Otherwise the result is a TextBlock that shows
    /// the type's short name, and null data gives a TextBlock with no text.
    /// </summary>
    public Control? Build(object? data)
        => data is not null && Views.TryGetValue(data.GetType(), out var create)
            ? create()
            : new TextBlock { Text = data?.GetType().Name };

    /// <summary>
    /// Uses the same exact-type lookup as Build, so Build only falls back to the TextBlock for data
    /// that this returns false for.
    /// </summary>
    public bool Match(object? data) => data is not null && Views.ContainsKey(data.GetType());
}

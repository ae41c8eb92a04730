/*
 * Checks the client shell in a headless app: the first start, the home tabs, theme and background
 * changes, the credits and advanced pages, and that every page and modal renders. Persistence is
 * checked by restarting the app and reading the settings back. AssertShown finds the view bound to
 * a view model. It then fails on binding errors recorded against that view's controls or on text
 * that still looks like a localization key.
 */
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using IxveVio.Client;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Data;
using IxveVio.Client.ViewModels.Home;
using IxveVio.Client.ViewModels.Modals;
using IxveVio.Client.ViewModels.Settings;
using IxveVio.Network.Clients;
using IxveVio.Network.World;
using ClientServer = IxveVio.Client.Models.Settings.Server;

namespace IxveVio.Tests;

[Collection("Program")]
public class ClientShellTests
{
    [Fact]
    public void StartShowsHomeThemedAndAsksForConsentOnce()
    {
        ClientApp.Run(() =>
        {
            var (_, main) = ClientApp.StartFresh();
            ClientApp.Show(main);
            Assert.IsType<HomeViewModel>(main.Content);
            Assert.NotNull(main.BackgroundImagePath);
            Assert.Equal(ThemeVariant.Dark, Application.Current!.RequestedThemeVariant);
            Assert.True(Application.Current.TryGetResource("BackgroundBrush", ThemeVariant.Dark, out _));

            var consent = Assert.IsType<TelemetryConsentViewModel>(main.ModalContent);
            // PopModal must not close the consent modal; only answering it does. After a restart,
            // the saved consent keeps the modal from opening again.
            main.PopModal();
            Assert.True(main.IsModalOpen);
            consent.AcceptCommand.Execute(null);
            Assert.False(main.IsModalOpen);

            var (services, restarted) = ClientApp.Restart();
            Assert.False(restarted.IsModalOpen);
            Assert.True(services.Settings.Settings.TelemetryConsent);
        });
    }

    [Fact]
    public void HomeTabsSwitchPageAndTitle()
    {
        ClientApp.Run(() =>
        {
            var (_, main) = ClientApp.StartFresh();
            var home = (HomeViewModel)main.Content!;
            Assert.Equal(["Home.Servers", "Home.Settings", "Home.Credits", "Home.HostServer"], home.Items.Select(i => i.Title));
            Assert.All(home.Items, i => Assert.NotNull(i.Item));
            // The four tabs map by index to these pages, and selecting a tab also sets the home
            // title to that tab's title.
            Type[] pages = [typeof(ServersViewModel), typeof(SettingsViewModel), typeof(CreditsViewModel), typeof(HostServerViewModel)];
            for (var i = 0; i < home.Items.Count; i++)
            {
                home.SelectedListItem = home.Items[i];
                Assert.IsType(pages[i], home.Content);
                Assert.Equal(home.Items[i].Title, home.Title);
            }
        });
    }

    [Fact]
    public void AppearanceAppliesAtOnceAndStays()
    {
        ClientApp.Run(() =>
        {
            var (services, main) = ClientApp.StartFresh();
            var appearance = new AppearanceSettingsViewModel(services);
            // Each of the five themes is applied to the application as soon as SelectedTheme
            // changes, with no save or restart.
            Assert.Equal(5, appearance.Themes.Count);
            foreach (var theme in appearance.Themes)
            {
                appearance.AppearanceSettings.SelectedTheme = theme.Id;
                Assert.Equal(theme.Variant, Application.Current!.RequestedThemeVariant);
            }

            appearance.AppearanceSettings.SelectedTheme = ClientBranding.LightThemeGuid;
            appearance.AppearanceSettings.SelectedBackgroundImage = ClientBranding.NoBackgroundGuid;
            Assert.Equal(ThemeVariant.Light, Application.Current!.RequestedThemeVariant);
            Application.Current.TryGetResource("BackgroundBrush", ThemeVariant.Light, out var brush);
            // The light theme's background brush resolves to #88FFFFFF, and choosing no background
            // image leaves BackgroundImagePath null.
            Assert.Equal(Color.Parse("#88FFFFFF"), ((ISolidColorBrush)brush!).Color);
            Assert.Null(main.BackgroundImagePath);

            // After a restart, the light theme is both saved and applied again.
            var (restarted, _) = ClientApp.Restart();
            Assert.Equal(ClientBranding.LightThemeGuid, restarted.Settings.Settings.AppearanceSettings.SelectedTheme);
            Assert.Equal(ThemeVariant.Light, Application.Current.RequestedThemeVariant);
        });
    }

    [Fact]
    public void CreditsShowVersionsStudioAndContributors()
    {
        ClientApp.Run(() =>
        {
            var credits = new CreditsViewModel();
            // Each version line begins with its assembly name followed by a space.
            Assert.StartsWith("IxveVio.Client ", credits.AppVersion);
            Assert.StartsWith("IxveVio.Core ", credits.CoreVersion);
            Assert.StartsWith("IxveVio.Network ", credits.NetworkVersion);
            Assert.Equal("Zenralin", credits.CurrentStudio.Name);
            Assert.NotEmpty(credits.CurrentStudio.ProjectLinks);
            Assert.All(credits.EmbeddedData, c => Assert.NotEmpty(c.Tags));
        });
    }

    [Fact]
    public void AdvancedResetsCollectsAndCrashesLikeTheProgram()
    {
        ClientApp.Run(() =>
        {
            var (services, main) = ClientApp.StartFresh();
            var advanced = new AdvancedSettingsViewModel(services);
            services.Settings.Settings.AppearanceSettings.SelectedTheme = ClientBranding.DarkPurpleThemeGuid;
            services.Settings.Settings.HideServerAddresses = true;
            // Resetting brings both changed settings back to their defaults and leaves the home
            // page showing.
            advanced.ResetAllSettingsCommand.Execute(null);
            Assert.False(services.Settings.Settings.HideServerAddresses);
            Assert.Equal(ClientBranding.ZenralinThemeGuid, services.Settings.Settings.AppearanceSettings.SelectedTheme);
            Assert.IsType<HomeViewModel>(main.Content);

            // The generation 2 collection count must rise, which shows the command forces a full
            // collection.
            var collections = GC.CollectionCount(2);
            advanced.TriggerGcCommand.Execute(null);
            Assert.True(GC.CollectionCount(2) > collections);

            var crashLogs = CrashLogs.FolderOf(services.Settings.Folder);
            var before = Directory.Exists(crashLogs) ? Directory.GetFiles(crashLogs).Length : 0;
            // The crash is posted to the UI thread, so the exception surfaces from RunJobs.
            // Exactly one new file must appear in the crash-log folder under the settings folder.
            Dispatcher.UIThread.Post(() => advanced.CrashCommand.Execute(null));
            Assert.Throws<InvalidOperationException>(() => Dispatcher.UIThread.RunJobs());
            Assert.Equal(before + 1, Directory.GetFiles(crashLogs).Length);
        });
    }

    [Fact]
    public void EveryViewOpensWithoutErrorsOrRawKeys()
    {
        ClientApp.Run(() =>
        {
            var (services, main) = ClientApp.StartFresh();
            var window = ClientApp.Show(main);
            var server = new ClientServer { Name = "Test", Ip = "127.0.0.1", Port = 9 };
            services.Settings.Settings.Servers.Add(server);
            var session = new IxveVioService(services);
            // One session supplies the pipeline for the entity modal and for the voice page, and
            // it is disposed at the end.
            var entity = new EntityDataViewModel(new IxveVioNetworkEntity { Name = "Bob" }, session.Pipeline);
            var home = (HomeViewModel)main.Content!;
            AssertShown(window, home);
            object[] pages =
            [
                home.Items[0].Content, home.Items[1].Content, home.Items[2].Content, home.Items[3].Content,
                new AddServerViewModel(services), new EditServerViewModel(services, server),
                new SelectedServerViewModel(services, server), new VoiceViewModel(services, session),
                new HostServerConsoleViewModel(services), new AppearanceSettingsViewModel(services),
                new AdvancedSettingsViewModel(services), new InputSettingsViewModel(services),
                new OutputSettingsViewModel(services), new HotKeySettingsViewModel(services)
            ];
            object[] modals =
            [
                new TelemetryConsentViewModel(services), new EntityDataSettingsViewModel(entity),
                new HotKeyCaptureViewModel(services, new HotKeyActionDataViewModel(default, "F9"))
            ];
            // Each page is navigated to and each modal is pushed. Pending jobs run before each
            // check so the view exists when AssertShown looks for it.
            foreach (var page in pages)
            {
                services.Navigation.Navigate(page);
                Dispatcher.UIThread.RunJobs();
                AssertShown(window, page);
            }

            foreach (var modal in modals)
            {
                services.Navigation.PushModal(modal);
                Dispatcher.UIThread.RunJobs();
                AssertShown(window, modal);
            }

            session.Dispose();
        });
    }

    private static void AssertShown(Window window, object viewModel)
    {
        // The view is the first UserControl whose DataContext is this exact view model. If none is
        // found, the test fails and names the view model's type.
        var view = window.GetVisualDescendants().OfType<UserControl>().FirstOrDefault(c => c.DataContext == viewModel);
        Assert.True(view is not null, $"No view for {viewModel.GetType().Name}");
        // The view is added to its own descendants, so errors reported on the view itself count
        // too.
        var controls = view.GetVisualDescendants().Append(view).ToHashSet();
        // ClientApp.Errors is read under a lock on the list. Only errors whose source is one of
        // this view's visuals are reported.
        lock (ClientApp.Errors)
        {
            var errors = ClientApp.Errors.Where(e => e.Source is Visual v && controls.Contains(v)).Select(e => e.Message).ToList();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        foreach (var text in view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text))
            Assert.False(text is not null && Regex.IsMatch(text, @"^[A-Z][A-Za-z]+(\.[A-Z][A-Za-z]+)+$"), $"Raw key {text} in {viewModel.GetType().Name}");
    }
}

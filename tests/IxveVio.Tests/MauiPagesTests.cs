/*
 * Tests the MAUI pages through ExampleHost. Each test deletes the storage file, opens a shell
 * route and drives the page's view model or its entries. It then checks what a new StorageService
 * reads back. TypeAndLeave focuses an entry, sets its text and unfocuses it, and the asserts after
 * each call show the value checked and clamped.
 */
using IxveVio.Maui;
using IxveVio.Maui.Example;
using IxveVio.Maui.Services;
using IxveVio.Maui.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using static IxveVio.Tests.Loopback;
using Mobile = IxveVio.Maui.Views.Mobile;

namespace IxveVio.Tests;

/// <summary>
/// The MAUI pages through the example program's host, which does the platform's part.
/// </summary>
[Collection("Program")]
public class MauiPagesTests
{
    public static ExampleHost StartHost(DeviceIdiom idiom)
    {
        // Removing the storage file makes each host start with no servers and default settings.
        if (File.Exists(StorageService.FilePath)) File.Delete(StorageService.FilePath);
        return new ExampleHost(idiom);
    }

    public static List<T> Find<T>(Page page) => page.GetVisualTreeDescendants().OfType<T>().ToList();

    /// <summary>
    /// Types text into an entry and leaves it, as a user does.
    /// </summary>
    private static void TypeAndLeave(Entry entry, string text)
    {
        ((IView)entry).IsFocused = true;
        entry.Text = text;
        ((IView)entry).IsFocused = false;
    }

    [Fact]
    public async Task ServersAddEditDeleteAndOpen()
    {
        var host = StartHost(DeviceIdiom.Desktop);
        var servers = (ServersViewModel)(await host.OpenAsync("//Servers")).BindingContext;
        Assert.Empty(servers.Servers);

        await servers.GoToAddServerCommand.ExecuteAsync(null);
        var page = Assert.IsType<Mobile.EditServer>(host.Shell.CurrentPage);
        var edit = (EditServerViewModel)page.BindingContext;
        (edit.UnsavedServer.Name, edit.UnsavedServer.IP) = ("Home", "127.0.0.1");
        var port = Find<Entry>(page).Single(e => e.Placeholder == "9050");
        var key = Find<Entry>(page).Single(e => e.Placeholder == "0");
        // The port keeps only its digits and is clamped. "99999" becomes 65535, "12a34" becomes
        // 1234 with its text rewritten, and "abc", which has no digits, becomes 1025.
        TypeAndLeave(port, "99999");
        Assert.Equal(65535, edit.UnsavedServer.Port);
        TypeAndLeave(port, "12a34");
        Assert.Equal((1234, "1234"), (edit.UnsavedServer.Port, port.Text));
        TypeAndLeave(port, "abc");
        Assert.Equal(1025, edit.UnsavedServer.Port);
        TypeAndLeave(port, "9060");
        Assert.Equal(9060, edit.UnsavedServer.Port);
        // The key is a short, so "40000" is capped at 32767. "-5x" keeps only the digit 5 and
        // drops the minus sign.
        TypeAndLeave(key, "40000");
        Assert.Equal(32767, edit.UnsavedServer.Key);
        TypeAndLeave(key, "-5x");
        Assert.Equal(5, edit.UnsavedServer.Key);
        await edit.SaveServerCommand.ExecuteAsync(null);
        // A new StorageService reads the stored file, so this checks what was written rather than
        // what is held in memory.
        var saved = Assert.Single(new StorageService().Servers);
        Assert.Equal(("Home", "127.0.0.1", 9060, (short)5), (saved.Name, saved.IP, saved.Port, saved.Key));

        var server = Assert.Single(servers.Servers);
        await servers.GoToEditServerCommand.ExecuteAsync(server);
        edit = (EditServerViewModel)host.Shell.CurrentPage.BindingContext;
        edit.UnsavedServer.Name = "Renamed";
        // Changing the unsaved copy leaves the listed server's name as it was; the save then
        // writes the new name to storage.
        Assert.Equal("Home", server.Name);
        await edit.SaveServerCommand.ExecuteAsync(null);
        Assert.Equal("Renamed", new StorageService().Servers.Single().Name);

        await servers.GoToServerCommand.ExecuteAsync(server);
        // On the desktop idiom, the server opens in the desktop details page, bound to the same
        // server object.
        Assert.Same(server, Assert.IsType<IxveVio.Maui.Views.Desktop.ServerDetails>(host.Shell.CurrentPage)
            .BindingContext is ServerDetailsViewModel details ? details.Server : null);
        await host.Shell.GoToAsync("..");

        servers.DeleteServerCommand.Execute(server);
        Assert.Empty(new StorageService().Servers);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SettingsEditClampSaveAndTestTheMicrophone(bool phone)
    {
        // The theory runs once per idiom and expects the phone or desktop variant of the settings
        // page.
        var host = StartHost(phone ? DeviceIdiom.Phone : DeviceIdiom.Desktop);
        var page = await host.OpenAsync("//Settings");
        Assert.IsType(phone ? typeof(Mobile.Settings) : typeof(IxveVio.Maui.Views.Desktop.Settings), page);
        var settings = (SettingsViewModel)page.BindingContext;
        Assert.NotEmpty(settings.InputDevices);
        Assert.NotEmpty(settings.OutputDevices);

        var model = settings.Settings;
        (model.ClientSidedPositioning, model.CustomClientProtocol, model.DirectionalAudioEnabled, model.HideAddress) = (true, true, true, true);
        (model.LinearVolume, model.MicrophoneDetectionPercentage, model.SoftLimiterEnabled, model.SoftLimiterGain) = (false, 0.3f, true, 2.5f);
        var entries = Find<Entry>(page);
        var clientPort = entries.Single(e => e.Text == model.ClientPort.ToString());
        var buffer = entries.Single(e => e.Text == model.JitterBufferSize.ToString());
        // For the client port, "80" is raised to the minimum of 1025 and "7x0y00" keeps only its
        // digits, giving 7000. The jitter buffer is capped at 2000, falls back to 80 for text with
        // no digits, and finally takes 120.
        TypeAndLeave(clientPort, "80");
        Assert.Equal(1025, model.ClientPort);
        TypeAndLeave(clientPort, "7x0y00");
        Assert.Equal(7000, model.ClientPort);
        TypeAndLeave(buffer, "5000");
        Assert.Equal(2000, model.JitterBufferSize);
        TypeAndLeave(buffer, "none");
        Assert.Equal(80, model.JitterBufferSize);
        TypeAndLeave(buffer, "120");
        // Raising the page's disappearing event is what saves the settings read back below.
        page.SendDisappearing();

        var read = new StorageService().Settings;
        Assert.Equal((7000, 120, true, true, true, true, false, 0.3f, true, 2.5f),
            (read.ClientPort, read.JitterBufferSize, read.ClientSidedPositioning, read.CustomClientProtocol, read.DirectionalAudioEnabled,
                read.HideAddress, read.LinearVolume, read.MicrophoneDetectionPercentage, read.SoftLimiterEnabled, read.SoftLimiterGain));

        settings.OpenCloseMicrophoneCommand.Execute(null);
        Assert.True(settings.IsRecording);
        var test = settings.MicrophoneTest!;
        // This machine's capture device gives no sound: stop it and feed a tone to the entry point.
        test.Stop();
        test.ProcessCapture(Enumerable.Range(0, 1920).Select(i => 0.5f * MathF.Sin(i / 10f)).ToArray());
        // The detection level should follow the peak of the fed tone, 0.5, to within 0.01.
        await Until(() => Math.Abs(settings.MicrophoneDetection - 0.5f) < 0.01f, "the detection level");
        settings.OpenCloseMicrophoneCommand.Execute(null);
        Assert.False(settings.IsRecording);
    }

    [Fact]
    public async Task CreditsShowTheAppAndOpusVersions()
    {
        var host = StartHost(DeviceIdiom.Phone);
        var texts = Find<Label>(await host.OpenAsync("//Credits")).Select(l => l.Text).ToList();
        Assert.Contains($"App Version: {App.Version}", texts);
        // The codec label is expected to report a libopus version that starts with 1.
        Assert.Contains(texts, t => t?.StartsWith("Codec: libopus 1.") == true);
    }
}

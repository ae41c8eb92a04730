/*
 * Runs the MAUI app through ExampleHost as a scripted tour. It lists the servers, adds an Example
 * server through the edit page and pings it on the details page. Unless the ping reads Offline, it
 * connects, reports the voice page, toggles mute and disconnects. It then deletes the added
 * server, runs a short microphone test on the settings page and prints the credits. Each step
 * casts the current page's BindingContext to its view model, so each navigation command must have
 * finished first.
 */
using IxveVio.Maui.Models;
using IxveVio.Maui.Services;
using IxveVio.Maui.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace IxveVio.Maui.Example;

/// <summary>
/// Builds the MAUI app, opens each page and drives it through its view model, printing what the
/// page shows. Arguments: the server's IP and port (127.0.0.1 9050 by default).
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        var ip = args.Length > 0 ? args[0] : "127.0.0.1";
        // int.Parse throws if the second argument is not a number.
        var port = args.Length > 1 ? int.Parse(args[1]) : 9050;
        // --phone selects the Mobile pages through App.Idiom.
        var host = new ExampleHost(args.Contains("--phone") ? DeviceIdiom.Phone : DeviceIdiom.Desktop);

        var servers = (ServersViewModel)(await host.OpenAsync("//Servers")).BindingContext;
        Console.WriteLine($"Servers: {string.Join(", ", servers.Servers.Select(s => $"{s.Name} {s.IP}:{s.Port}"))}");
        await servers.GoToAddServerCommand.ExecuteAsync(null);
        // Once GoToAddServer has completed, the current page is the edit page.
        var edit = (EditServerViewModel)host.Shell.CurrentPage.BindingContext;
        (edit.UnsavedServer.Name, edit.UnsavedServer.IP, edit.UnsavedServer.Port) = ("Example", ip, port);
        await edit.SaveServerCommand.ExecuteAsync(null);
        Console.WriteLine($"Added: {servers.Servers.Last().Name} {servers.Servers.Last().IP}:{servers.Servers.Last().Port}");

        await servers.GoToServerCommand.ExecuteAsync(servers.Servers.Last());
        var details = (ServerDetailsViewModel)host.Shell.CurrentPage.BindingContext;
        // Awaits the ping started by the constructor, so PingDetails holds its result rather than
        // Pinging...
        await details.Refreshing;
        Console.WriteLine($"Server details:\n{details.PingDetails}");
        if (details.PingDetails != "Offline")
        {
            await details.ConnectCommand.ExecuteAsync(null);
            // Connect only sends StartServiceMSG and navigates, so the join is awaited here
            // through VCService.Connecting.
            await host.Services.GetRequiredService<VCService>().Connecting;
            var voice = (VoiceViewModel)host.Shell.CurrentPage.BindingContext;
            // A fixed pause lets client events reach the page before its state is printed.
            await Task.Delay(500);
            Console.WriteLine($"Voice: {voice.StatusText}; participants: {voice.Participants.Count}; channels: {string.Join(", ", voice.Channels.Select(c => c.Name))}");
            voice.MuteUnmuteCommand.Execute(null);
            await Task.Delay(300);
            Console.WriteLine($"Muted: {voice.IsMuted}");
            await voice.DisconnectCommand.ExecuteAsync(null);
        }

        // Deletes the server added above, which is still the last one in the list.
        servers.DeleteServerCommand.Execute(servers.Servers.Last());
        var settingsPage = await host.OpenAsync("//Settings");
        var settings = (SettingsViewModel)settingsPage.BindingContext;
        Console.WriteLine($"Input devices: {string.Join(", ", settings.InputDevices)}");
        Console.WriteLine($"Output devices: {string.Join(", ", settings.OutputDevices)}");
        settings.OpenCloseMicrophoneCommand.Execute(null);
        await Task.Delay(300);
        Console.WriteLine($"Microphone test: recording {settings.IsRecording}, detection {settings.MicrophoneDetection:P0}");
        settings.OpenCloseMicrophoneCommand.Execute(null);
        settingsPage.SendDisappearing();

        var credits = await host.OpenAsync("//Credits");
        Console.WriteLine($"Credits: App Version {App.Version}, Codec {App.OpusVersion} ({credits.Title})");
    }
}

/*
 * Starts the desktop client: crash logging for unhandled exceptions, the desktop hotkey service,
 * Speex preprocessors when the native library loads, then the Avalonia app. The hotkey service
 * must be set on App before the app starts, because App reads it when the framework finishes
 * initializing.
 */
using System.Runtime.InteropServices;
using Avalonia;
using IxveVio.Client.Services;
using IxveVio.Core.Models;

namespace IxveVio.Client.Desktop;

/// <summary>
/// The desktop start: the Avalonia app with the classic desktop lifetime and the desktop hotkeys.
/// </summary>
public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // Uses the default folder because no SettingsService instance exists yet; App creates one
        // only later.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            CrashLogs.Write(SettingsService.DefaultFolder, (Exception)e.ExceptionObject);
        App.HotKeyService = new HotKeyService();
        RegisterSpeex();
        // Returns the desktop lifetime's exit code as the process exit code.
        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    /// <summary>
    /// Offers Speex's preprocessors where the system has libspeexdsp.
    /// </summary>
    public static void RegisterSpeex()
    {
        // When the library cannot be loaded, no Speex option is registered, so each list keeps
        // only None.
        if (!NativeLibrary.TryLoad(Speex.Library, out _)) return;
        // Each factory makes a fresh native state per session. The denoiser and the gain
        // controller are the same preprocessor with a different feature switched on.
        Preprocessors.Register(Preprocessors.Denoisers, new DeviceMethod("Settings.Input.SpeexDenoiser", "SpeexDenoiser"),
            () => new Speex.Preprocessor(true, false));
        Preprocessors.Register(Preprocessors.AutomaticGainControllers, new DeviceMethod("Settings.Input.SpeexAgc", "SpeexAgc"),
            () => new Speex.Preprocessor(false, true));
        Preprocessors.Register(Preprocessors.EchoCancelers, new DeviceMethod("Settings.Input.SpeexEcho", "SpeexEcho"),
            () => new Speex.EchoCanceller());
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont();
}

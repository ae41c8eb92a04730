extern alias Desktop;
using Avalonia.Input;
using Avalonia.Headless;
using Avalonia.Threading;
using IxveVio.Client.Models;
using IxveVio.Client.Models.Settings;
using IxveVio.Client.Services;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Modals;
using IxveVio.Client.ViewModels.Settings;
using IxveVio.Network.Audio;
using IxveVio.Network.Clients;
using static IxveVio.Tests.Loopback;
using DesktopProgram = Desktop::IxveVio.Client.Desktop.Program;

namespace IxveVio.Tests;

[Collection("Program")]
public class ClientAudioTests
{
    /// <summary>
    /// Lazy runs the registration at most once per process, however many tests read Speex.Value.
    /// </summary>
    private static readonly Lazy<bool> Speex = new(() =>
    {
        DesktopProgram.RegisterSpeex();
        return true;
    });

    /// <summary>
    /// A sine of FrameSize * frames samples whose peak is about the amplitude; Tone(2, 0.25f), for
    /// example, peaks near 0.25.
    /// </summary>
    private static float[] Tone(int frames, float amplitude)
        => Enumerable.Range(0, VoicePipeline.FrameSize * frames).Select(i => amplitude * MathF.Sin(i / 10f)).ToArray();

    private static async Task<VoiceViewModel> Session(AppServices services, Loopback loop)
    {
        services.Navigation.Open(new VoiceStartNavigationData("127.0.0.1", loop.Port));
        var voice = (VoiceViewModel)services.Navigation.Current!;
        await Until(() => voice.StatusTitle == "Voice.Status.Connected", "the session");
        return voice;
    }

    [Fact]
    public void InputSettingsAreSavedAndUsedByTheVoicePath()
    {
        // Registered before the selector is built, since its Speex entries are asserted below.
        _ = Speex.Value;
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback();
            var (services, main) = ClientApp.StartFresh();
            var home = main.Content;
            var input = new InputSettingsViewModel(services);
            services.Navigation.Navigate(input);
            var selector = input.DeviceSelectorViewModel;
            Assert.NotEmpty(selector.InputDevices);
            Assert.Equal(["None", "SpeexDenoiser"], selector.Denoisers.Select(d => d.DenoiserId));
            Assert.Equal(["None", "SpeexAgc"], selector.AutomaticGainControllers.Select(d => d.DenoiserId));
            Assert.Equal(["None", "SpeexEcho"], selector.EchoCancelers.Select(d => d.DenoiserId));
            selector.SelectedInputDevice = selector.InputDevices[0].product;
            (selector.InputVolume, selector.MicrophoneSensitivity) = (1.5f, 0.2f);
            (selector.SelectedDenoiser, selector.SelectedAutomaticGainController, selector.SelectedEchoCanceler) =
                ("SpeexDenoiser", "SpeexAgc", "SpeexEcho");
            (selector.DisableHardwarePreprocessors, selector.PushToTalk, selector.PlayPttCue) = (true, true, true);

            // Restart reloads the settings, so these values come back from what was saved, not
            // from the live objects.
            var saved = ClientApp.Restart().Services.Settings.Settings.AudioSettings;
            Assert.Equal((selector.InputDevices[0].product, 1.5f, 0.2f, "SpeexDenoiser", "SpeexAgc", "SpeexEcho", true, true, true),
                (saved.InputDevice, saved.InputVolume, saved.MicrophoneSensitivity, saved.Denoiser, saved.AutomaticGainController,
                    saved.EchoCanceler, saved.DisableHardwarePreprocessors, saved.PushToTalk, saved.PlayPttCue));

            input.CloseSettingsCommand.Execute(null);
            Assert.Same(home, main.Content);

            var voice = await Session(services, loop);
            var session = voice.Session;
            Assert.Equal((1.5f, 0.2f, true, true, true), (session.VoiceSettings.InputVolume, session.VoiceSettings.Sensitivity,
                session.VoiceSettings.PushToTalk, session.VoiceSettings.PlayPushToTalkCue, session.VoiceSettings.DisableHardwarePreprocessors));
            // One preprocessor each for the denoiser, gain controller and echo canceler chosen
            // above.
            Assert.Equal(3, session.Pipeline.Preprocessors.Count);
            voice.DisconnectCommand.Execute(null);
        });
    }

    [Fact]
    public void SpeexDenoiserLowersNoiseAndThePushToTalkCuePlays()
    {
        _ = Speex.Value;
        var random = new Random(1);
        // Seed 1 gives the same noise every run, uniform within ±0.1.
        var noise = Enumerable.Range(0, VoicePipeline.FrameSize).Select(_ => (float)(random.NextDouble() - 0.5) * 0.2f).ToArray();
        float LevelAfter(IVoicePreprocessor? preprocessor)
        {
            using var client = new IxveVioNetworkClient();
            using var pipeline = new VoicePipeline(client, new VoiceSettings());
            if (preprocessor is not null) pipeline.Preprocessors.Add(preprocessor);
            // The same frame is fed 100 times, and the level is read after the last.
            for (var i = 0; i < 100; i++) pipeline.ProcessCapture(noise);
            return pipeline.InputLevel;
        }

        var audio = new AudioSettings { Denoiser = "SpeexDenoiser" };
        // The denoiser must at least halve the input level.
        Assert.True(LevelAfter(Preprocessors.Create(audio).Single()) < LevelAfter(null) / 2);

        using var cueClient = new IxveVioNetworkClient();
        using var cue = new VoicePipeline(cueClient, new VoiceSettings { PushToTalk = true, PlayPushToTalkCue = true });
        var mix = new float[VoicePipeline.FrameSize];
        cue.MixFrame(mix);
        // With push-to-talk on but not held, the cue adds nothing.
        Assert.Equal(0f, mix.Max());
        cue.PushToTalkHeld = true;
        cue.MixFrame(mix);
        Assert.True(mix.Max() > 0.1f);
    }

    [Fact]
    public void MicrophoneTestFollowsTheInput()
    {
        ClientApp.Run(async () =>
        {
            var (services, _) = ClientApp.StartFresh();
            services.Settings.Settings.AudioSettings.InputVolume = 2f;
            services.Settings.Settings.AudioSettings.MicrophoneSensitivity = 0.3f;
            var input = new InputSettingsViewModel(services);
            input.ToggleMicrophoneTestCommand.Execute(null);
            Assert.True(input.IsMicTesting);
            var test = input.MicrophoneTest!;
            // This machine's capture device only gives zeros as fast as it can: stop it and feed a
            // tone to the same entry point.
            test.Stop();
            // Level 0.5 is the 0.25 peak times the input volume 2, above the 0.3 sensitivity, so
            // voice is detected.
            test.ProcessCapture(Tone(2, 0.25f));
            await Until(() => input.IsDetectingVoice && Math.Abs(input.VoiceLevel - 0.5f) < 0.01f, "the level");
            // At 0.1 the level is 0.2, under the 0.3 sensitivity, so detection stops.
            test.ProcessCapture(Tone(2, 0.1f));
            await Until(() => !input.IsDetectingVoice && input.VoiceLevel < 0.21f, "the quiet level");
            input.ToggleMicrophoneTestCommand.Execute(null);
            Assert.False(input.IsMicTesting);
            Assert.Null(input.MicrophoneTest);
        });
    }

    [Fact]
    public void OutputSettingsAreSavedAppliedAndTested()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback();
            var (services, _) = ClientApp.StartFresh();
            var output = new OutputSettingsViewModel(services);
            var audio = output.AudioSettings;
            Assert.NotEmpty(audio.OutputDevices);
            Assert.Equal([EAudioClipper.None, EAudioClipper.Hard, EAudioClipper.Soft], audio.AudioClippers.Select(c => c.Id));
            (audio.OutputDevice, audio.OutputVolume, audio.AudioClipper) = (audio.OutputDevices[0].Value, 1.5f, EAudioClipper.Soft);
            var saved = ClientApp.Restart().Services.Settings.Settings.AudioSettings;
            Assert.Equal((audio.OutputDevices[0].Value, 1.5f, EAudioClipper.Soft), (saved.OutputDevice, saved.OutputVolume, saved.AudioClipper));

            var voice = await Session(services, loop);
            audio.OutputVolume = 0.5f;
            audio.AudioClipper = EAudioClipper.None;
            // Changes made during the session reach its VoiceSettings at once.
            Assert.Equal((0.5f, EAudioClipper.None), (voice.Session.VoiceSettings.OutputVolume, voice.Session.VoiceSettings.Clipper));
            voice.DisconnectCommand.Execute(null);

            var playing = output.TestOutputCommand.ExecuteAsync(null);
            // IsPlaying is already true when the command hands back its task, before the sound
            // ends.
            Assert.True(output.IsPlaying);
            await playing;
            Assert.False(output.IsPlaying);
            Assert.True(output.PlayedSamples > 0);
        });
    }

    [Fact]
    public void HotKeysAreCapturedSavedAndActDuringASession()
    {
        ClientApp.Run(async () =>
        {
            using var loop = new Loopback();
            var (services, main) = ClientApp.StartFresh();
            var window = ClientApp.Show(main);
            services.HotKeys.Target = window;
            services.HotKeys.Initialize();
            // A fresh start shows the telemetry consent modal; closing it lets the check below see
            // that capture closed the only modal.
            services.Navigation.CloseModal();
            var hotKeys = new HotKeySettingsViewModel(services);
            Assert.Equal([HotKeyAction.Mute, HotKeyAction.Deafen, HotKeyAction.PushToTalk], hotKeys.HotKeyActions.Select(h => h.Action));
            Assert.All(hotKeys.HotKeyActions, h => Assert.Equal("Not set", h.Keybind));

            hotKeys.SetHotKeyCommand.Execute(hotKeys.HotKeyActions[0]);
            Assert.IsType<HotKeyCaptureViewModel>(main.ModalContent);
            window.KeyPress(Key.F9, RawInputModifiers.None, PhysicalKey.F9, null);
            Assert.Equal("F9", hotKeys.HotKeyActions[0].Keybind);
            Assert.False(main.IsModalOpen);
            // Index 2 is PushToTalk, by the order asserted above.
            hotKeys.SetHotKeyCommand.Execute(hotKeys.HotKeyActions[2]);
            window.KeyPress(Key.F10, RawInputModifiers.None, PhysicalKey.F10, null);
            Assert.Equal("F9", ClientApp.Restart().Services.Settings.Settings.HotKeys[HotKeyAction.Mute]);

            services.Settings.Settings.AudioSettings.PushToTalk = true;
            var voice = await Session(services, loop);
            window.KeyPress(Key.F9, RawInputModifiers.None, PhysicalKey.F9, null);
            Assert.True(voice.Session.Client.Muted);
            window.KeyPress(Key.F10, RawInputModifiers.None, PhysicalKey.F10, null);
            Assert.True(voice.Session.Pipeline.PushToTalkHeld);
            window.KeyRelease(Key.F10, RawInputModifiers.None, PhysicalKey.F10, null);
            Assert.False(voice.Session.Pipeline.PushToTalkHeld);
            voice.DisconnectCommand.Execute(null);
        });
    }
}

using OpusSharp.Core;

namespace IxveVio.Maui;

public partial class App : Application
{
    public static readonly string Version = typeof(App).Assembly.GetName().Version!.ToString(3);
    public static readonly string OpusVersion = OpusInfo.Version();
    private static DeviceIdiom? _idiom;

    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The device's idiom: a phone gets the Mobile pages, anything else the Desktop ones. A host
    /// without a platform sets it.
    /// </summary>
    public static DeviceIdiom Idiom
    {
        get => _idiom ??= DeviceInfo.Current.Idiom;
        set => _idiom = value;
    }

    protected override Window CreateWindow(IActivationState? activationState)
        => new(new AppShell(Idiom == DeviceIdiom.Phone));
}

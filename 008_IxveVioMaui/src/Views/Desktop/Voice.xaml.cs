using IxveVio.Maui.ViewModels;

namespace IxveVio.Maui.Views.Desktop;

public partial class Voice : ContentPage
{
    public Voice()
    {
        // The XAML creates the VoiceViewModel binding context during this call.
        InitializeComponent();
    }
}

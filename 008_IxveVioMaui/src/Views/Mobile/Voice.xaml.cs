using Microsoft.Maui.Controls;

namespace IxveVio.Maui.Views.Mobile;

public partial class Voice : ContentPage
{
    /// <summary>
    /// Code-behind only builds the page; the view model comes from the XAML.
    /// </summary>
    public Voice()
    {
        // Builds the XAML tree, including the VoiceViewModel binding context.
        InitializeComponent();
    }
}

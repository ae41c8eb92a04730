/*
 * Code-behind for a MAUI page whose content is defined in XAML.
 */
namespace IxveVio.Maui.Views.Desktop;

public partial class Servers : ContentPage
{
    public Servers()
    {
        // Builds the XAML-declared controls; they can't be used before this runs.
        InitializeComponent();
    }
}

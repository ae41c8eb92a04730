/*
 * MAUI page whose constructor builds its controls from the paired XAML markup.
 */
namespace IxveVio.Maui.Views.Mobile;

public partial class ServerDetails : ContentPage
{
    public ServerDetails()
    {
        // Must run before any element named in the XAML is accessed.
        InitializeComponent();
    }
}

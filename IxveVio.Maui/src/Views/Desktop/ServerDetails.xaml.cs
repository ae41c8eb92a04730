/*
 * Code-behind for a XAML content page whose constructor only loads the page's markup.
 */
namespace IxveVio.Maui.Views.Desktop;

public partial class ServerDetails : ContentPage
{
    public ServerDetails()
    {
        InitializeComponent();
    }
}

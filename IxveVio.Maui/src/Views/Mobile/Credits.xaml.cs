/*
 * A MAUI content page whose constructor only builds its XAML-defined layout.
 */
namespace IxveVio.Maui.Views.Mobile;

public partial class Credits : ContentPage
{
    public Credits()
    {
        InitializeComponent();
    }
}

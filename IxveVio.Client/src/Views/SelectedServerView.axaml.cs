using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Views;

public partial class SelectedServerView : UserControl
{
    public SelectedServerView()
    {
        InitializeComponent(true);
    }
}

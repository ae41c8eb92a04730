using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Views;

public partial class AddServerView : UserControl
{
    public AddServerView()
    {
        // Loads the paired AXAML; its controls and bindings exist only after this call.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}

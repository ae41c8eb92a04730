using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace IxveVio.Client.Views;

public partial class EditServerView : UserControl
{
    public EditServerView()
    {
        // Loads the AXAML layout and bindings; without it the view renders empty.
        InitializeComponent();
    }
}

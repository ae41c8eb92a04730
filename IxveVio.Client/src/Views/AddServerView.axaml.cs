/*
 * Code-behind for an Avalonia user control whose layout is defined in XAML.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views;

public partial class AddServerView : UserControl
{
    public AddServerView()
    {
        // Builds the controls declared in the matching XAML markup.
        InitializeComponent();
    }
}

/*
 * Avalonia user control whose layout is defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views;

public partial class EditServerView : UserControl
{
    public EditServerView()
    {
        // Builds the control tree from the XAML before the control is used.
        InitializeComponent();
    }
}

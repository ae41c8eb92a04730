/*
 * Avalonia user control whose constructor only loads its layout from the paired XAML.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views;

public partial class SelectedServerView : UserControl
{
    public SelectedServerView()
    {
        InitializeComponent();
    }
}

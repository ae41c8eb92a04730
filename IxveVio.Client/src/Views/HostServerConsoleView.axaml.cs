/*
 * Avalonia user control whose only code-behind step, InitializeComponent, builds the
 * markup-defined layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views;

public partial class HostServerConsoleView : UserControl
{
    public HostServerConsoleView()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for the servers view; InitializeComponent loads its XAML layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Home;

public partial class ServersView : UserControl
{
    public ServersView()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for the settings view; InitializeComponent loads its XAML layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Home;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}

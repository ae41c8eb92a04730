/*
 * Code-behind for an Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Settings;

public partial class HotKeySettingsView : UserControl
{
    public HotKeySettingsView()
    {
        InitializeComponent();
    }
}

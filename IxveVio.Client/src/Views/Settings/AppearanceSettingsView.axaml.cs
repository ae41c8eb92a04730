/*
 * Avalonia user control code-behind whose constructor just loads its markup layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Settings;

public partial class AppearanceSettingsView : UserControl
{
    public AppearanceSettingsView()
    {
        InitializeComponent();
    }
}

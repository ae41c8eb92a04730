/*
 * Avalonia user control whose constructor loads the layout defined in its markup.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Settings;

public partial class AdvancedSettingsView : UserControl
{
    public AdvancedSettingsView()
    {
        InitializeComponent();
    }
}

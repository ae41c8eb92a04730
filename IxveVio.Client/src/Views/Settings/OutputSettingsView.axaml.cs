/*
 * Avalonia user control whose constructor loads the layout defined in its paired markup.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Settings;

public partial class OutputSettingsView : UserControl
{
    public OutputSettingsView()
    {
        InitializeComponent();
    }
}

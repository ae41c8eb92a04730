/*
 * Avalonia user control whose constructor only loads its XAML-declared layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Settings;

public partial class InputSettingsView : UserControl
{
    public InputSettingsView()
    {
        InitializeComponent();
    }
}

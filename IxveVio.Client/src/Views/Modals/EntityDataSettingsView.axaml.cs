/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Modals;

public partial class EntityDataSettingsView : UserControl
{
    public EntityDataSettingsView()
    {
        InitializeComponent();
    }
}

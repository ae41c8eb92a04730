/*
 * Avalonia user control whose constructor loads its layout from the matching .axaml markup.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Home;

public partial class HostServerView : UserControl
{
    public HostServerView()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for the hotkey capture modal; InitializeComponent loads its XAML.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Modals;

public partial class HotKeyCaptureView : UserControl
{
    public HotKeyCaptureView()
    {
        InitializeComponent();
    }
}

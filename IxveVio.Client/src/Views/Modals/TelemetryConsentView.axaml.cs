/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views.Modals;

public partial class TelemetryConsentView : UserControl
{
    public TelemetryConsentView()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}

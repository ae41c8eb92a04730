/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views
{
    public partial class VoiceView : UserControl
    {
        public VoiceView() {
            // Builds the child controls from markup before anything can use them.
            InitializeComponent();
        }
    }
}

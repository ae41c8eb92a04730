using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Views.Modals;

public partial class EntityDataSettingsView : UserControl
{
    public EntityDataSettingsView()
    {
        // Builds the controls from the paired XAML; without it the panel stays empty.
        InitializeComponent();
    }
}

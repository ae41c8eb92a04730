using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace IxveVio.Client.Views;

public class SelectedServerView : UserControl
{
    public SelectedServerView()
    {
        InitializeComponent(true);
    }

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control without content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}

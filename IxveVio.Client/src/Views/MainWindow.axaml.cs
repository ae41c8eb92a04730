/*
 * Application window whose constructor only loads the layout declared in its XAML.
 */
using Avalonia.Controls;

namespace IxveVio.Client.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}

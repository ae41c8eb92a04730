/*
 * Hosts the main user control: once loaded, it asks the host's insets manager, where one exists,
 * for edge-to-edge display with visible system bars, and it pops the view model's modal when the
 * modal's backdrop border is pressed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using IxveVio.Client.ViewModels;

namespace IxveVio.Client.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel?.InsetsManager == null)
            return;
        topLevel.InsetsManager.DisplayEdgeToEdgePreference = true;
        topLevel.InsetsManager.IsSystemBarVisible = true;
    }

    private void ModalBackgroundOnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        var mainViewModel = (MainViewModel?)DataContext;
        if (mainViewModel == null)
            return;

        // A press while the pointer is over the border's child content keeps the modal open.
        if (sender is not Border border || (border.Child as InputElement)?.IsPointerOver == true)
            return;

        mainViewModel.PopModal();
    }
}

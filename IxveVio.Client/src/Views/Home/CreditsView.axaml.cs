/*
 * Code-behind for a credits view that, once loaded, hides four card borders shifted 16 pixels
 * down, then reveals them in order.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace IxveVio.Client.Views.Home;

public partial class CreditsView : UserControl {
    public CreditsView() {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e) {
        Border[] cards = [CyvanexCard, ZenralinCard, InfoCard, AttributionsCard];
        foreach (var card in cards) {
            card.Opacity = 0;
            card.RenderTransform = new TranslateTransform(0, 16);
        }

        for (var i = 0; i < cards.Length; i++) {
            // Waits grow with each card, so reveals land at about 0, 70, 210 and 420 ms.
            await Task.Delay(70 * i);
            cards[i].Opacity = 1;
            cards[i].RenderTransform = new TranslateTransform(0, 0);
        }
    }
}

/*
 * Builds the voice call page for the mobile layout and ties it to the client held by the app's
 * VCService. The constructor takes that client and subscribes to its disconnect event. It also
 * registers a code-built participant row template before the markup loads. When the server
 * disconnects, a notice is shown on the UI thread and the view model's disconnect command runs.
 * Each participant row shows the name, mute and deafen indicators, and a volume button that passes
 * the participant to the view model's ShowVolumeCommand.
 */
#pragma warning disable XLOC0006 // Resource is not localized
using Microsoft.Maui.Controls.Shapes;
using SimpleToolkit.Core;
using IxveVio.Core.Network;
using IxveVio.Maui.Models;
using IxveVio.Maui.ViewModels;
using IxveVio.Maui.Services;
using IxveVio.Network.Clients;

namespace IxveVio.Maui.Views.Mobile;

public partial class Voice
{
    /// <summary>
    /// Set once in the constructor; the constructor throws if it cannot be found, so it is non-null
    /// after construction.
    /// </summary>
    private readonly IxveVioNetworkClient? VCClient;

    public Voice()
    {
        // Null if there is no current application, VCService is not registered, or the service has
        // no client.
        VCClient = IPlatformApplication.Current?.Services.GetService<VCService>()?.VCClient;
        if (VCClient == null)
            throw new NullReferenceException("VCClient is null!");
        VCClient.Disconnected += Client_Disconnected;

        // Added before InitializeComponent so the template already exists under this key when the
        // markup is loaded.
        Resources.Add("ParticipantsTemplate", new DataTemplate(CreateParticipantView));
        InitializeComponent();
    }

    /// <summary>
    /// Ends the session and leaves the page.
    /// </summary>
    private void Exit() => (BindingContext as VoiceViewModel)?.DisconnectCommand.Execute(null);

    /// <summary>
    /// Hops to the main thread because the page is shown from there. The notice is awaited before
    /// Exit, so the session ends only after the sheet is dismissed.
    /// </summary>
    private void Client_Disconnected(object? sender, Context.DisconnectedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await DisplayActionSheet("The server ended the connection.", null, null);
            Exit();
        });
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        // Keeps the leave button a fixed share of the page width, e.g. width 360 gives 80.
        leaveButton.WidthRequest = width / 4.5d;
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// Does nothing unless the page has a VoiceViewModel, the sender is a ContentButton, and its
    /// parameter is a ParticipantModel whose Participant is set.
    /// </summary>
    private void ShowVolumePopup(object? sender, object e)
    {
        if (BindingContext is not VoiceViewModel viewModel || sender is not ContentButton contentButton ||
            contentButton.CommandParameter is not ParticipantModel { Participant: not null } model) return;
        viewModel.ShowVolumeCommand.Execute(model);
    }

    /// <summary>
    /// Called once for each participant item. Every view built here binds relative to that item's
    /// ParticipantModel.
    /// </summary>
    private View CreateParticipantView()
    {
        // While IsSpeaking is true, the row border gets a translucent green stroke; otherwise the
        // border's default stroke is used.
        var speakingTrigger = new DataTrigger(typeof(Border)) { Binding = new Binding("IsSpeaking"), Value = "True" };
        speakingTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#3F11FF11")) });
        var participantStyle = new Style(typeof(Border));
        participantStyle.Triggers.Add(speakingTrigger);

        var participantBorder = new Border
        {
            HorizontalOptions = LayoutOptions.Fill,
            StrokeThickness = 2.5,
            VerticalOptions = LayoutOptions.StartAndExpand,
            Style = participantStyle
        };

        // One star column takes the name, and three fixed 38-unit columns hold the mute, deafen
        // and volume controls.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(38)),
                new ColumnDefinition(new GridLength(38)),
                new ColumnDefinition(new GridLength(38))
            }
        };

        var nameLabel = new Label
        {
            Margin = new Thickness(5),
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(nameLabel, 0);
        nameLabel.SetBinding(Label.TextProperty, "Participant.Name");
        grid.Children.Add(nameLabel);

        var mutedIcon = new Icon { HorizontalOptions = LayoutOptions.End, Source = ImageSource.FromFile("microphone_off.png") };
        Grid.SetColumn(mutedIcon, 1);
        mutedIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
        mutedIcon.Style = CreateVisibilityStyle("IsMuted");
        grid.Children.Add(mutedIcon);

        var deafenedIcon = new Icon { HorizontalOptions = LayoutOptions.End, Source = ImageSource.FromFile("headphones_off.png") };
        Grid.SetColumn(deafenedIcon, 2);
        deafenedIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);
        deafenedIcon.Style = CreateVisibilityStyle("IsDeafened");
        grid.Children.Add(deafenedIcon);

        var volumeIcon = new Icon { Source = ImageSource.FromFile("volume_high.png") };
        volumeIcon.SetAppThemeColor(Icon.TintColorProperty, Colors.Black, Colors.White);

        var volumeBorder = new Border
        {
            StyleId = "volumeBorder",
            Padding = new Thickness(2),
            Background = new SolidColorBrush(Color.FromArgb("#2FFFFFFF")),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5.5) },
            Content = volumeIcon
        };

        var volumeButton = new ContentButton { Content = volumeBorder };
        volumeButton.Clicked += ShowVolumePopup;
        Grid.SetColumn(volumeButton, 3);
        // The row's BindingContext is the participant, so the command is reached through the page
        // itself (source: this) to get the page's view model.
        volumeButton.SetBinding(ContentButton.CommandProperty, new Binding("BindingContext.ShowVolumeCommand", source: this));
        // Binding to "." passes the whole ParticipantModel of this row as the command parameter.
        volumeButton.SetBinding(ContentButton.CommandParameterProperty, new Binding("."));

        // The Pressed and PointerOver setters change the inner volumeBorder's background, found by
        // name, instead of the button's own background.
        var pressedState = new VisualState { Name = "Pressed" };
        pressedState.Setters.Add(new Setter
        {
            TargetName = "volumeBorder",
            Property = VisualElement.BackgroundProperty,
            Value = ThemeResource("PrimaryButtonPressedDark", "PrimaryButtonPressedLight")
        });
        var pointerOverState = new VisualState { Name = "PointerOver" };
        pointerOverState.Setters.Add(new Setter
        {
            TargetName = "volumeBorder",
            Property = VisualElement.BackgroundProperty,
            Value = ThemeResource("PrimaryButtonHoverDark", "PrimaryButtonHoverLight")
        });
        var stateGroup = new VisualStateGroup();
        stateGroup.States.Add(new VisualState { Name = "Normal" });
        stateGroup.States.Add(pressedState);
        stateGroup.States.Add(pointerOverState);
        VisualStateManager.SetVisualStateGroups(volumeButton, new VisualStateGroupList { stateGroup });
        grid.Children.Add(volumeButton);

        participantBorder.Content = grid;

        // Each row gets its own name scope holding volumeBorder. That lets the visual state
        // setters' TargetName resolve, and keeps rows from clashing over the same name.
        var nameScope = new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(participantBorder, nameScope);
        ((Microsoft.Maui.Controls.Internals.INameScope)nameScope).RegisterName("volumeBorder", volumeBorder);

        return participantBorder;
    }

    /// <summary>
    /// Pairs a true trigger with a false trigger so the icon's visibility follows the bound flag
    /// both ways.
    /// </summary>
    private static Style CreateVisibilityStyle(string path)
    {
        var visibleTrigger = new DataTrigger(typeof(Icon)) { Binding = new Binding(path), Value = "True" };
        visibleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
        var hiddenTrigger = new DataTrigger(typeof(Icon)) { Binding = new Binding(path), Value = "False" };
        hiddenTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });

        var style = new Style(typeof(Icon));
        style.Triggers.Add(visibleTrigger);
        style.Triggers.Add(hiddenTrigger);
        return style;
    }

    /// <summary>
    /// Returns the resource named by the second argument when the app theme is Dark and by the
    /// first otherwise. Returns null if there is no current application or the key is missing.
    /// </summary>
    private static object? ThemeResource(string lightKey, string darkKey)
    {
        var key = Application.Current?.RequestedTheme == AppTheme.Dark ? darkKey : lightKey;
        return Application.Current?.Resources.TryGetValue(key, out var value) == true ? value : null;
    }
}

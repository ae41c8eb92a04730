/*
 * Code-behind for a mobile settings page that corrects two numeric entries when they lose focus
 * and saves settings when the page is left. Port values are clamped to 1025–65535 and jitter
 * buffer sizes to 40–2000, written to the view model's Settings.
 */
using System.Diagnostics.CodeAnalysis;
using IxveVio.Maui.ViewModels;

namespace IxveVio.Maui.Views.Mobile;

[SuppressMessage("Maintainability", "CA1515:Consider making public types internal",
    Justification = "Accessibility required for ContentPage to my understanding")]
public partial class Settings
{
    private readonly SettingsViewModel viewModel;

    public Settings()
    {
        InitializeComponent();
        // The view model is taken from the binding context after InitializeComponent, so it must
        // already be a SettingsViewModel by then.
        viewModel = (SettingsViewModel)BindingContext;
    }
    
    private void ClientEntryUnfocused(object? sender, FocusEventArgs e)
    {
        if (sender is not Entry entry) return;
        if (!int.TryParse(entry.Text, out var port))
        {
            // Retries with digits only: "80a80" becomes 8080, is kept and written back to the
            // entry; no digits, or too many for int, fall through to 1025.
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out port))
            {
                var newPort = Math.Clamp(port, 1025, 65535);
                viewModel.Settings.ClientPort = newPort;
                entry.Text = newPort.ToString();
                return;
            }

            viewModel.Settings.ClientPort = 1025;
        }
        else
        {
            // A parsed value already in range is left unchanged.
            if (port <= 65535 && port >= 1025) return;
            viewModel.Settings.ClientPort = Math.Clamp(port, 1025, 65535);
        }
    }

    private void BufferEntryUnfocused(object? sender, FocusEventArgs e)
    {
        if (sender is not Entry entry) return;
        if (!int.TryParse(entry.Text, out var size))
        {
            // "1.5k" keeps digits "15", which clamps up to 40.
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out size))
            {
                var newSize = Math.Clamp(size, 40, 2000);
                viewModel.Settings.JitterBufferSize = newSize;
                entry.Text = newSize.ToString();
                return;
            }

            // Unusable text resets the buffer size to 80.
            viewModel.Settings.JitterBufferSize = 80;
        }
        else
        {
            if (size <= 2000 && size >= 40) return;
            viewModel.Settings.JitterBufferSize = Math.Clamp(size, 40, 2000);
        }
    }

    protected override void OnDisappearing()
    {
        // Saving runs each time the page disappears, after any unfocus corrections.
        viewModel.SaveSettingsCommand.Execute(this);
        base.OnDisappearing();
    }
}

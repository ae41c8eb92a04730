/*
 * Code-behind for a desktop settings page that checks two numeric entries when they lose focus and
 * saves the settings when the page disappears. The view model comes from the XAML binding context,
 * and both handlers write the checked values into its shared Settings object.
 */
using IxveVio.Maui.ViewModels;

namespace IxveVio.Maui.Views.Desktop;

public partial class Settings
{
    private readonly SettingsViewModel viewModel;
    public Settings()
    {
        InitializeComponent();
        
        // The BindingContext set up by InitializeComponent must be a SettingsViewModel, or this
        // cast throws.
        viewModel = (SettingsViewModel)BindingContext;
    }

    private void ClientEntryUnfocused(object? sender, FocusEventArgs e)
    {
        if (sender is not Entry entry) return;
        if (int.TryParse(entry.Text, out var num))
        {
            // Values that parse and are already in range are left untouched; out-of-range ones are
            // clamped, so 70000 becomes 65535.
            if (num > 65535 || num < 1025)
            {
                viewModel.Settings.ClientPort = Math.Clamp(num, 1025, 65535);
            }
        }
        else
        {
            // Non-numeric text keeps only its digits, so "80a80" becomes 8080; text with no digits
            // falls back to 1025.
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out var n))
            {
                var p = Math.Clamp(n, 1025, 65535);
                viewModel.Settings.ClientPort = p;
                entry.Text = p.ToString();
            }
            else
                viewModel.Settings.ClientPort = 1025;
        }
    }

    private void BufferEntryUnfocused(object? sender, FocusEventArgs e)
    {
        if (sender is not Entry entry) return;
        if (int.TryParse(entry.Text, out var num))
        {
            if (num > 2000 || num < 40)
            {
                viewModel.Settings.JitterBufferSize = Math.Clamp(num, 40, 2000);
            }
        }
        else
        {
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out var n))
            {
                var p = Math.Clamp(n, 40, 2000);
                viewModel.Settings.JitterBufferSize = p;
                entry.Text = p.ToString();
            }
            else
                viewModel.Settings.JitterBufferSize = 80;
        }
    }

    protected override void OnDisappearing()
    {
        // Saves the settings each time the page goes away.
        viewModel.SaveSettingsCommand.Execute(this);
        base.OnDisappearing();
    }
}

/*
 * Normalises the typed port and key on the edit-server page when each field loses focus, writing
 * the result into the view model's unsaved server. Each handler tries a plain parse, then a
 * digits-only parse, then falls back to a default.
 */
namespace IxveVio.Maui.Views.Mobile;

public partial class EditServer : ContentPage
{
    private ViewModels.EditServerViewModel viewModel;
    
    public EditServer()
    {
        InitializeComponent();
        // The cast throws if the page's context is another type.
        viewModel = (ViewModels.EditServerViewModel)BindingContext;
    }
    
    private void PortEntryUnfocused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            if(int.TryParse(entry.Text, out var port))
            {
                // In-range ports are not written here; only out-of-range ones are, so 80 becomes
                // 1025.
                if (port is > 65535 or < 1025)
                {
                    port = Math.Clamp(port, 1025, 65535);
                    viewModel.UnsavedServer.Port = port;
                }
                return;
            }

            // Non-digits are stripped, so "80a80" becomes 8080; a minus sign is dropped too.
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out port))
            {
                port = Math.Clamp(port, 1025, 65535);
                viewModel.UnsavedServer.Port = port;
                entry.Text = port.ToString();
                return;
            }

            viewModel.UnsavedServer.Port = 1025;
        }
    }
    
    private void KeyEntryUnfocused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            if(int.TryParse(entry.Text, out var key))
            {
                // A number outside the short range is clamped, so 40000 is stored as 32767.
                if (key is > short.MaxValue or < short.MinValue)
                {
                    key = Math.Clamp(key, short.MinValue, short.MaxValue);
                    viewModel.UnsavedServer.Key = (short)key;
                }
                return;
            }

            // Stripping loses the sign, so "-12x" becomes 12.
            if (int.TryParse(new string(entry.Text.Where(char.IsDigit).ToArray()), out key))
            {
                key = Math.Clamp(key, short.MinValue, short.MaxValue);
                viewModel.UnsavedServer.Key = (short)key;
                entry.Text = key.ToString();
                return;
            }

            // Text with no digits resets the key to 0.
            viewModel.UnsavedServer.Key = 0;
        }
    }
}

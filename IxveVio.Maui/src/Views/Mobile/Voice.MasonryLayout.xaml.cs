/*
 * Constructs the Voice view, whose controls are defined in its XAML markup.
 */
using IxveVio.Maui.Models;
using IxveVio.Maui.Utilities.Mobile;
using IxveVio.Maui.ViewModels;
using Microsoft.Maui.Controls;

namespace IxveVio.Maui.Views.Mobile;

public partial class Voice
{
    public Voice()
    {
        // Named XAML elements stay null until this call loads the markup.
        InitializeComponent();
    }
}

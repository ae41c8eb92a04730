// Stand-in for AlohaKit's ProgressBar (not served here): a bar filled to Progress (0 to 1) with
// ProgressBrush, drawn as two boxes.
using Microsoft.Maui.Controls;

namespace AlohaKit.Controls;

public class ProgressBar : ContentView
{
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double),
        typeof(ProgressBar), 0d, propertyChanged: (b, _, _) => ((ProgressBar)b).Fill());

    public static readonly BindableProperty ProgressBrushProperty = BindableProperty.Create(nameof(ProgressBrush), typeof(Brush),
        typeof(ProgressBar), propertyChanged: (b, _, value) => ((ProgressBar)b)._bar.Background = (Brush?)value);

    private readonly BoxView _bar = new() { HorizontalOptions = LayoutOptions.Start };

    public ProgressBar()
    {
        Content = _bar;
        SizeChanged += (_, _) => Fill();
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public Brush? ProgressBrush
    {
        get => (Brush?)GetValue(ProgressBrushProperty);
        set => SetValue(ProgressBrushProperty, value);
    }

    public bool EnableAnimations { get; set; }
    public bool IsVertical { get; set; }

    private void Fill() => _bar.WidthRequest = Math.Clamp(Progress, 0, 1) * Math.Max(Width, 0);
}

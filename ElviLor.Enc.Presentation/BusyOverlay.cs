/*
 * Covers a UIElement with a dimmed overlay showing an indeterminate progress bar and optional
 * message while IsActive is true, using an adorner added to the element's adorner layer. The
 * adorner is kept in a private attached property. Attach checks it to avoid duplicates, Detach
 * uses it for removal, and message changes use it to update text in place. When no adorner layer
 * exists yet and the element is not loaded, attaching waits for Loaded and re-checks IsActive
 * then.
 */
using System.Windows;
using System.Windows.Documents;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Adorner로 구현된 로딩 오버레이.
/// </summary>
public static class BusyOverlay
{
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.RegisterAttached(
            "IsActive",
            typeof(bool),
            typeof(BusyOverlay),
            new PropertyMetadata(false, OnIsActiveChanged));

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.RegisterAttached(
            "Message",
            typeof(string),
            typeof(BusyOverlay),
            new PropertyMetadata(null, OnMessageChanged));

    private static readonly DependencyProperty AdornerProperty =
        DependencyProperty.RegisterAttached(
            "Adorner",
            typeof(BusyAdorner),
            typeof(BusyOverlay));

    public static bool GetIsActive(DependencyObject target) => (bool)target.GetValue(IsActiveProperty);
    public static void SetIsActive(DependencyObject target, bool value) => target.SetValue(IsActiveProperty, value);

    public static string? GetMessage(DependencyObject target) => (string?)target.GetValue(MessageProperty);
    public static void SetMessage(DependencyObject target, string? value) => target.SetValue(MessageProperty, value);

    private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        // Only true attaches; false, or any non-bool value, detaches, so switching off removes the
        // overlay.
        if (e.NewValue is bool active && active)
        {
            Attach(element);
        }
        else
        {
            Detach(element);
        }
    }

    private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // With no overlay showing there is nothing to update; Attach reads the current Message
        // when it later creates the adorner.
        if (d.GetValue(AdornerProperty) is not BusyAdorner adorner)
        {
            return;
        }

        adorner.UpdateMessage(e.NewValue as string);
    }

    private static void Attach(UIElement element)
    {
        // Attach can run again, for example from the deferred Loaded handler, and must not stack a
        // second overlay.
        if (element.GetValue(AdornerProperty) is not null)
        {
            return;
        }

        var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(element);
        // GetAdornerLayer finds no layer until the element sits under an adorner decorator in the
        // visual tree, which is usual before it is loaded.
        if (layer is null)
        {
            // Only unloaded FrameworkElements are retried; a loaded element without a layer, or a
            // plain UIElement, gets no overlay.
            if (element is FrameworkElement frame && !frame.IsLoaded)
            {
                frame.Loaded += OnDeferredLoaded;
            }

            return;
        }

        var adorner = new BusyAdorner(element, GetMessage(element));
        element.SetValue(AdornerProperty, adorner);
        layer.Add(adorner);
    }

    private static void OnDeferredLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement frame)
        {
            frame.Loaded -= OnDeferredLoaded;
            // IsActive may have been turned off while waiting for load, so it is checked again
            // before attaching.
            if (GetIsActive(frame))
            {
                Attach(frame);
            }
        }
    }

    private static void Detach(UIElement element)
    {
        if (element.GetValue(AdornerProperty) is not BusyAdorner adorner)
        {
            return;
        }

        // Clearing first lets a later Attach build a fresh adorner. If the element no longer has a
        // layer, the adorner is only forgotten.
        element.ClearValue(AdornerProperty);
        System.Windows.Documents.AdornerLayer.GetAdornerLayer(element)?.Remove(adorner);
    }

    /// <summary>
    /// Lays out a Border filled with translucent black (alpha 102 of 255, about 40%) around a
    /// centered stack holding a progress bar and the message. The whole Border is sized to the
    /// adorned element's RenderSize.
    /// </summary>
    private sealed class BusyAdorner : System.Windows.Documents.Adorner
    {
        private readonly System.Windows.Media.VisualCollection _visuals;
        private readonly System.Windows.Controls.Border _root;
        private readonly System.Windows.Controls.TextBlock _text;

        internal BusyAdorner(UIElement adornedElement, string? message) : base(adornedElement)
        {
            _text = new System.Windows.Controls.TextBlock
            {
                Text = message ?? string.Empty,
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible
            };

            var panel = new System.Windows.Controls.StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(new System.Windows.Controls.ProgressBar
            {
                IsIndeterminate = true,
                Width = 120,
                Height = 4
            });
            panel.Children.Add(_text);

            _root = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(102, 0, 0, 0)),
                Child = panel
            };

            // Parenting _root through a VisualCollection owned by this adorner makes it a visual
            // child. VisualChildrenCount and GetVisualChild expose it for rendering and hit
            // testing.
            _visuals = new System.Windows.Media.VisualCollection(this) { _root };
            // Together with the Border's background, this lets the overlay receive mouse input
            // over the adorned element.
            IsHitTestVisible = true;
        }

        protected override int VisualChildrenCount => _visuals.Count;

        internal void UpdateMessage(string? message)
        {
            _text.Text = message ?? string.Empty;
            _text.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index) => _visuals[index];

        protected override Size MeasureOverride(Size constraint)
        {
            // The constraint is ignored; measuring and arranging to the adorned element's
            // RenderSize makes the overlay cover exactly that element's rendered area.
            _root.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _root.Arrange(new Rect(AdornedElement.RenderSize));
            return AdornedElement.RenderSize;
        }
    }
}

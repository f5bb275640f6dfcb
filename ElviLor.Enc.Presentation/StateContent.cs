/*
 * Overlays an element with a DataTemplate chosen from its State: Loading, Empty and Error each use
 * their own template, and any other state shows nothing. A change to the state, to any template or
 * to StateContext rebuilds the overlay, a TemplateOverlayAdorner kept in a private attached
 * property so it can be removed next time. The adorner layer can be missing before the element is
 * loaded, so a Loaded handler, added once per element, repeats the update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ElviLor.Enc.Presentation;

public static class StateContent
{
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.RegisterAttached(
            "State",
            typeof(ContentState),
            typeof(StateContent),
            new PropertyMetadata(ContentState.Content, OnStateChanged));

    public static readonly DependencyProperty LoadingTemplateProperty =
        DependencyProperty.RegisterAttached(
            "LoadingTemplate",
            typeof(DataTemplate),
            typeof(StateContent),
            new PropertyMetadata(null, OnStateChanged));

    public static readonly DependencyProperty EmptyTemplateProperty =
        DependencyProperty.RegisterAttached(
            "EmptyTemplate",
            typeof(DataTemplate),
            typeof(StateContent),
            new PropertyMetadata(null, OnStateChanged));

    public static readonly DependencyProperty ErrorTemplateProperty =
        DependencyProperty.RegisterAttached(
            "ErrorTemplate",
            typeof(DataTemplate),
            typeof(StateContent),
            new PropertyMetadata(null, OnStateChanged));

    /// <summary>
    /// Passed to the overlay only when it is created, so a new context replaces the whole adorner
    /// rather than updating it.
    /// </summary>
    public static readonly DependencyProperty StateContextProperty =
        DependencyProperty.RegisterAttached(
            "StateContext",
            typeof(object),
            typeof(StateContent),
            new PropertyMetadata(null, OnStateChanged));

    private static readonly DependencyProperty AdornerProperty =
        DependencyProperty.RegisterAttached(
            "Adorner",
            typeof(TemplateOverlayAdorner),
            typeof(StateContent));

    /// <summary>
    /// Marks that the Loaded handler is attached, so later property changes do not add it again.
    /// </summary>
    private static readonly DependencyProperty HookedProperty =
        DependencyProperty.RegisterAttached(
            "Hooked",
            typeof(bool),
            typeof(StateContent),
            new PropertyMetadata(false));

    public static ContentState GetState(DependencyObject target)
        => (ContentState)target.GetValue(StateProperty);

    public static void SetState(DependencyObject target, ContentState value)
        => target.SetValue(StateProperty, value);

    public static DataTemplate? GetLoadingTemplate(DependencyObject target)
        => (DataTemplate?)target.GetValue(LoadingTemplateProperty);

    public static void SetLoadingTemplate(DependencyObject target, DataTemplate? value)
        => target.SetValue(LoadingTemplateProperty, value);

    public static DataTemplate? GetEmptyTemplate(DependencyObject target)
        => (DataTemplate?)target.GetValue(EmptyTemplateProperty);

    public static void SetEmptyTemplate(DependencyObject target, DataTemplate? value)
        => target.SetValue(EmptyTemplateProperty, value);

    public static DataTemplate? GetErrorTemplate(DependencyObject target)
        => (DataTemplate?)target.GetValue(ErrorTemplateProperty);

    public static void SetErrorTemplate(DependencyObject target, DataTemplate? value)
        => target.SetValue(ErrorTemplateProperty, value);

    public static object? GetStateContext(DependencyObject target)
        => target.GetValue(StateContextProperty);

    public static void SetStateContext(DependencyObject target, object? value)
        => target.SetValue(StateContextProperty, value);

    /// <summary>
    /// True exactly while an adorner is stored, which is after an update found both an adorner
    /// layer and a template for the current state.
    /// </summary>
    public static bool IsOverlayVisible(DependencyObject target)
        => target.GetValue(AdornerProperty) is not null;

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        if (!(bool)element.GetValue(HookedProperty))
        {
            element.SetValue(HookedProperty, true);
            // Runs on every Loaded, not only the first, so an element that is loaded again gets
            // its overlay rebuilt.
            element.Loaded += (_, _) => Update(element);
        }

        Update(element);
    }

    private static void Update(FrameworkElement element)
    {
        var state = GetState(element);
        var template = state switch
        {
            ContentState.Loading => GetLoadingTemplate(element),
            ContentState.Empty => GetEmptyTemplate(element),
            ContentState.Error => GetErrorTemplate(element),
            _ => null,
        };

        var existing = (TemplateOverlayAdorner?)element.GetValue(AdornerProperty);
        // With no adorner layer, as before loading, nothing changes, not even an existing adorner;
        // the Loaded handler retries.
        var layer = AdornerLayer.GetAdornerLayer(element);
        if (layer is null)
        {
            return;
        }

        // The overlay is always removed and rebuilt. A state with no template, such as Content or
        // Loading without a LoadingTemplate, ends with no adorner.
        if (existing is not null)
        {
            layer.Remove(existing);
            element.ClearValue(AdornerProperty);
        }

        if (template is not null)
        {
            var adorner = new TemplateOverlayAdorner(element, template, GetStateContext(element));
            layer.Add(adorner);
            element.SetValue(AdornerProperty, adorner);
        }
    }
}

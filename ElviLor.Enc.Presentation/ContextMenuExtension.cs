/*
 * Keeps an element's ContextMenu on the element's current DataContext while InheritDataContext is
 * true, by copying the DataContext each time the menu is about to open. ApplyInheritedDataContext
 * is public so code can make the same copy directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 별도 visual tree로 분리된 ContextMenu에서 DataContext 상속 누락을 방지한다.
/// </summary>
public static class ContextMenuExtension
{
    public static readonly DependencyProperty InheritDataContextProperty =
        DependencyProperty.RegisterAttached(
            "InheritDataContext",
            typeof(bool),
            typeof(ContextMenuExtension),
            new PropertyMetadata(false, OnInheritDataContextChanged));

    public static bool GetInheritDataContext(DependencyObject target)
        => (bool)target.GetValue(InheritDataContextProperty);

    public static void SetInheritDataContext(DependencyObject target, bool value)
        => target.SetValue(InheritDataContextProperty, value);

    private static void OnInheritDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        // Unsubscribing on true-to-false and subscribing on false-to-true keeps at most one
        // subscription to the static handler.
        if (e.OldValue is true)
        {
            element.ContextMenuOpening -= OnContextMenuOpening;
        }

        if (e.NewValue is true)
        {
            element.ContextMenuOpening += OnContextMenuOpening;
        }
    }

    private static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            ApplyInheritedDataContext(element);
        }
    }

    public static void ApplyInheritedDataContext(FrameworkElement element)
    {
        if (element.ContextMenu is not null)
        {
            // The copy is taken at each opening, so a DataContext change shows up the next time
            // the menu opens. It is set as a local value on the menu, and elements without a
            // ContextMenu are skipped.
            element.ContextMenu.DataContext = element.DataContext;
        }
    }
}

/*
 * Exposes a ScrollViewer's vertical and horizontal offsets as two-way attached properties, and can
 * scroll a ListBox or DataGrid to its selected item whenever the selection changes. Setting an
 * offset finds the ScrollViewer, which is either the element itself or the first one in its visual
 * tree. It caches that viewer on the element and subscribes to its ScrollChanged, so user
 * scrolling is written back to the properties and property changes are pushed to the viewer. If no
 * viewer exists yet because the element is not loaded, the work is retried on Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Presentation;

public static class ScrollExtension
{
    /// <summary>
    /// The callback runs only when the value actually changes, so the viewer is first hooked when a
    /// value different from the default 0 is set or bound.
    /// </summary>
    public static readonly DependencyProperty BindableVerticalOffsetProperty =
        DependencyProperty.RegisterAttached(
            "BindableVerticalOffset",
            typeof(double),
            typeof(ScrollExtension),
            new FrameworkPropertyMetadata(
                0d,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnVerticalOffsetChanged));

    public static readonly DependencyProperty BindableHorizontalOffsetProperty =
        DependencyProperty.RegisterAttached(
            "BindableHorizontalOffset",
            typeof(double),
            typeof(ScrollExtension),
            new FrameworkPropertyMetadata(
                0d,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnHorizontalOffsetChanged));

    public static readonly DependencyProperty AutoScrollIntoViewProperty =
        DependencyProperty.RegisterAttached(
            "AutoScrollIntoView",
            typeof(bool),
            typeof(ScrollExtension),
            new PropertyMetadata(false, OnAutoScrollIntoViewChanged));

    /// <summary>
    /// Caches the viewer found for an element, so the tree search and the ScrollChanged
    /// subscription happen once per element.
    /// </summary>
    private static readonly DependencyProperty HookedViewerProperty =
        DependencyProperty.RegisterAttached(
            "HookedViewer",
            typeof(ScrollViewer),
            typeof(ScrollExtension));

    public static void SetBindableVerticalOffset(DependencyObject target, double value)
        => target.SetValue(BindableVerticalOffsetProperty, value);

    public static double GetBindableVerticalOffset(DependencyObject target)
        => (double)target.GetValue(BindableVerticalOffsetProperty);

    public static void SetBindableHorizontalOffset(DependencyObject target, double value)
        => target.SetValue(BindableHorizontalOffsetProperty, value);

    public static double GetBindableHorizontalOffset(DependencyObject target)
        => (double)target.GetValue(BindableHorizontalOffsetProperty);

    public static void SetAutoScrollIntoView(DependencyObject target, bool value)
        => target.SetValue(AutoScrollIntoViewProperty, value);

    public static bool GetAutoScrollIntoView(DependencyObject target)
        => (bool)target.GetValue(AutoScrollIntoViewProperty);

    private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ApplyOffset(d, (double)e.NewValue, horizontal: false);

    private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ApplyOffset(d, (double)e.NewValue, horizontal: true);

    /// <summary>
    /// Reached both from property changes and from the ScrollChanged write-back. When
    /// DoubleUtil.Equals (tolerance 1e-10) reports the viewer already at the offset, no scroll is
    /// issued, so the write-back does not scroll again.
    /// </summary>
    private static void ApplyOffset(DependencyObject d, double offset, bool horizontal)
    {
        var viewer = EnsureHooked(d);
        if (viewer is null)
        {
            return;
        }

        if (horizontal)
        {
            if (!DoubleUtil.Equals(viewer.HorizontalOffset, offset, 1e-10))
            {
                viewer.ScrollToHorizontalOffset(offset);
            }
        }
        else
        {
            if (!DoubleUtil.Equals(viewer.VerticalOffset, offset, 1e-10))
            {
                viewer.ScrollToVerticalOffset(offset);
            }
        }
    }

    private static ScrollViewer? EnsureHooked(DependencyObject d)
    {
        if (d.GetValue(HookedViewerProperty) is ScrollViewer hooked)
        {
            return hooked;
        }

        // The visual tree searched here is empty until the template is applied, which is why an
        // unloaded element waits for Loaded.
        var viewer = d as ScrollViewer ?? FindScrollViewer(d);
        if (viewer is null)
        {
            if (d is FrameworkElement fe && !fe.IsLoaded)
            {
                fe.Loaded += OnHostLoadedOnce;
            }

            return null;
        }

        d.SetValue(HookedViewerProperty, viewer);
        viewer.ScrollChanged += (_, args) =>
        {
            // ScrollChanged bubbles from nested viewers (a TextBox or ComboBox in an item); only
            // this viewer's own scrolling is reported.
            if (!ReferenceEquals(args.OriginalSource, viewer))
            {
                return;
            }

            // SetCurrentValue changes the value without replacing a binding on it, so a two-way
            // binding stays in place and receives the new offset.
            d.SetCurrentValue(BindableVerticalOffsetProperty, args.VerticalOffset);
            d.SetCurrentValue(BindableHorizontalOffsetProperty, args.HorizontalOffset);
        };

        return viewer;
    }

    /// <summary>
    /// Unsubscribes first so it runs only once, then reapplies both current offsets now that the
    /// visual tree exists. If there is still no viewer, EnsureHooked just returns null, because the
    /// element is already loaded.
    /// </summary>
    private static void OnHostLoadedOnce(object sender, RoutedEventArgs e)
    {
        var fe = (FrameworkElement)sender;
        fe.Loaded -= OnHostLoadedOnce;
        ApplyOffset(fe, GetBindableVerticalOffset(fe), false);
        ApplyOffset(fe, GetBindableHorizontalOffset(fe), true);
    }

    /// <summary>
    /// Depth-first and pre-order: each child is tested before its descendants, so the first
    /// ScrollViewer met wins and any viewers nested inside it are never reached. Returns null when
    /// there is none.
    /// </summary>
    internal static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer sv)
            {
                return sv;
            }

            var found = FindScrollViewer(child);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Only Selectors are handled. A true old value unsubscribes and a true new value subscribes,
    /// and because the callback fires only on a real change, the handler is not added twice.
    /// </summary>
    private static void OnAutoScrollIntoViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Selector selector)
        {
            return;
        }

        if (e.OldValue is bool oldValue && oldValue)
        {
            selector.SelectionChanged -= OnSelectionScrollIntoView;
        }

        if (e.NewValue is bool newValue && newValue)
        {
            selector.SelectionChanged += OnSelectionScrollIntoView;
        }
    }

    /// <summary>
    /// Only ListBox-derived controls and DataGrid are scrolled. Other selectors, and a null
    /// selection such as after clearing, are ignored.
    /// </summary>
    private static void OnSelectionScrollIntoView(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox && listBox.SelectedItem is not null)
        {
            listBox.ScrollIntoView(listBox.SelectedItem);
        }
        else if (sender is DataGrid dataGrid && dataGrid.SelectedItem is not null)
        {
            dataGrid.ScrollIntoView(dataGrid.SelectedItem);
        }
    }
}

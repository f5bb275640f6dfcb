using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Drag-and-drop reordering for an <see cref="ItemsControl"/>: drag any item
/// and drop it above or below another to reorder the bound collection. The
/// drop target is shown as a line drawn in an <see cref="AdornerLayer"/>, so
/// the row template itself stays untouched.
/// </summary>
public class ItemsReorderBehavior : BehaviorBase<ItemsControl>
{
    /// <summary>
    /// Private data format, so drags from other sources or controls fail GetDataPresent and are
    /// ignored.
    /// </summary>
    private const string DragFormat = "ElviLor.Enc.Presentation.ItemsReorder";

    private Point _dragStart;
    private object _draggedItem;
    private InsertionAdorner _insertionAdorner;

    // Remembers the layer that received the adorner, so removal targets the same
    // layer rather than re-resolving.
    private AdornerLayer _insertionLayer;

    protected override void OnLoadedAttach()
    {
        AssociatedObject.AllowDrop = true;
        AssociatedObject.PreviewMouseLeftButtonDown += OnMouseDown;
        AssociatedObject.PreviewMouseMove += OnMouseMove;
        AssociatedObject.DragOver += OnDragOver;
        AssociatedObject.DragLeave += OnDragLeave;
        AssociatedObject.Drop += OnDrop;
    }

    protected override void OnUnloadedDetach()
    {
        AssociatedObject.PreviewMouseLeftButtonDown -= OnMouseDown;
        AssociatedObject.PreviewMouseMove -= OnMouseMove;
        AssociatedObject.DragOver -= OnDragOver;
        AssociatedObject.DragLeave -= OnDragLeave;
        AssociatedObject.Drop -= OnDrop;
        RemoveInsertionAdorner();
        _draggedItem = null;
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        _dragStart = e.GetPosition(AssociatedObject);
        // Null when the press is not on an item container, which stops OnMouseMove from starting a
        // drag.
        _draggedItem = GetItemAt(e.OriginalSource);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_draggedItem is null || e.LeftButton != MouseButtonState.Pressed) return;

        Point current = e.GetPosition(AssociatedObject);
        // No drag starts until the pointer has moved past the system drag threshold on either
        // axis, so plain clicks still select.
        if (Math.Abs(current.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(current.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance) return;

        object dragged = _draggedItem;
        // Cleared before DoDragDrop, because that call blocks until the drop ends and later moves
        // must not start a second drag.
        _draggedItem = null;
        DataObject data = new(DragFormat, dragged);
        DragDrop.DoDragDrop(AssociatedObject, data, DragDropEffects.Move);
        // The adorner is removed after the drop returns too, so a cancelled drag does not leave
        // the line behind.
        RemoveInsertionAdorner();
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DragFormat)) return;

        e.Effects = DragDropEffects.Move;
        e.Handled = true;
        UpdateInsertionAdorner(e);
    }

    private void OnDragLeave(object sender, DragEventArgs e) => RemoveInsertionAdorner();

    private void OnDrop(object sender, DragEventArgs e)
    {
        RemoveInsertionAdorner();
        // Reordering needs an IList ItemsSource that can remove and insert; a bound read-only
        // enumerable, an array or read-only wrapper, or Items with no ItemsSource, leaves the drop
        // unhandled.
        if (!e.Data.GetDataPresent(DragFormat) ||
            AssociatedObject.ItemsSource is not System.Collections.IList { IsReadOnly: false, IsFixedSize: false } list) return;

        object dragged = e.Data.GetData(DragFormat);
        int oldIndex = dragged is null ? -1 : list.IndexOf(dragged);
        if (oldIndex < 0) return;

        int newIndex = GetInsertIndex(e);
        // Standard move-via-remove-then-insert index correction: removing the
        // item first shifts every index after it left by one (including the
        // insert target itself when moving down), so insert one earlier to
        // land on the originally-indicated slot.
        if (newIndex > oldIndex) newIndex--;
        // Clamped to a valid index after removal; for example, a drop past the end in a list of 5
        // gives 5, then 4 after the correction.
        newIndex = Math.Max(0, Math.Min(newIndex, list.Count - 1));
        if (newIndex == oldIndex) return;

        list.RemoveAt(oldIndex);
        list.Insert(newIndex, dragged);
        e.Handled = true;
    }

    private int GetInsertIndex(DragEventArgs e)
    {
        // A drop outside every row goes to the end.
        if (GetContainerAt(e.OriginalSource) is not FrameworkElement container)
            return AssociatedObject.Items.Count;

        // Lower half of the hovered row -> below it, else above it: the same
        // side the insertion line shows.
        int hoveredIndex = AssociatedObject.ItemContainerGenerator.IndexFromContainer(container);
        return e.GetPosition(container).Y > container.ActualHeight / 2 ? hoveredIndex + 1 : hoveredIndex;
    }

    private object GetItemAt(object originalSource)
    {
        // ItemFromContainer reports DependencyProperty.UnsetValue for an element
        // that is not one of this control's containers; treat that as no item.
        if (GetContainerAt(originalSource) is { } container)
        {
            object item = AssociatedObject.ItemContainerGenerator.ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue ? null : item;
        }

        return null;
    }

    private DependencyObject GetContainerAt(object originalSource)
    {
        return originalSource is DependencyObject d ? AssociatedObject.ContainerFromElement(d) : null;
    }

    private void UpdateInsertionAdorner(DragEventArgs e)
    {
        // Rebuilt on every DragOver so the line follows the hovered row and side.
        RemoveInsertionAdorner();
        if (GetContainerAt(e.OriginalSource) is not FrameworkElement container) return;

        AdornerLayer layer = AdornerLayer.GetAdornerLayer(container);
        // A container outside any adorner layer gets no line, but the drop still works.
        if (layer is null) return;

        bool below = e.GetPosition(container).Y > container.ActualHeight / 2;
        _insertionAdorner = new InsertionAdorner(container, below);
        _insertionLayer = layer;
        layer.Add(_insertionAdorner);
    }

    private void RemoveInsertionAdorner()
    {
        if (_insertionAdorner is null) return;

        // Prefer the layer the adorner was added to.
        AdornerLayer layer = _insertionLayer
            ?? AdornerLayer.GetAdornerLayer(_insertionAdorner.AdornedElement);
        layer?.Remove(_insertionAdorner);
        _insertionAdorner = null;
        _insertionLayer = null;
    }

    /// <summary>Draws a single horizontal line at the top or bottom of the
    /// adorned row.</summary>
    private sealed class InsertionAdorner : System.Windows.Documents.Adorner
    {
        /// <summary>
        /// Frozen and shared by every adorner instance.
        /// </summary>
        private static readonly Pen LinePen = CreatePen();
        private readonly bool _below;

        public InsertionAdorner(UIElement adorned, bool below)
            : base(adorned)
        {
            _below = below;
            IsHitTestVisible = false; // never steal drop/mouse events from the rows
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double y = _below ? RenderSize.Height : 0;
            drawingContext.DrawLine(LinePen, new Point(0, y), new Point(RenderSize.Width, y));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2.0);
            pen.Freeze();
            return pen;
        }
    }
}

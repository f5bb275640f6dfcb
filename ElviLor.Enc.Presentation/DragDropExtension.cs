/*
 * Lets ItemsControls start item drags and lets any UIElement accept drops, leaving the decision
 * and the change itself to an IDropHandler. A drag source stores the pressed item and its start
 * point in a private attached property on mouse down, then starts DoDragDrop with the item under
 * ItemFormat once the pointer moves past the system drag distance. On the target, DragOver and
 * Drop each build a DropInfo from the payload, the item under the pointer and an insert index, and
 * ask CanDrop before Drop runs.
 */
namespace ElviLor.Enc.Presentation;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// 드래그앤드롭 첨부 속성 모음 - 드롭 지점의 항목·인덱스를 계산해 IDropHandler 로 전달하므로 실제 이동/교체 로직은 뷰모델이 담당
/// </summary>
public static class DragDropExtension
{
    /// <summary>
    /// Custom data format that marks in-app item drags, letting CreateDropInfo tell them apart from
    /// file drops.
    /// </summary>
    internal const string ItemFormat = "ElviLor.Enc.Presentation.DragItem";

    #region 드롭 대상

    /// <summary>
    /// 드롭을 받는 컨테이너(ItemsControl 등) - 지정 시 자신의 AllowDrop 도 켜짐
    /// </summary>
    public static readonly DependencyProperty DropHandlerProperty =
        DependencyProperty.RegisterAttached("DropHandler", typeof(IDropHandler), typeof(DragDropExtension),
            new PropertyMetadata(null, OnDropHandlerChanged));

    public static void SetDropHandler(DependencyObject target, IDropHandler value) =>
        target.SetValue(DropHandlerProperty, value);

    public static IDropHandler GetDropHandler(DependencyObject target) =>
        (IDropHandler)target.GetValue(DropHandlerProperty);

    private static void OnDropHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        // 재설정 시 핸들러 중복 부착 방지
        if (e.OldValue is IDropHandler && e.NewValue is null)
        {
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
        }

        // Events are rewired only on null-to-handler and handler-to-null transitions; swapping one
        // handler for another keeps one subscription, and the events read the current handler when
        // they fire.
        if (e.OldValue is null && e.NewValue is IDropHandler)
        {
            element.AllowDrop = true;
            element.DragOver += OnDragOver;
            element.Drop += OnDrop;
        }
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        var element = (DependencyObject)sender;
        var handler = GetDropHandler(element);
        if (handler is null)
        {
            return;
        }

        // Re-evaluated on every DragOver to set the cursor effect; marking it handled stops the
        // event from bubbling to parent elements.
        e.Effects = handler.CanDrop(CreateDropInfo(element, e)) ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        var element = (DependencyObject)sender;
        var handler = GetDropHandler(element);
        if (handler is null)
        {
            return;
        }

        var info = CreateDropInfo(element, e);
        // CanDrop is asked again at drop time; when it refuses, the event is left unhandled.
        if (!handler.CanDrop(info))
        {
            return;
        }

        handler.Drop(info);
        e.Handled = true;
    }

    /// <summary>
    /// 드롭 데이터·위치로부터 항목·인덱스를 구함 - 항목 높이의 절반을 기준으로 앞/뒤 지점이 결정됨
    /// </summary>
    private static DropInfo CreateDropInfo(DependencyObject element, DragEventArgs e)
    {
        // An in-app item takes precedence over a file list; any other payload gives null data,
        // while the raw data object still goes into the DropInfo.
        var data = e.Data.GetDataPresent(ItemFormat)
            ? e.Data.GetData(ItemFormat)
            : e.Data.GetDataPresent(DataFormats.FileDrop)
                ? e.Data.GetData(DataFormats.FileDrop)
                : null;

        object targetItem = null;
        var index = -1;
        if (element is ItemsControl itemsControl)
        {
            // Defaults to the item count, i.e. append at the end, when the pointer is not over an
            // item container; a non-ItemsControl keeps -1 and no target item.
            index = itemsControl.Items.Count;
            if (e.OriginalSource is DependencyObject source &&
                itemsControl.ContainerFromElement(source) is FrameworkElement container)
            {
                var containerIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                targetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);

                // The lower half of an item inserts after it. Example: container index 2, height
                // 20, pointer Y 14 gives 14 > 10, so index 3; Y 6 gives index 2.
                index = e.GetPosition(container).Y > container.ActualHeight / 2
                    ? containerIndex + 1
                    : containerIndex;
            }
        }

        return new DropInfo(e.Data, data, targetItem, index);
    }

    #endregion

    #region 드래그 원본

    /// <summary>
    /// 드래그 시작 허용 - 바인딩된 ItemsSource 의 컨테이너를 원본으로 간주함
    /// </summary>
    public static readonly DependencyProperty IsDragSourceProperty =
        DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDropExtension),
            new PropertyMetadata(false, OnIsDragSourceChanged));

    /// <summary>
    /// Per-control drag state, cleared on every mouse down and just before a drag starts.
    /// </summary>
    private static readonly DependencyProperty DragOriginProperty =
        DependencyProperty.RegisterAttached("DragOrigin", typeof(DragOrigin), typeof(DragDropExtension));

    private sealed record DragOrigin(System.Windows.Point Start, object Item);

    public static void SetIsDragSource(DependencyObject target, bool value) =>
        target.SetValue(IsDragSourceProperty, value);

    public static bool GetIsDragSource(DependencyObject target) => (bool)target.GetValue(IsDragSourceProperty);

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ItemsControl itemsControl)
        {
            return;
        }

        // Old and new values are checked separately, so switching to false unhooks and switching
        // to true hooks the mouse events once.
        if (e.OldValue is true)
        {
            itemsControl.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            itemsControl.PreviewMouseMove -= OnDragSourceMouseMove;
        }

        if (e.NewValue is true)
        {
            itemsControl.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
            itemsControl.PreviewMouseMove += OnDragSourceMouseMove;
        }
    }

    private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
    {
        var itemsControl = (ItemsControl)sender;
        // Clearing first means a press outside any item leaves no origin from an earlier press.
        itemsControl.ClearValue(DragOriginProperty);

        if (e.OriginalSource is DependencyObject source &&
            itemsControl.ContainerFromElement(source) is { } container)
        {
            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            // A press whose container yields no item, or UnsetValue, does not arm a drag.
            if (item is not null && item != DependencyProperty.UnsetValue)
            {
                itemsControl.SetValue(DragOriginProperty, new DragOrigin(e.GetPosition(itemsControl), item));
            }
        }
    }

    private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
    {
        var itemsControl = (ItemsControl)sender;
        if (itemsControl.GetValue(DragOriginProperty) is not DragOrigin origin ||
            e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var position = e.GetPosition(itemsControl);
        // The move is ignored only while both axes stay under the system thresholds; passing
        // either one starts the drag.
        if (Math.Abs(position.X - origin.Start.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(position.Y - origin.Start.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        // DoDragDrop blocks until the drop ends, so the origin is cleared before it and later
        // moves cannot start a second drag from the same press.
        itemsControl.ClearValue(DragOriginProperty); // 재진입 방지
        DragDrop.DoDragDrop(itemsControl, new DataObject(ItemFormat, origin.Item),
            DragDropEffects.Copy | DragDropEffects.Move);
    }

    #endregion
}

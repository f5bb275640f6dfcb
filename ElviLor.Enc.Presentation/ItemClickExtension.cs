/*
 * Lets an ItemsControl run an ICommand with the data item under the mouse when the user clicks or
 * double-clicks it. Setting a command attaches one handler to the ItemsControl itself. When the
 * event fires, the handler reads the current command and maps OriginalSource to an item container
 * through ResolveItem. It then passes that container's DataContext to CanExecute and, if allowed,
 * to Execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// ListBox/ItemsControl 항목 클릭 첨부 속성.
    /// 클릭/더블클릭을 항목 단위로 받아 해당 항목(DataContext)을 매개변수로 ICommand 에 전달한다.
    /// 이벤트를 처리됨으로 표시하지 않으므로 라우트 전달을 중단하지 않는다.
    /// </summary>
    public static class ItemClickExtension
    {
        public static readonly DependencyProperty ItemDoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("ItemDoubleClickCommand", typeof(ICommand), typeof(ItemClickExtension),
                new PropertyMetadata(null, OnDoubleClickCommandChanged));

        public static readonly DependencyProperty ItemClickCommandProperty =
            DependencyProperty.RegisterAttached("ItemClickCommand", typeof(ICommand), typeof(ItemClickExtension),
                new PropertyMetadata(null, OnClickCommandChanged));

        public static ICommand? GetItemDoubleClickCommand(DependencyObject target) => (ICommand?)target.GetValue(ItemDoubleClickCommandProperty);
        public static void SetItemDoubleClickCommand(DependencyObject target, ICommand? value) => target.SetValue(ItemDoubleClickCommandProperty, value);

        public static ICommand? GetItemClickCommand(DependencyObject target) => (ICommand?)target.GetValue(ItemClickCommandProperty);
        public static void SetItemClickCommand(DependencyObject target, ICommand? value) => target.SetValue(ItemClickCommandProperty, value);

        private static void OnDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
                return;
            // Removing before adding keeps exactly one handler when one command replaces another.
            // Clearing the command to null only removes the handler.
            if (e.OldValue is not null)
                itemsControl.RemoveHandler(Control.MouseDoubleClickEvent, (MouseButtonEventHandler)OnDoubleClick);
            // With handledEventsToo false, a double-click that a child has already marked handled
            // does not reach the command.
            if (e.NewValue is not null)
                itemsControl.AddHandler(Control.MouseDoubleClickEvent, (MouseButtonEventHandler)OnDoubleClick, handledEventsToo: false);
        }

        private static void OnClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
                return;
            if (e.OldValue is not null)
                itemsControl.PreviewMouseLeftButtonUp -= OnClick;
            // The click handler uses the tunneling preview event on the ItemsControl, so it runs
            // before the item's own controls can handle the mouse-up.
            if (e.NewValue is not null)
                itemsControl.PreviewMouseLeftButtonUp += OnClick;
        }

        private static void OnDoubleClick(object sender, MouseButtonEventArgs e)
            => Invoke((ItemsControl)sender, e.OriginalSource, GetItemDoubleClickCommand((ItemsControl)sender));

        private static void OnClick(object sender, MouseButtonEventArgs e)
            => Invoke((ItemsControl)sender, e.OriginalSource, GetItemClickCommand((ItemsControl)sender));

        /// <summary>클릭 원천에서 컨테이너를 거슬러 올라가 항목(DataContext)을 찾는다.</summary>
        public static object? ResolveItem(ItemsControl itemsControl, DependencyObject? source)
        {
            if (source is null)
                return null;
            // ContainerFromElement returns null when the source is not inside one of this
            // control's item containers, such as a click on empty space or a scroll bar, so no
            // command runs then.
            var container = ItemsControl.ContainerFromElement(itemsControl, source) as FrameworkElement;
            return container?.DataContext;
        }

        private static void Invoke(ItemsControl itemsControl, object? originalSource, ICommand? command)
        {
            if (command is null)
                return;
            // An OriginalSource that is not a DependencyObject also resolves to no item.
            object? item = ResolveItem(itemsControl, originalSource as DependencyObject);
            if (item is null)
                return;
            if (command.CanExecute(item))
                command.Execute(item);
        }
    }
}

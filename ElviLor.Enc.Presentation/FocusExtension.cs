using System.Windows;
using System.Windows.Input;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// WPF 포커스 보조 첨부 속성.
    /// </summary>
    public static class FocusExtension
    {
        /// <summary>
        /// Two-way by default so a bound view-model flag both requests focus and is updated when
        /// the element gains or loses focus on its own.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsFocusedChanged, CoerceIsFocused));

        public static readonly DependencyProperty FocusOnLoadProperty =
            DependencyProperty.RegisterAttached("FocusOnLoad", typeof(bool), typeof(FocusExtension),
                new PropertyMetadata(false, OnFocusOnLoadChanged));

        /// <summary>
        /// Per-element marker so the GotFocus/LostFocus handlers are attached once, however often
        /// IsFocused changes.
        /// </summary>
        private static readonly DependencyProperty IsTrackingProperty =
            DependencyProperty.RegisterAttached("IsTracking", typeof(bool), typeof(FocusExtension),
                new PropertyMetadata(false));

        public static void SetIsFocused(DependencyObject target, bool value) => target.SetValue(IsFocusedProperty, value);
        public static bool GetIsFocused(DependencyObject target) => (bool)target.GetValue(IsFocusedProperty);

        public static void SetFocusOnLoad(DependencyObject target, bool value) => target.SetValue(FocusOnLoadProperty, value);
        public static bool GetFocusOnLoad(DependencyObject target) => (bool)target.GetValue(FocusOnLoadProperty);

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Tracking is wired by CoerceIsFocused, which runs before every change.
            if (d is not UIElement element)
                return;

            // Setting false does not move focus away; only true acts, and only when the element
            // lacks keyboard focus.
            if (e.NewValue is true && !element.IsKeyboardFocused)
            {
                element.Focus();
                Keyboard.Focus(element);
            }
        }

        /// <summary>
        /// Runs whenever a value is set or bound, even one equal to the default false that raises no
        /// change, so the focus handlers are wired for a flag that starts false.
        /// </summary>
        private static object CoerceIsFocused(DependencyObject d, object value)
        {
            if (d is UIElement element)
                EnsureTracking(element);
            return value;
        }

        private static void OnFocusOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element || e.NewValue is not true)
                return;

            if (element.IsLoaded)
                element.Focus();
            else
                element.Loaded += OnLoadedFocusOnce;
        }

        private static void OnLoadedFocusOnce(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Detached first so a later reload of the element does not steal focus again.
            element.Loaded -= OnLoadedFocusOnce;
            // Re-read because FocusOnLoad may have been turned off between attaching and loading.
            if (GetFocusOnLoad(element))
                element.Focus();
        }

        /// <summary>요소가 실제 포커스를 받거나 잃으면 IsFocused를 그에 맞춰 갱신한다.</summary>
        private static void EnsureTracking(UIElement element)
        {
            if (element.GetValue(IsTrackingProperty) is true)
                return;

            element.SetValue(IsTrackingProperty, true);
            // SetCurrentValue keeps an existing binding on IsFocused instead of replacing it with
            // a local value. GotFocus and LostFocus bubble from children, so only the element's
            // own focus counts.
            element.GotFocus += (s, args) =>
            {
                if (args.OriginalSource == s)
                    ((UIElement)s).SetCurrentValue(IsFocusedProperty, true);
            };
            element.LostFocus += (s, args) =>
            {
                if (args.OriginalSource == s)
                    ((UIElement)s).SetCurrentValue(IsFocusedProperty, false);
            };
        }
    }
}

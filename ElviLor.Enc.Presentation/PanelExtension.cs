/*
 * Adds a uniform gap between the children of a StackPanel, VirtualizingStackPanel or WrapPanel. It
 * does this by rewriting each child's Margin from a stored copy of that child's original margin.
 * Setting Spacing hooks LayoutUpdated and Loaded once per panel and runs Apply. Every later layout
 * pass runs Apply again, so children added later get the gap too.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Orientation = System.Windows.Controls.Orientation;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// 패널 자식 요소 간 간격.
    /// StackPanel/VirtualizingStackPanel은 첫 자식을 제외한 자식의 앞쪽에,
    /// WrapPanel은 모든 자식의 오른쪽/아래쪽에 Margin으로 간격을 더한다.
    /// </summary>
    /// <remarks>
    /// 원본 Margin은 첨부 속성에 백업해 두고 매 회 백업본 기준으로 재계산한다.
    /// 설정을 변경해도 간격이 누적되지 않고 원본으로 정확히 되돌아간다.
    /// </remarks>
    public static class PanelExtension
    {
        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.RegisterAttached("Spacing", typeof(double), typeof(PanelExtension),
                new PropertyMetadata(0.0, OnSpacingChanged));

        private static readonly DependencyProperty OriginalMarginProperty =
            DependencyProperty.RegisterAttached("OriginalMargin", typeof(Thickness?), typeof(PanelExtension));

        private static readonly DependencyProperty HookedProperty =
            DependencyProperty.RegisterAttached("Hooked", typeof(bool), typeof(PanelExtension),
                new PropertyMetadata(false));

        public static double GetSpacing(DependencyObject target) => (double)target.GetValue(SpacingProperty);
        public static void SetSpacing(DependencyObject target, double value) => target.SetValue(SpacingProperty, value);

        private static void OnSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Panel panel)
                return;

            // Other panel types only get a trace warning, and their children are not touched.
            if (panel is not StackPanel and not WrapPanel and not VirtualizingStackPanel)
            {
                Trace.TraceWarning($"[{nameof(PanelExtension)}] Spacing 미지원 패널: {panel.GetType().Name}");
                return;
            }

            // 자식 추가/제거/재배치 시 LayoutUpdated가 발생하므로 그때마다 다시 적용한다
            if (panel.GetValue(HookedProperty) is not true)
            {
                // The Hooked flag keeps repeated Spacing changes from adding the handlers more
                // than once.
                panel.SetValue(HookedProperty, true);
                panel.LayoutUpdated += (_, _) => Apply(panel);
                panel.Loaded += (_, _) => Apply(panel);
            }

            Apply(panel);
        }

        private static void Apply(Panel panel)
        {
            double spacing = GetSpacing(panel);
            bool vertical = panel is StackPanel { Orientation: Orientation.Vertical }
                            || panel is VirtualizingStackPanel { Orientation: Orientation.Vertical };
            bool wrap = panel is WrapPanel;

            for (int i = 0; i < panel.Children.Count; i++)
            {
                if (panel.Children[i] is not FrameworkElement child)
                    continue;

                // The original margin is stored the first time a child is seen and reused
                // afterwards, so changes to Spacing never add up. Example: a child after the first
                // in a vertical StackPanel, with original margin 0,4,0,0, gets 0,12,0,0 at spacing
                // 8 and 0,6,0,0 once spacing becomes 2.
                Thickness original = (Thickness?)child.GetValue(OriginalMarginProperty) ?? child.Margin;
                if (child.GetValue(OriginalMarginProperty) is null)
                    child.SetValue(OriginalMarginProperty, original);

                Thickness margin;
                // Every WrapPanel child gets the gap on its right and bottom. In a stack, only
                // children after the first get it on the leading side: Top for vertical, Left for
                // horizontal.
                if (wrap)
                    margin = new Thickness(original.Left, original.Top, original.Right + spacing, original.Bottom + spacing);
                else if (i == 0)
                    margin = original;
                else
                    margin = vertical
                        ? new Thickness(original.Left, original.Top + spacing, original.Right, original.Bottom)
                        : new Thickness(original.Left + spacing, original.Top, original.Right, original.Bottom);

                // Margin is written only when it differs, because each write starts another layout
                // pass. This way a pass that changes nothing does not schedule another one.
                if (child.Margin != margin)
                    child.Margin = margin;
            }
        }
    }
}

/*
 * Sizes the GridView columns of a ListView the way a Grid sizes star rows. Once enabled on the
 * ListView, the Loaded event and every width change call Redistribute. Redistribute subtracts the
 * widths of the non-star columns from the viewport and splits the rest among the star columns by
 * weight. A column counts as a star column only when TryGetStar accepts its ProportionalWidth
 * string. All other columns keep their own width and are only measured.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// ListView(GridView) 비례 폭 첨부 속성.
    /// 컬럼의 ProportionalWidth 값이 "2*" 같은 별 비율이면 고정 폭 합계를 뺀
    /// 남는 폭을 비율대로 나눈다.
    /// </summary>
    public static class GridViewColumnExtension
    {
        /// <summary>"2*" 같은 별 비율 문자열. 별 비율이 아니면 고정 폭 컬럼으로 본다.</summary>
        public static readonly DependencyProperty ProportionalWidthProperty =
            DependencyProperty.RegisterAttached("ProportionalWidth", typeof(string), typeof(GridViewColumnExtension),
                new PropertyMetadata(null));

        /// <summary>이 속성을 켜면(부모 ListView) 폭 분배를 자동 수행한다.</summary>
        public static readonly DependencyProperty EnableProportionalWidthsProperty =
            DependencyProperty.RegisterAttached("EnableProportionalWidths", typeof(bool), typeof(GridViewColumnExtension),
                new PropertyMetadata(false, OnEnableChanged));

        public static void SetProportionalWidth(DependencyObject target, string value) => target.SetValue(ProportionalWidthProperty, value);
        public static string? GetProportionalWidth(DependencyObject target) => (string?)target.GetValue(ProportionalWidthProperty);

        public static void SetEnableProportionalWidths(DependencyObject target, bool value) => target.SetValue(EnableProportionalWidthsProperty, value);
        public static bool GetEnableProportionalWidths(DependencyObject target) => (bool)target.GetValue(EnableProportionalWidthsProperty);

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListView listView)
                return;

            // Handlers from the old value are detached before new ones are attached, so turning
            // the flag off and on never leaves two subscriptions.
            if (e.OldValue is true)
            {
                listView.SizeChanged -= OnListViewSizeChanged;
                listView.Loaded -= OnListViewLoaded;
            }
            if (e.NewValue is true)
            {
                listView.SizeChanged += OnListViewSizeChanged;
                listView.Loaded += OnListViewLoaded;
                // Loaded has already fired for a ListView that is loaded before the flag is set,
                // so widths are computed right away.
                if (listView.IsLoaded)
                    Redistribute(listView);
            }
        }

        private static void OnListViewLoaded(object sender, RoutedEventArgs e) => Redistribute((ListView)sender);

        private static void OnListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A change in height alone leaves the available width as it was, so it is skipped.
            if (e.WidthChanged)
                Redistribute((ListView)sender);
        }

        /// <summary>비례 컬럼들만 남은 폭에 맞춰 재계산한다(고정 폭 합계 차감).</summary>
        private static void Redistribute(ListView listView)
        {
            if (listView.View is not GridView gridView || gridView.Columns.Count == 0)
                return;

            var scrollViewer = ScrollExtension.FindScrollViewer(listView);
            double viewport = scrollViewer is { ViewportWidth: > 0 }
                ? scrollViewer.ViewportWidth
                : listView.ActualWidth - 10; // 스크롤바 추정 여백
            if (viewport <= 0)
                return;

            // 1) 별 비율 합계와 고정 폭 합계 산출
            double totalStar = 0;
            double fixedSum = 0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Star columns are left out of fixedSum, so the widths this method writes to them
                // never feed back into the next pass. An auto-sized fixed column (Width is NaN)
                // counts with its rendered ActualWidth.
                if (TryGetStar(column, out double star))
                    totalStar += star;
                else
                    fixedSum += double.IsNaN(column.Width) ? column.ActualWidth : column.Width;
            }
            // With no valid star column there is nothing to split, and every column is left as it
            // is.
            if (totalStar <= 0)
                return;

            double available = Math.Max(0, viewport - fixedSum);

            // 2) 별 비율 컬럼만 재분배
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Example: a viewport of 500 with fixed columns of 100 and 50, plus "2*" and "*"
                // columns, gives totalStar 3 and available 350, so the star columns get 233.3 and
                // 116.7. A star column never drops below 16, even when the fixed columns fill the
                // viewport.
                if (TryGetStar(column, out double star))
                    column.Width = Math.Max(16, available * star / totalStar);
            }
        }

        private static bool TryGetStar(GridViewColumn column, out double star)
        {
            star = 0;
            string? text = GetProportionalWidth(column)?.Trim();
            if (string.IsNullOrEmpty(text) || !text.EndsWith("*", StringComparison.Ordinal))
                return false;
            string number = text[..^1];
            // A bare "*" weighs 1. The number is parsed with the invariant culture, so "1.5*"
            // works in any locale. Text that does not parse, or a weight of zero or below, returns
            // false, and the column is treated as fixed.
            star = number.Length == 0 ? 1 : double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;
            return star > 0;
        }
    }
}

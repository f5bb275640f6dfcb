using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// <see cref="DataGrid"/>의 가로 스크롤바 없이 열 단위로 탐색하는 요청이 이동할 수 있는지에 대한 상태를 제공합니다.
/// </summary>
public static class DataGridExtension
{
    /// <summary>
    /// 열 범위 계산에 적용할 부동소수점 오차 허용치입니다.
    /// </summary>
    private const double ScrollTolerance = 0.5;

    /// <summary>
    /// 열 단위 가로 스크롤 기능의 적용 여부를 지정하는 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty EnableColumnScrollProperty = DependencyProperty.RegisterAttached(
        "EnableColumnScroll",
        typeof(bool),
        typeof(DataGridExtension),
        new PropertyMetadata(default(bool), OnEnableColumnScrollChanged));

    /// <summary>
    /// 현재 표시된 열 범위에서 앞선 열이 잘려 이전 열로 이동할 수 있는지를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyPropertyKey CanScrollColumnLeftKey = DependencyProperty.RegisterAttachedReadOnly(
        "CanScrollColumnLeft",
        typeof(bool),
        typeof(DataGridExtension),
        new PropertyMetadata(default(bool)));

    /// <summary>
    /// 이전 열로 이동할 수 있는지를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty CanScrollColumnLeftProperty = CanScrollColumnLeftKey.DependencyProperty;

    /// <summary>
    /// 현재 표시된 열 범위에서 일부가 잘린 뒤 열이 있어 다음 열로 이동할 수 있는지를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyPropertyKey CanScrollColumnRightKey = DependencyProperty.RegisterAttachedReadOnly(
        "CanScrollColumnRight",
        typeof(bool),
        typeof(DataGridExtension),
        new PropertyMetadata(default(bool)));

    /// <summary>
    /// 현재 표시된 열 범위에서 일부가 잘린 뒤 열이 있어 다음 열로 이동할 수 있는지를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty CanScrollColumnRightProperty = CanScrollColumnRightKey.DependencyProperty;

    /// <summary>
    /// 현재 <see cref="DataGrid"/>의 가시 폭이 열 합계보다 좁아 열 단위 탐색 버튼이 필요한지를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyPropertyKey IsColumnScrollRequiredKey = DependencyProperty.RegisterAttachedReadOnly(
        "IsColumnScrollRequired",
        typeof(bool),
        typeof(DataGridExtension),
        new PropertyMetadata(default(bool)));

    /// <summary>
    /// 커서 영역 버튼 표시 여부를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty IsColumnScrollRequiredProperty = IsColumnScrollRequiredKey.DependencyProperty;

    /// <summary>
    /// 현재 표시된 열 범위의 시작 열 표시 순서를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyPropertyKey FirstVisibleColumnIndexKey = DependencyProperty.RegisterAttachedReadOnly(
        "FirstVisibleColumnIndex",
        typeof(int),
        typeof(DataGridExtension),
        new PropertyMetadata(default(int)));

    /// <summary>
    /// 현재 표시된 첫 열의 표시 순서를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty FirstVisibleColumnIndexProperty = FirstVisibleColumnIndexKey.DependencyProperty;

    /// <summary>
    /// 가로 스크롤 대상이 되는 고정되지 않은 열의 개수를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyPropertyKey ScrollableColumnCountKey = DependencyProperty.RegisterAttachedReadOnly(
        "ScrollableColumnCount",
        typeof(int),
        typeof(DataGridExtension),
        new PropertyMetadata(default(int)));

    /// <summary>
    /// 가로 스크롤 대상이 되는 고정되지 않은 열의 개수를 나타내는 읽기 전용 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty ScrollableColumnCountProperty = ScrollableColumnCountKey.DependencyProperty;

    /// <summary>
    /// 지정한 <see cref="DataGrid"/>의 가로 스크롤을 담당하는 내부 <see cref="ScrollViewer"/>를 보관하는 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyProperty ColumnScrollViewerProperty = DependencyProperty.RegisterAttached(
        "ColumnScrollViewer",
        typeof(ScrollViewer),
        typeof(DataGridExtension),
        new PropertyMetadata(default(ScrollViewer)));

    /// <summary>
    /// 앞쪽 보이지 않는 열을 표시하도록 이동하는 라우트 명령입니다.
    /// </summary>
    public static readonly RoutedUICommand ScrollColumnLeftCommand = new(
        "이전 열",
        nameof(ScrollColumnLeftCommand),
        typeof(DataGridExtension));

    /// <summary>
    /// 뒤쪽 보이지 않는 열을 표시하도록 이동하는 라우트 명령입니다.
    /// </summary>
    public static readonly RoutedUICommand ScrollColumnRightCommand = new(
        "다음 열",
        nameof(ScrollColumnRightCommand),
        typeof(DataGridExtension));

    /// <summary>
    /// 열 단위 범위를 유지하며 가장 앞쪽 열로 이동하는 라우트 명령입니다.
    /// </summary>
    public static readonly RoutedUICommand ScrollColumnFirstCommand = new(
        "첫 열",
        nameof(ScrollColumnFirstCommand),
        typeof(DataGridExtension));

    /// <summary>
    /// 열 단위 범위를 유지하며 가장 뒤쪽 열로 이동하는 라우트 명령입니다.
    /// </summary>
    public static readonly RoutedUICommand ScrollColumnLastCommand = new(
        "마지막 열",
        nameof(ScrollColumnLastCommand),
        typeof(DataGridExtension));

    /// <summary>
    /// 열 단위 가로 스크롤 기능의 적용 여부를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>기능 적용 여부를 나타내는 값입니다.</returns>
    public static bool GetEnableColumnScroll(DependencyObject target)
    {
        return (bool)target.GetValue(EnableColumnScrollProperty);
    }

    /// <summary>
    /// 열 단위 가로 스크롤 기능의 적용 여부를 설정합니다.
    /// </summary>
    /// <param name="target">의존 속성을 설정할 개체입니다.</param>
    /// <param name="value">설정할 기능 적용 여부를 나타내는 값입니다.</param>
    public static void SetEnableColumnScroll(DependencyObject target, bool value)
    {
        target.SetValue(EnableColumnScrollProperty, value);
    }

    /// <summary>
    /// 이전 열 이동 가능 여부를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>이전 열 이동 가능 여부를 나타내는 값입니다.</returns>
    public static bool GetCanScrollColumnLeft(DependencyObject target)
    {
        return (bool)target.GetValue(CanScrollColumnLeftProperty);
    }

    /// <summary>
    /// 다음 열 이동 가능 여부를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>다음 열 이동 가능 여부를 나타내는 값입니다.</returns>
    public static bool GetCanScrollColumnRight(DependencyObject target)
    {
        return (bool)target.GetValue(CanScrollColumnRightProperty);
    }

    /// <summary>
    /// 열 단위 가로 스크롤 버튼 표시 필요 여부를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>버튼 표시 필요 여부를 나타내는 값입니다.</returns>
    public static bool GetIsColumnScrollRequired(DependencyObject target)
    {
        return (bool)target.GetValue(IsColumnScrollRequiredProperty);
    }

    /// <summary>
    /// 현재 표시된 첫 열의 표시 순서를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>보이는 열 범위의 시작 표시 순서입니다.</returns>
    public static int GetFirstVisibleColumnIndex(DependencyObject target)
    {
        return (int)target.GetValue(FirstVisibleColumnIndexProperty);
    }

    /// <summary>
    /// 가로 스크롤 대상이 되는 고정되지 않은 열의 개수를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>스크롤 대상 열 개수입니다.</returns>
    public static int GetScrollableColumnCount(DependencyObject target)
    {
        return (int)target.GetValue(ScrollableColumnCountProperty);
    }

    /// <summary>
    /// 열 단위 가로 스크롤 기능 사용 여부 변경에 따라 라우트 명령 바인딩과 이벤트 구독을 정리합니다.
    /// </summary>
    /// <param name="d">이벤트를 통지한 개체입니다.</param>
    /// <param name="e">속성 변경 이벤트 데이터입니다.</param>
    private static void OnEnableColumnScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid)
        {
            return;
        }

        // Handlers and bindings are always removed first, so switching the flag on twice never
        // adds duplicate subscriptions or command bindings.
        grid.Loaded -= OnColumnScrollGridLoaded;
        grid.Unloaded -= OnColumnScrollGridUnloaded;

        DetachColumnScrollViewer(grid);
        RemoveColumnScrollBindings(grid);

        if (e.NewValue is not bool enabled || !enabled)
        {
            return;
        }

        grid.Loaded += OnColumnScrollGridLoaded;
        grid.Unloaded += OnColumnScrollGridUnloaded;

        AddColumnScrollBindings(grid);

        // When the flag is set after the grid has loaded, Loaded will not fire again, so the
        // viewer is attached now.
        if (grid.IsLoaded)
        {
            AttachColumnScrollViewer(grid);
        }
    }

    /// <summary>
    /// 지정한 <see cref="DataGrid"/>에 열 이동 라우트 명령 바인딩을 등록합니다.
    /// </summary>
    /// <param name="grid">명령 바인딩을 등록할 <see cref="DataGrid"/>입니다.</param>
    private static void AddColumnScrollBindings(DataGrid grid)
    {
        grid.CommandBindings.Add(new CommandBinding(ScrollColumnLeftCommand, OnColumnScrollExecuted, OnColumnScrollCanExecute));
        grid.CommandBindings.Add(new CommandBinding(ScrollColumnRightCommand, OnColumnScrollExecuted, OnColumnScrollCanExecute));
        grid.CommandBindings.Add(new CommandBinding(ScrollColumnFirstCommand, OnColumnScrollExecuted, OnColumnScrollCanExecute));
        grid.CommandBindings.Add(new CommandBinding(ScrollColumnLastCommand, OnColumnScrollExecuted, OnColumnScrollCanExecute));
    }

    /// <summary>
    /// 지정한 <see cref="DataGrid"/>에 등록된 열 이동 라우트 명령 바인딩을 제거합니다.
    /// </summary>
    /// <param name="grid">명령 바인딩을 제거할 <see cref="DataGrid"/>입니다.</param>
    private static void RemoveColumnScrollBindings(DataGrid grid)
    {
        // The loop runs backwards so that RemoveAt does not shift the indexes still to be checked.
        for (var index = grid.CommandBindings.Count - 1; index >= 0; index--)
        {
            if (grid.CommandBindings[index].Command is RoutedUICommand routedCommand
                && IsColumnScrollCommand(routedCommand))
            {
                grid.CommandBindings.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// 열 단위 스크롤에서 사용하는 라우트 명령 여부를 판정합니다.
    /// </summary>
    /// <param name="command">판정할 라우트 명령입니다.</param>
    /// <returns>열 단위 스크롤 명령 여부를 나타내는 값입니다.</returns>
    private static bool IsColumnScrollCommand(ICommand command)
    {
        return ReferenceEquals(command, ScrollColumnLeftCommand)
            || ReferenceEquals(command, ScrollColumnRightCommand)
            || ReferenceEquals(command, ScrollColumnFirstCommand)
            || ReferenceEquals(command, ScrollColumnLastCommand);
    }

    /// <summary>
    /// 열 단위 가로 스크롤 대상 격자의 로딩을 처리합니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 개체입니다.</param>
    /// <param name="e">라우트 이벤트 인수입니다.</param>
    private static void OnColumnScrollGridLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid grid)
        {
            AttachColumnScrollViewer(grid);
        }
    }

    /// <summary>
    /// 열 단위 가로 스크롤 대상 격자의 해제를 처리합니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 개체입니다.</param>
    /// <param name="e">라우트 이벤트 인수입니다.</param>
    private static void OnColumnScrollGridUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid grid)
        {
            DetachColumnScrollViewer(grid);
        }
    }

    /// <summary>
    /// 대상 <see cref="DataGrid"/>의 <see cref="ScrollViewer"/>를 찾아 상태 추적을 시작합니다.
    /// </summary>
    /// <param name="grid">열 스크롤을 추적할 데이터 격자입니다.</param>
    private static void AttachColumnScrollViewer(DataGrid grid)
    {
        // If a viewer is already stored, the handler stays as it is and only the state is
        // recomputed, so a repeated Loaded never subscribes ScrollChanged twice.
        if (grid.GetValue(ColumnScrollViewerProperty) is ScrollViewer)
        {
            RefreshColumnScrollState(grid);
            return;
        }

        var scrollViewer = FindDataGridScrollViewer(grid);
        if (scrollViewer is null)
        {
            return;
        }

        grid.SetValue(ColumnScrollViewerProperty, scrollViewer);
        scrollViewer.ScrollChanged += OnColumnScrollChanged;
        RefreshColumnScrollState(grid);
    }

    /// <summary>
    /// 대상 <see cref="DataGrid"/>의 스크롤 상태 추적을 종료합니다.
    /// </summary>
    /// <param name="grid">추적을 종료할 데이터 격자입니다.</param>
    private static void DetachColumnScrollViewer(DataGrid grid)
    {
        if (grid.GetValue(ColumnScrollViewerProperty) is ScrollViewer scrollViewer)
        {
            scrollViewer.ScrollChanged -= OnColumnScrollChanged;
            grid.SetValue(ColumnScrollViewerProperty, null);
        }
    }

    /// <summary>
    /// 내부 스크롤 이동 및 뷰 크기 변경에 맞추어 <see cref="DataGrid"/> 상태를 갱신합니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 격자 내부의 <see cref="ScrollViewer"/>입니다.</param>
    /// <param name="e">스크롤 통지 인수입니다.</param>
    private static void OnColumnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // The grid is found by walking up from the viewer, because the handler is shared by all
        // grids and gets only the viewer as sender.
        if (sender is ScrollViewer scrollViewer
            && FindOwnerDataGrid(scrollViewer) is { } grid)
        {
            RefreshColumnScrollState(grid);
        }
    }

    /// <summary>
    /// 요소의 가장 가까운 상위 <see cref="DataGrid"/>를 찾습니다.
    /// </summary>
    /// <param name="element">기준 요소입니다.</param>
    /// <returns>찾은 <see cref="DataGrid"/> 또는 없으면 <c>null</c>입니다.</returns>
    private static DataGrid? FindOwnerDataGrid(DependencyObject element)
    {
        for (DependencyObject? current = element; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is DataGrid grid)
            {
                return grid;
            }
        }

        return null;
    }

    /// <summary>
    /// 지정한 <see cref="DataGrid"/>에 연결된 가로 스크롤 표시 뷰를 가져옵니다.
    /// </summary>
    /// <param name="grid">스크롤 표시 뷰를 조회할 데이터 격자입니다.</param>
    /// <returns>연결된 <see cref="ScrollViewer"/> 또는 없으면 <c>null</c>입니다.</returns>
    public static ScrollViewer? GetColumnScrollViewer(DataGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        return grid.GetValue(ColumnScrollViewerProperty) as ScrollViewer ?? FindDataGridScrollViewer(grid);
    }

    /// <summary>
    /// 템플릿 또는 비주얼 트리에서 <see cref="DataGrid"/>의 스크롤 표시 뷰를 찾습니다.
    /// </summary>
    /// <param name="grid">스크롤 표시 뷰를 찾을 데이터 격자입니다.</param>
    /// <returns>찾은 <see cref="ScrollViewer"/> 또는 없으면 <c>null</c>입니다.</returns>
    private static ScrollViewer? FindDataGridScrollViewer(DataGrid grid)
    {
        // The viewer named in the template is tried first; otherwise a search of the visual tree
        // is used.
        if (grid.Template?.FindName("DG_ScrollViewer", grid) is ScrollViewer templateScrollViewer)
        {
            return templateScrollViewer;
        }

        return ScrollExtension.FindScrollViewer(grid);
    }

    /// <summary>
    /// 열 범위와 가로 스크롤 가능 상태를 계산하고 필요한 의존 속성만 갱신합니다.
    /// </summary>
    /// <param name="grid">상태를 계산할 데이터 격자입니다.</param>
    public static void RefreshColumnScrollState(DataGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        var scrollViewer = grid.GetValue(ColumnScrollViewerProperty) as ScrollViewer;
        var scrollableWidth = scrollViewer?.ScrollableWidth ?? 0;
        var current = scrollViewer?.HorizontalOffset ?? 0;
        // Offsets are doubles from layout, so half a pixel of tolerance stops rounding noise from
        // enabling a button.
        var hasHorizontalOverflow = scrollableWidth > ScrollTolerance;
        var requiresScroll = hasHorizontalOverflow;
        var canScrollLeft = requiresScroll && current > ScrollTolerance;
        var canScrollRight = requiresScroll && current < scrollableWidth - ScrollTolerance;
        var boundaries = GetColumnScrollOffsets(grid);
        var firstVisibleColumnIndex = 0;

        // The first visible column is the last boundary at or before the current offset, allowing
        // the tolerance. For example, with boundaries [0, 100, 180] and offset 120, it is index 1.
        for (var index = 0; index < boundaries.Count; index++)
        {
            if (boundaries[index] > current + ScrollTolerance)
            {
                break;
            }

            firstVisibleColumnIndex = index;
        }

        // The state is compared before it is written, so the global requery only fires when a
        // value that affects command availability has changed.
        var stateChanged = GetCanScrollColumnLeft(grid) != canScrollLeft
            || GetCanScrollColumnRight(grid) != canScrollRight
            || GetIsColumnScrollRequired(grid) != requiresScroll;

        grid.SetValue(CanScrollColumnLeftKey, canScrollLeft);
        grid.SetValue(CanScrollColumnRightKey, canScrollRight);
        grid.SetValue(IsColumnScrollRequiredKey, requiresScroll);
        grid.SetValue(FirstVisibleColumnIndexKey, firstVisibleColumnIndex);
        grid.SetValue(ScrollableColumnCountKey, boundaries.Count);

        if (stateChanged)
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// 표시 순서대로 정렬된 보이는 열을 고정 열 영역이 유지되는 범위의 스크롤 오프셋 목록으로 변환합니다.
    /// </summary>
    /// <param name="grid">스크롤 오프셋을 계산할 데이터 격자입니다.</param>
    /// <returns>고정되지 않은 첫 열부터 마지막 열까지의 좌측 오프셋 목록입니다.</returns>
    public static IReadOnlyList<double> GetColumnScrollOffsets(DataGrid grid)
    {
        ArgumentNullException.ThrowIfNull(grid);

        // Only visible columns count, in display order, so offsets follow what the user sees
        // rather than declaration order.
        var columns = grid.Columns
            .Where(c => c.Visibility == Visibility.Visible)
            .OrderBy(c => c.DisplayIndex)
            .ToList();

        var result = new List<double>(columns.Count);
        double total = 0;
        double frozenTotal = 0;

        // FrozenColumnCount is clamped to the number of visible columns so that hiding columns
        // cannot push the frozen count past the list.
        var frozenCount = Math.Max(0, Math.Min(grid.FrozenColumnCount, columns.Count));
        for (var index = 0; index < columns.Count; index++)
        {
            var width = columns[index].ActualWidth;
            if (index < frozenCount)
            {
                frozenTotal += width;
                total += width;
                continue;
            }

            // Each offset is measured from the end of the frozen block, because frozen columns
            // never scroll. For example, with widths 50 (frozen), 100 and 80, the result is [0,
            // 100].
            result.Add(total - frozenTotal);
            total += width;
        }

        return result;
    }

    /// <summary>
    /// 현재 위치에서 지정한 개수만큼 이전 또는 다음 열의 시작 위치로 스크롤합니다.
    /// </summary>
    /// <param name="grid">스크롤할 데이터 격자입니다.</param>
    /// <param name="columnDelta">이동할 열 개수입니다. 양수는 다음 열, 음수는 이전 열, 0은 현재 범위를 유지합니다.</param>
    /// <returns>스크롤 위치가 변경되어 스크롤이 실행되었으면 <c>true</c>, 이동할 곳이 없으면 <c>false</c>입니다.</returns>
    public static bool ScrollColumns(DataGrid grid, int columnDelta)
    {
        ArgumentNullException.ThrowIfNull(grid);

        if (columnDelta == 0)
        {
            return false;
        }

        var scrollViewer = grid.GetValue(ColumnScrollViewerProperty) as ScrollViewer
            ?? FindDataGridScrollViewer(grid);

        if (scrollViewer is null)
        {
            return false;
        }

        var current = scrollViewer.HorizontalOffset;
        var maximum = scrollViewer.ScrollableWidth;
        var boundaries = GetColumnScrollOffsets(grid);
        double target;

        if (columnDelta > 0)
        {
            // Going right selects the columnDelta-th boundary past the current offset. If fewer
            // boundaries remain, it goes to the maximum, so the last, partly shown column can
            // still be reached.
            var candidates = boundaries.Where(offset => offset > current + ScrollTolerance).Take(columnDelta).ToList();
            target = candidates.Count == columnDelta ? candidates[^1] : maximum;
        }
        else
        {
            // Going left counts back from the boundaries before the current offset. For example,
            // with boundaries [0, 100, 180], offset 180 and delta -1, the candidates are [0, 100],
            // so the target is 100. If the step would go before the first candidate, the target is
            // 0.
            var candidates = boundaries.Where(offset => offset < current - ScrollTolerance).ToList();
            var index = candidates.Count + columnDelta;
            target = index >= 0 && candidates.Count > 0 ? candidates[index] : 0;
        }

        // The target is clamped because a column boundary can lie beyond ScrollableWidth when the
        // last columns all fit in the viewport.
        target = Math.Clamp(target, 0, maximum);
        // Moves within the tolerance count as no move, so callers get false instead of a scroll
        // that changes nothing.
        if (Math.Abs(target - current) <= ScrollTolerance)
        {
            return false;
        }

        scrollViewer.ScrollToHorizontalOffset(target);
        return true;
    }

    /// <summary>
    /// 지정한 열의 시작 위치를 현재 가로 스크롤 뷰 안에 배치합니다.
    /// </summary>
    /// <param name="grid">스크롤할 데이터 격자입니다.</param>
    /// <param name="column">표시할 데이터 격자 열입니다.</param>
    /// <returns>스크롤 위치가 변경되어 이동이 실행되었으면 <c>true</c>, 변경되지 않았으면 <c>false</c>입니다.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="grid"/> 또는 <paramref name="column"/>이 <c>null</c>입니다.</exception>
    public static bool ScrollColumnIntoView(DataGrid grid, DataGridColumn column)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(column);

        var scrollViewer = grid.GetValue(ColumnScrollViewerProperty) as ScrollViewer
            ?? FindDataGridScrollViewer(grid);

        if (scrollViewer is null)
        {
            return false;
        }

        var columns = grid.Columns
            .Where(c => c.Visibility == Visibility.Visible)
            .OrderBy(c => c.DisplayIndex)
            .ToList();
        var frozenCount = Math.Max(0, Math.Min(grid.FrozenColumnCount, columns.Count));
        // The frozen count is subtracted because boundaries has no entries for frozen columns; a
        // frozen or hidden column gives a negative index and is rejected.
        var columnIndex = columns.IndexOf(column) - frozenCount;
        var boundaries = GetColumnScrollOffsets(grid);

        if (columnIndex < 0 || columnIndex >= boundaries.Count)
        {
            return false;
        }

        var target = Math.Clamp(boundaries[columnIndex], 0, scrollViewer.ScrollableWidth);
        if (Math.Abs(target - scrollViewer.HorizontalOffset) <= ScrollTolerance)
        {
            return false;
        }

        scrollViewer.ScrollToHorizontalOffset(target);
        return true;
    }

    /// <summary>
    /// 열 이동 라우트 명령을 실행할 수 있는지 판정합니다.
    /// </summary>
    /// <param name="sender">명령 대상 개체입니다.</param>
    /// <param name="e">실행 가능 여부 판정 인수입니다.</param>
    private static void OnColumnScrollCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        if (sender is not DataGrid grid)
        {
            return;
        }

        // Left and First share the left state and every other command uses the right state, so
        // First and Last are disabled at the matching edge.
        if (ReferenceEquals(e.Command, ScrollColumnLeftCommand)
            || ReferenceEquals(e.Command, ScrollColumnFirstCommand))
        {
            e.CanExecute = GetCanScrollColumnLeft(grid);
        }
        else
        {
            e.CanExecute = GetCanScrollColumnRight(grid);
        }

        e.Handled = true;
    }

    /// <summary>
    /// 열 이동 라우트 명령을 실행합니다.
    /// </summary>
    /// <param name="sender">명령 대상 개체입니다.</param>
    /// <param name="e">명령 실행 인수입니다.</param>
    private static void OnColumnScrollExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        if (sender is not DataGrid grid)
        {
            return;
        }

        var scrollViewer = grid.GetValue(ColumnScrollViewerProperty) as ScrollViewer
            ?? FindDataGridScrollViewer(grid);

        if (ReferenceEquals(e.Command, ScrollColumnLeftCommand))
        {
            ScrollColumns(grid, -ResolveColumnStep(e.Parameter));
        }
        else if (ReferenceEquals(e.Command, ScrollColumnRightCommand))
        {
            ScrollColumns(grid, ResolveColumnStep(e.Parameter));
        }
        else if (ReferenceEquals(e.Command, ScrollColumnFirstCommand))
        {
            // First and Last move straight to the ends, not to column boundaries.
            scrollViewer?.ScrollToHorizontalOffset(0);
        }
        else if (ReferenceEquals(e.Command, ScrollColumnLastCommand))
        {
            scrollViewer?.ScrollToHorizontalOffset(scrollViewer.ScrollableWidth);
        }

        e.Handled = true;
    }

    /// <summary>
    /// 명령 매개변수를 열 이동 개수로 해석하고 양수 값을 반환합니다.
    /// </summary>
    /// <param name="parameter">라우트 명령 매개변수입니다.</param>
    /// <returns>이동할 열 개수입니다. 잘못된 값은 1로 처리합니다.</returns>
    private static int ResolveColumnStep(object? parameter)
    {
        // A positive int or a numeric string sets the step; zero, negative or unparsable values
        // fall back to 1, so a command always moves at least one column.
        if (parameter is int count && count > 0)
        {
            return count;
        }

        if (parameter is string text && int.TryParse(text, out var parsed) && parsed > 0)
        {
            return parsed;
        }

        return 1;
    }

    /// <summary>
    /// 저장/복원에 사용할 식별 키를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>열 상태 식별 키입니다.</returns>
    public static string? GetSettingsKey(DependencyObject target)
    {
        return (string?)target.GetValue(SettingsKeyProperty);
    }

    /// <summary>
    /// 저장/복원에 사용할 식별 키를 설정합니다.
    /// </summary>
    /// <param name="target">의존 속성을 설정할 개체입니다.</param>
    /// <param name="value">설정할 식별 키입니다.</param>
    public static void SetSettingsKey(DependencyObject target, string? value)
    {
        target.SetValue(SettingsKeyProperty, value);
    }

    /// <summary>
    /// 열 상태를 영구 저장하는 <see cref="DataGrid"/> 식별 키를 관리하는 첨부 속성입니다. 키가 설정되면 표시 순서 · 폭 · 정렬을 <see cref="ISettingStore"/>에 저장하고 로드 시 복원합니다.
    /// </summary>
    public static readonly DependencyProperty SettingsKeyProperty = DependencyProperty.RegisterAttached(
        "SettingsKey",
        typeof(string),
        typeof(DataGridExtension),
        new PropertyMetadata(default(string), OnSettingsKeyChanged));

    /// <summary>
    /// 설정 키 변경 시 로드/언로드 구독을 제거하고 문자열 키가 있을 때만 재구독합니다.
    /// </summary>
    /// <param name="d">이벤트를 통지한 개체입니다.</param>
    /// <param name="e">속성 변경 이벤트 데이터입니다.</param>
    private static void OnSettingsKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid)
        {
            return;
        }

        grid.Loaded -= OnGridLoadedRestore;
        grid.Unloaded -= OnGridUnloadedSave;

        // Only a non-empty key subscribes again; null or an empty string leaves the grid without
        // saving or restoring.
        if (e.NewValue is string key && key.Length > 0)
        {
            grid.Loaded += OnGridLoadedRestore;
            grid.Unloaded += OnGridUnloadedSave;

            // When the key arrives after load, the restore runs at once because Loaded has already
            // fired.
            if (grid.IsLoaded)
            {
                RestoreColumnStates(grid);
            }
        }
    }

    /// <summary>
    /// <see cref="DataGrid"/> 로드 이벤트에서 저장된 열 상태를 복원합니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 개체입니다.</param>
    /// <param name="e">라우트 이벤트 인수입니다.</param>
    private static void OnGridLoadedRestore(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid grid)
        {
            RestoreColumnStates(grid);
        }
    }

    /// <summary>
    /// <see cref="DataGrid"/> 언로드 이벤트에서 현재 열 상태를 저장합니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 개체입니다.</param>
    /// <param name="e">라우트 이벤트 인수입니다.</param>
    private static void OnGridUnloadedSave(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid grid)
        {
            SaveColumnStates(grid);
        }
    }

    /// <summary>
    /// <see cref="DataGrid"/>의 열 표시 순서 · 폭 · 정렬 상태를 설정 저장소에 기록합니다.
    /// </summary>
    /// <param name="grid">상태를 저장할 <see cref="DataGrid"/>입니다.</param>
    public static void SaveColumnStates(DataGrid grid)
    {
        var key = GetSettingsKey(grid);
        var store = ContainerProvider.Resolve<ISettingStore>();
        if (key is null || store is null)
        {
            return;
        }

        var states = new List<DataGridColumnSetting>();
        for (var i = 0; i < grid.Columns.Count; i++)
        {
            var column = grid.Columns[i];
            states.Add(new DataGridColumnSetting
            {
                Id = ResolveColumnId(column, i),
                DisplayIndex = column.DisplayIndex,
                Width = column.Width.IsAuto ? 0 : column.Width.Value,
                WidthUnit = column.Width.UnitType.ToString(),
                SortDirection = column.SortDirection.HasValue ? (int)column.SortDirection.Value : null
            });
        }

        try
        {
            // The storage key is the grid key with a fixed prefix, so a grid's entries stay apart
            // from other settings.
            store.SetValue($"DataGridColumns.{key}", states);
        }
        catch (Exception ex)
        {
            Trace.TraceError($"[DataGridExtension] 열 상태 저장 실패({key}): {ex.Message}");
        }
    }

    /// <summary>
    /// 설정 저장소에 기록된 열 상태를 읽어 <see cref="DataGrid"/>에 표시 순서 · 폭 · 정렬 상태를 복원합니다.
    /// </summary>
    /// <param name="grid">상태를 복원할 <see cref="DataGrid"/>입니다.</param>
    public static void RestoreColumnStates(DataGrid grid)
    {
        var key = GetSettingsKey(grid);
        var store = ContainerProvider.Resolve<ISettingStore>();
        if (key is null || store is null)
        {
            return;
        }

        List<DataGridColumnSetting>? states;
        try
        {
            states = store.GetValue<List<DataGridColumnSetting>>($"DataGridColumns.{key}");
        }
        catch (Exception ex)
        {
            Trace.TraceError($"[DataGridExtension] 열 상태 복원 실패({key}): {ex.Message}");
            return;
        }

        if (states is null || states.Count == 0)
        {
            return;
        }

        var sortDescriptions = new List<SortDescription>();
        var displayIndexes = new List<(DataGridColumn Column, int DisplayIndex)>();
        for (var i = 0; i < grid.Columns.Count; i++)
        {
            var column = grid.Columns[i];
            // Columns are matched by their resolved id, not by position, so saved states still
            // apply after columns are reordered.
            var state = states.FirstOrDefault(s => s.Id == ResolveColumnId(column, i));
            if (state is null)
            {
                continue;
            }

            // A stored display index outside the current column range is ignored, so changing the
            // column set does not throw.
            if (state.DisplayIndex >= 0 && state.DisplayIndex < grid.Columns.Count)
            {
                displayIndexes.Add((column, state.DisplayIndex));
            }

            if (!double.IsNaN(state.Width) && state.Width >= 0
                && Enum.TryParse<DataGridLengthUnitType>(state.WidthUnit, out var widthUnit))
            {
                column.Width = new DataGridLength(state.Width, widthUnit);
            }

            if (state.SortDirection is { } raw
                && !string.IsNullOrEmpty(column.SortMemberPath))
            {
                var direction = (ListSortDirection)raw;
                column.SortDirection = direction;
                sortDescriptions.Add(new SortDescription(column.SortMemberPath!, direction));
            }
        }

        // Each assignment shifts the other columns, so the saved indexes are applied lowest first:
        // then every later one leaves the earlier ones in place.
        foreach (var (column, displayIndex) in displayIndexes.OrderBy(p => p.DisplayIndex))
        {
            column.DisplayIndex = displayIndex;
        }

        // Existing sort descriptions are replaced only when at least one saved sort applies;
        // otherwise the current sort is kept.
        if (sortDescriptions.Count > 0)
        {
            grid.Items.SortDescriptions.Clear();
            foreach (var sortDescription in sortDescriptions)
            {
                grid.Items.SortDescriptions.Add(sortDescription);
            }
        }
    }

    /// <summary>
    /// 열에 식별자를 부여합니다. 데이터 바인딩이 있으면 <see cref="DataGridColumn.SortMemberPath"/>, 아니면 헤더 텍스트, 둘 다 없으면 순서 기반 대체 식별자를 사용합니다.
    /// </summary>
    /// <param name="column">식별자를 조회할 열입니다.</param>
    /// <param name="index">열이 위치한 순서 인덱스입니다.</param>
    /// <returns>열 식별 문자열입니다.</returns>
    private static string ResolveColumnId(DataGridColumn column, int index)
    {
        // The id prefers SortMemberPath, then the header text, then "#index". Two columns with the
        // same header share an id and therefore the same saved state.
        if (column.SortMemberPath is { Length: > 0 } memberPath)
        {
            return memberPath;
        }

        if (column.Header?.ToString() is { Length: > 0 } header)
        {
            return header;
        }

        return $"#{index}";
    }

    /// <summary>
    /// Ctrl+V 붙여넣기 처리 사용 여부를 가져옵니다.
    /// </summary>
    /// <param name="target">의존 속성을 조회할 개체입니다.</param>
    /// <returns>적용 여부를 나타내는 값입니다.</returns>
    public static bool GetEnablePaste(DependencyObject target)
    {
        return (bool)target.GetValue(EnablePasteProperty);
    }

    /// <summary>
    /// Ctrl+V 붙여넣기 처리 사용 여부를 설정합니다.
    /// </summary>
    /// <param name="target">의존 속성을 설정할 개체입니다.</param>
    /// <param name="value">설정할 적용 여부를 나타내는 값입니다.</param>
    public static void SetEnablePaste(DependencyObject target, bool value)
    {
        target.SetValue(EnablePasteProperty, value);
    }

    /// <summary>
    /// 선택 셀을 기준으로 복사한 영역에 클립보드 텍스트(탭 구분 및 행 구분)를 쓰기 가능한 셀에 붙여넣는 기능의 적용 여부를 관리하는 첨부 속성입니다.
    /// </summary>
    public static readonly DependencyProperty EnablePasteProperty = DependencyProperty.RegisterAttached(
        "EnablePaste",
        typeof(bool),
        typeof(DataGridExtension),
        new PropertyMetadata(default(bool), OnEnablePasteChanged));

    /// <summary>
    /// 붙여넣은 값을 셀 바인딩 원본에 쓰기 위한 임시 요소의 바인딩 대상 첨부 속성입니다.
    /// </summary>
    private static readonly DependencyProperty CellProxyProperty = DependencyProperty.RegisterAttached(
        "CellProxy",
        typeof(object),
        typeof(DataGridExtension),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// 붙여넣기 키 이벤트 구독을 전환합니다.
    /// </summary>
    /// <param name="d">이벤트를 통지한 개체입니다.</param>
    /// <param name="e">속성을 변경한 데이터입니다.</param>
    private static void OnEnablePasteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid)
        {
            return;
        }

        // Old and new values are checked on their own, so a true-to-true change cannot leave the
        // handler subscribed twice.
        if (e.OldValue is true)
        {
            grid.PreviewKeyDown -= OnPasteKeyDown;
        }

        if (e.NewValue is true)
        {
            grid.PreviewKeyDown += OnPasteKeyDown;
        }
    }

    /// <summary>
    /// 선택한 셀에서 Ctrl+V를 누르면 클립보드 텍스트를 셀에 붙여넣습니다.
    /// </summary>
    /// <param name="sender">이벤트를 발생시킨 개체입니다.</param>
    /// <param name="e">이벤트 데이터입니다.</param>
    private static void OnPasteKeyDown(object sender, KeyEventArgs e)
    {
        // A text box editing a cell keeps its own paste at the caret.
        if (sender is not DataGrid grid
            || e.Key != Key.V
            || (Keyboard.Modifiers & ModifierKeys.Control) == 0
            || e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase)
        {
            return;
        }

        string? text;
        try
        {
            text = Clipboard.GetText();
        }
        catch (Exception ex)
        {
            Trace.TraceError($"[DataGridExtension] 클립보드 읽기 실패: {ex.Message}");
            return;
        }

        // The key is marked handled only when a cell changed, so the grid's default paste still
        // runs when nothing was written.
        if (PasteText(grid, text))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// 클립보드 텍스트(탭 구분 및 행 구분)를 선택한 셀부터 쓰기 가능한 셀에 기록합니다.
    /// </summary>
    /// <param name="grid">붙여넣기할 <see cref="DataGrid"/>입니다.</param>
    /// <param name="text">붙여넣을 텍스트입니다.</param>
    /// <returns>셀을 하나라도 변경했으면 <c>true</c>입니다.</returns>
    public static bool PasteText(DataGrid grid, string? text)
    {
        if (string.IsNullOrEmpty(text) || grid.CurrentCell.Column is null)
        {
            return false;
        }

        var columns = grid.Columns
            .Where(c => c.Visibility == Visibility.Visible)
            .OrderBy(c => c.DisplayIndex)
            .ToList();
        var startColumn = columns.IndexOf(grid.CurrentCell.Column);
        var startRow = grid.Items.IndexOf(grid.CurrentCell.Item);

        if (startColumn < 0 || startRow < 0)
        {
            return false;
        }

        // CRLF is folded to LF and trailing line breaks are dropped, so text copied from a
        // spreadsheet does not yield an empty last row; for example "1\t2\r\n3\t4\r\n" gives two
        // lines.
        var lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
        var changed = false;

        // Any pending row edit is committed first so the values written below are not overwritten
        // or discarded when that edit later ends.
        grid.CommitEdit(DataGridEditingUnit.Row, true);

        for (var i = 0; i < lines.Length; i++)
        {
            var rowIndex = startRow + i;
            if (rowIndex >= grid.Items.Count)
            {
                break;
            }

            var item = grid.Items[rowIndex];
            // The new-item placeholder row is not a real item, so pasting stops there instead of
            // writing into it.
            if (ReferenceEquals(item, CollectionView.NewItemPlaceholder))
            {
                break;
            }

            var tokens = lines[i].Split('\t');
            for (var j = 0; j < tokens.Length; j++)
            {
                var columnIndex = startColumn + j;
                if (columnIndex >= columns.Count)
                {
                    break;
                }

                var column = columns[columnIndex];
                // Read-only columns are skipped but still use up their token, so later tokens stay
                // aligned with their columns.
                if (column.IsReadOnly)
                {
                    continue;
                }

                if (TrySetCellValue(column, item, tokens[j]))
                {
                    changed = true;
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// 열의 클립보드 바인딩(또는 기본 형식)을 통해 대상 항목의 셀 값을 설정합니다.
    /// </summary>
    /// <param name="column">붙여넣기 대상 열입니다.</param>
    /// <param name="item">대상 행의 데이터 항목입니다.</param>
    /// <param name="text">붙여넣을 문자열입니다.</param>
    /// <returns>값 설정 성공 여부입니다.</returns>
    private static bool TrySetCellValue(DataGridColumn column, object item, string text)
    {
        if (column.ClipboardContentBinding is not Binding sourceBinding)
        {
            // Without a clipboard binding (a template column) nothing is written, so nothing
            // changed. Another binding kind is left to the column's own paste handling.
            if (column.ClipboardContentBinding is null)
            {
                return false;
            }

            column.OnPastingCellClipboardContent(item, text);
            return true;
        }

        // A fresh binding is built with the item as Source so the column's path and converter
        // settings apply to this one row without touching the column's own binding.
        var binding = new Binding(sourceBinding.Path?.Path ?? string.Empty)
        {
            Source = item,
            Converter = sourceBinding.Converter,
            ConverterParameter = sourceBinding.ConverterParameter,
            ConverterCulture = sourceBinding.ConverterCulture,
            StringFormat = sourceBinding.StringFormat,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        var proxy = new FrameworkElement();

        try
        {
            BindingOperations.SetBinding(proxy, CellProxyProperty, binding);
            // Setting the proxy property pushes the text back through the two-way binding, so the
            // converter's ConvertBack runs and the source property receives the converted value; a
            // conversion failure does not throw here, so this path still reports true.
            proxy.SetValue(CellProxyProperty, text);
            return true;
        }
        catch (Exception ex)
        {
            Trace.TraceError($"[DataGridExtension] 셀 쓰기 실패({sourceBinding.Path?.Path}): {ex.Message}");
            return false;
        }
        finally
        {
            // The binding is cleared in finally so the throwaway proxy does not keep a live
            // binding to the row item.
            BindingOperations.ClearBinding(proxy, CellProxyProperty);
        }
    }

    /// <summary>
    /// 보이는 열 · 현재 행을 CSV로 변환합니다. 포맷은 기본적으로 각 열의 <c>ClipboardContentBinding</c>/<c>OnCopyingCellClipboardContent</c>에 따릅니다.
    /// </summary>
    /// <param name="grid">변환할 <see cref="DataGrid"/>입니다.</param>
    /// <returns>CSV 문자열입니다.</returns>
    public static string ToCsv(DataGrid grid)
    {
        var columns = grid.Columns
            .Where(c => c.Visibility == Visibility.Visible)
            .OrderBy(c => c.DisplayIndex)
            .ToList();

        // The placeholder row is removed so that the export does not end with an empty line.
        var items = grid.Items.Cast<object>()
                             .Where(item => !ReferenceEquals(item, CollectionView.NewItemPlaceholder))
                             .ToList();

        var descriptors = columns
            .Select(column => new CsvColumn<object>(
                column.Header?.ToString() ?? string.Empty,
                column.OnCopyingCellClipboardContent))
            .ToList();

        return CsvExporter.ToCsv(items, descriptors);
    }
}

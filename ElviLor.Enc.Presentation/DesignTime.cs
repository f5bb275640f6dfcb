/*
 * Attached properties that take effect only when IsDesignMode is true, filling an element's
 * DataContext, text, background or ItemsSource with preview values. At run time each change
 * callback returns at once and leaves the element as it is. The DataContext and sample-item paths
 * build objects through DesignData.CreateWithServices and log a trace warning instead of throwing
 * when that fails. A static dictionary holds preview services registered by type, which
 * TryGetService looks up.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 디자이너 로드 시에만 적용되는 첨부 속성 모음
/// 순수 표시 속성만 다루며 런타임 경로에는 개입하지 않음
/// </summary>
public static class DesignTime
{
    #region DataContext 타입 지정

    /// <summary>
    /// 디자이너 전용 DataContext 타입
    /// </summary>
    public static readonly DependencyProperty DataContextTypeProperty =
        DependencyProperty.RegisterAttached("DataContextType", typeof(Type), typeof(DesignTime),
            new PropertyMetadata(null, OnDataContextTypeChanged));

    public static Type GetDataContextType(DependencyObject target) => (Type)target.GetValue(DataContextTypeProperty);

    public static void SetDataContextType(DependencyObject target, Type value) =>
        target.SetValue(DataContextTypeProperty, value);

    private static void OnDataContextTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Clearing the property (new value null) or attaching it to a non-FrameworkElement does
        // nothing, so a DataContext already set in design mode stays.
        if (!IsDesignMode || d is not FrameworkElement element || e.NewValue is not Type type)
        {
            return;
        }

        // Construction errors are caught so a failing preview type shows up only as a trace
        // warning and does not break the designer view.
        try
        {
            element.DataContext = DesignData.CreateWithServices(type, true);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(
                $"[DesignTime] DataContext 생성 실패({type.Name}): {ex.Message}");
        }
    }

    #endregion

    #region 표시 문자열

    /// <summary>
    /// 디자이너 전용 텍스트값이 설정되면 대상의 내용을 그 값으로 대체함
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.RegisterAttached("Text", typeof(string), typeof(DesignTime),
            new PropertyMetadata(null, OnTextChanged));

    public static string GetText(DependencyObject target) => (string)target.GetValue(TextProperty);

    public static void SetText(DependencyObject target, string value) => target.SetValue(TextProperty, value);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null value is ignored, so clearing the property does not restore the earlier content.
        if (!IsDesignMode || e.NewValue is not string text)
        {
            return;
        }

        // An element matching none of the cases is left unchanged.
        switch (d)
        {
            case TextBlock textBlock:
                textBlock.Text = text;
                break;
            case TextBox textBox:
                textBox.Text = text;
                break;
            // ContentControl covers buttons, labels and similar controls, whose Content is
            // replaced by the plain string.
            case ContentControl contentControl:
                contentControl.Content = text;
                break;
        }
    }

    #endregion

    #region 배경 브러시

    /// <summary>
    /// 디자이너 전용 브러시 — 런타임 팔레트 바인딩 대신 고정 표시색으로 자신의 요소에서 색을 인식할 수 있도록 함
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty =
        DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(DesignTime),
            new PropertyMetadata(null, OnBackgroundChanged));

    public static Brush GetBackground(DependencyObject target) => (Brush)target.GetValue(BackgroundProperty);

    public static void SetBackground(DependencyObject target, Brush value) => target.SetValue(BackgroundProperty, value);

    private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (!IsDesignMode || e.NewValue is not Brush brush)
        {
            return;
        }

        // Panel and Border do not derive from Control, so each needs its own case; other element
        // types are skipped.
        switch (d)
        {
            case Panel panel:
                panel.Background = brush;
                break;
            case Border border:
                border.Background = brush;
                break;
            case Control control:
                control.Background = brush;
                break;
        }
    }

    #endregion


    #region 예시 데이터(리스트 등)

    /// <summary>
    /// 디자이너 전용 첨부 속성 - 디자이너 로드 시 ItemsSource 를 지정된 개수의 샘플 개체로 채움, 런타임에는 ItemsSource 가 유일한 원천
    /// </summary>
    public static readonly DependencyProperty ItemsCountProperty =
        DependencyProperty.RegisterAttached("ItemsCount", typeof(int), typeof(DesignTime),
            new PropertyMetadata(0, OnItemsChanged));

    public static readonly DependencyProperty ItemTypeProperty =
        DependencyProperty.RegisterAttached("ItemType", typeof(Type), typeof(DesignTime),
            new PropertyMetadata(null, OnItemsChanged));

    public static int GetItemsCount(DependencyObject target) => (int)target.GetValue(ItemsCountProperty);

    public static void SetItemsCount(DependencyObject target, int value) => target.SetValue(ItemsCountProperty, value);

    public static Type GetItemType(DependencyObject target) => (Type)target.GetValue(ItemTypeProperty);

    public static void SetItemType(DependencyObject target, Type value) => target.SetValue(ItemTypeProperty, value);

    /// <summary>
    /// Shared by ItemsCount and ItemType, so the list is rebuilt whichever of the two is set,
    /// reading both current values; setting ItemType alone does nothing until ItemsCount is
    /// positive.
    /// </summary>
    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (!IsDesignMode || d is not ItemsControl items)
        {
            return;
        }

        var count = GetItemsCount(items);
        // Zero or a negative count leaves ItemsSource as it is rather than clearing it.
        if (count <= 0)
        {
            return;
        }

        try
        {
            var elementType = GetItemType(items);
            var samples = new List<object>(count);
            for (var index = 0; index < count; index++)
            {
                // Without an ItemType each sample is a numbered string, e.g. a count of 3 gives
                // three strings numbered 1, 2 and 3 from index + 1.
                samples.Add(elementType is null ? $"항목 {index + 1}" : DesignData.CreateWithServices(elementType, true));
            }

            // The whole list is built before it is assigned, so a failure partway leaves the
            // previous ItemsSource in place.
            items.ItemsSource = samples;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning($"[DesignTime] 샘플 항목 생성 실패: {ex.Message}");
        }
    }

    #endregion

    #region 디자이너 서비스 해석

    /// <summary>
    /// 디자이너 프리뷰용 서비스를 등록함
    /// </summary>
    public static void RegisterService<T>(T instance) where T : class
    {
        // The key is the type argument, not the instance's runtime type, so an object registered
        // as an interface is found under that interface.
        RegisterService(typeof(T), instance);
    }

    public static void RegisterService(Type serviceType, object instance)
    {
        if (serviceType is null)
        {
            throw new ArgumentNullException(nameof(serviceType));
        }

        // Indexer assignment means a second registration for the same type replaces the first
        // instead of throwing.
        RegisteredServices[serviceType] = instance ?? throw new ArgumentNullException(nameof(instance));
    }

    internal static bool TryGetService(Type serviceType, out object instance)
    {
        // Only an exact key match succeeds; base types or interfaces of a registered key are not
        // searched.
        return RegisteredServices.TryGetValue(serviceType, out instance);
    }

    #endregion

    #region 디자인 모드 감지

    // 처음 조회할 때 한 번만 평가함
    private static readonly Lazy<bool> LazyIsDesignMode = new(() =>
        DesignerProperties.GetIsInDesignMode(new DependencyObject()));

    /// <summary>
    /// The value is cached on first read, so every later check in the process gets the same answer.
    /// </summary>
    public static bool IsDesignMode => LazyIsDesignMode.Value;

    #endregion

    /// <summary>
    /// Shared by the whole process; no code here removes entries.
    /// </summary>
    private static readonly Dictionary<Type, object> RegisteredServices = new();
}

/*
 * Shows an overlay centred over an ItemsControl while it has no items and either an EmptyTemplate
 * or a non-empty EmptyText is set. The first time either property is set, the control is hooked to
 * its Items collection changes and its Loaded event, which call Update. Update compares the wanted
 * state with the adorner stored in a private attached property, and adds or removes the adorner on
 * the adorner layer only when they differ or a rebuild is asked for. TemplateOverlayAdorner hosts
 * a ContentPresenter that renders the template with the text as content, sized to the adorned
 * element.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// ItemsControl 이 항목 없이 비어있을 때 안내 오버레이를 표시하는 확장
/// </summary>
public static class EmptyStateExtension
{
    #region 첨부 속성

    public static readonly DependencyProperty EmptyTextProperty =
        DependencyProperty.RegisterAttached("EmptyText", typeof(string), typeof(EmptyStateExtension),
            new PropertyMetadata(null, OnEmptyChanged));

    public static string GetEmptyText(DependencyObject target) => (string)target.GetValue(EmptyTextProperty);

    public static void SetEmptyText(DependencyObject target, string value) =>
        target.SetValue(EmptyTextProperty, value);

    /// <summary>
    /// EmptyText보다 우선하는 직접 정의 템플릿
    /// </summary>
    public static readonly DependencyProperty EmptyTemplateProperty =
        DependencyProperty.RegisterAttached("EmptyTemplate", typeof(DataTemplate), typeof(EmptyStateExtension),
            new PropertyMetadata(null, OnEmptyChanged));

    public static DataTemplate GetEmptyTemplate(DependencyObject target) =>
        (DataTemplate)target.GetValue(EmptyTemplateProperty);

    public static void SetEmptyTemplate(DependencyObject target, DataTemplate value) =>
        target.SetValue(EmptyTemplateProperty, value);

    // AdornerLayer 미구성 등으로 어도너 부착이 실패해도 이후 변경 시 다시 시도하도록 부착 여부는 전적으로 AdornerProperty 로 판단
    public static bool IsOverlayVisible(DependencyObject target) =>
        target.GetValue(AdornerProperty) is not null;

    /// <summary>
    /// 내부적으로 사용하는 첨부 속성, 자신이 현재 화면에 표시 중인 어도너를 보관함 - 바인딩/첨부 속성으로 노출하지 않음
    /// </summary>
    private static readonly DependencyProperty AdornerProperty =
        DependencyProperty.RegisterAttached("Adorner", typeof(TemplateOverlayAdorner), typeof(EmptyStateExtension),
            new PropertyMetadata(null));

    /// <summary>
    /// CollectionChanged 중복 구독 방지
    /// </summary>
    private static readonly DependencyProperty HookedProperty =
        DependencyProperty.RegisterAttached("Hooked", typeof(bool), typeof(EmptyStateExtension),
            new PropertyMetadata(false));

    #endregion

    private static void OnEmptyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ItemsControl itemsControl)
        {
            return;
        }

        // The Hooked flag ensures the two lambdas are added once per control; this code never
        // removes them.
        if (!(bool)itemsControl.GetValue(HookedProperty))
        {
            itemsControl.SetValue(HookedProperty, true);
            ((INotifyCollectionChanged)itemsControl.Items).CollectionChanged +=
                (_, _) => Update(itemsControl);
            // Before the control is in a visual tree no adorner layer can be found and Update
            // returns early, so Loaded gives it another chance.
            itemsControl.Loaded +=
                (_, _) => Update(itemsControl);
        }

        // A new text or template replaces an overlay that is already shown.
        Update(itemsControl, rebuild: true);
    }

    private static void Update(ItemsControl itemsControl, bool rebuild = false)
    {
        // An empty string counts as no text, while a template alone is enough even without text.
        var shouldShow = itemsControl.Items.Count == 0 &&
                         (GetEmptyTemplate(itemsControl) is not null ||
                          GetEmptyText(itemsControl) is not (null or ""));

        var adorner = (TemplateOverlayAdorner)itemsControl.GetValue(AdornerProperty);
        // Nothing to do when the overlay's presence already matches the desired state, which keeps
        // repeated updates cheap, unless the shown overlay must be rebuilt.
        if (shouldShow == (adorner is not null) && !(rebuild && adorner is not null))
        {
            return;
        }

        // Returning before touching the stored adorner keeps AdornerProperty in step with what is
        // actually on the layer.
        var layer = AdornerLayer.GetAdornerLayer(itemsControl);
        if (layer is null)
        {
            return;
        }

        // The shown adorner is removed and a fresh one built, so a changed text or template is
        // never applied to the old overlay in place.
        if (adorner is not null)
        {
            layer.Remove(adorner);
            itemsControl.ClearValue(AdornerProperty);
        }

        if (shouldShow)
        {
            // A set template takes precedence; otherwise the default template shows the text.
            var template = GetEmptyTemplate(itemsControl) ?? CreateDefaultTemplate();
            var newAdorner = new TemplateOverlayAdorner(itemsControl, template,
                GetEmptyText(itemsControl) ?? string.Empty);
            layer.Add(newAdorner);
            itemsControl.SetValue(AdornerProperty, newAdorner);
        }
    }

    private static DataTemplate CreateDefaultTemplate()
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        // An empty Binding targets the DataContext, which the ContentPresenter sets to its
        // Content, here the EmptyText string.
        text.SetBinding(TextBlock.TextProperty, new Binding());
        text.SetValue(TextBlock.ForegroundProperty, Brushes.Gray);
        text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        text.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);

        return new DataTemplate { VisualTree = text };
    }
}

internal sealed class TemplateOverlayAdorner : Adorner
{
    private readonly ContentPresenter _presenter;

    public TemplateOverlayAdorner(UIElement adornedElement, DataTemplate template, object content)
        : base(adornedElement)
    {
        // Not hit-testable, so clicks and drops pass through to the control underneath.
        IsHitTestVisible = false;
        _presenter = new ContentPresenter
        {
            ContentTemplate = template,
            Content = content,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Together with the two overrides below, this makes the presenter the adorner's single
        // rendered child.
        AddVisualChild(_presenter);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _presenter;

    protected override Size MeasureOverride(Size constraint)
    {
        // The constraint is ignored in favour of the adorned element's rendered size, so the
        // presenter centres within the control's whole area.
        _presenter.Measure(AdornedElement.RenderSize);
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _presenter.Arrange(new Rect(finalSize));
        return finalSize;
    }
}

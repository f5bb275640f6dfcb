/*
 * Applies sort, group, filter and live-shaping settings from a CollectionViewConfig to an
 * ItemsControl's Items. Apply runs once when a config is attached and again each time that config
 * raises RefreshRequested. The subscribed delegate is stored in a private attached property, so
 * the same instance can be unsubscribed when the config is replaced or cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace ElviLor.Enc.Presentation;

/// <summary>
/// ItemsControl에 CollectionViewConfig를 attached property로 바인딩한다.
/// Sort/Filter/Group 변경 시 같은 뷰를 DeferRefresh 후 다시 적용한다.
/// </summary>
public static class CollectionViewOptions
{
    public static readonly DependencyProperty ConfigProperty =
        DependencyProperty.RegisterAttached(
            "Config",
            typeof(CollectionViewConfig),
            typeof(CollectionViewOptions),
            new PropertyMetadata(null, OnConfigChanged));

    private static readonly DependencyProperty RefreshHandlerProperty =
        DependencyProperty.RegisterAttached(
            "RefreshHandler",
            typeof(EventHandler),
            typeof(CollectionViewOptions));

    public static void SetConfig(DependencyObject target, CollectionViewConfig value)
        => target.SetValue(ConfigProperty, value);

    public static CollectionViewConfig? GetConfig(DependencyObject target)
        => (CollectionViewConfig?)target.GetValue(ConfigProperty);

    private static void OnConfigChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ItemsControl itemsControl)
        {
            return;
        }

        // Unsubscribing needs both the old config and the exact delegate stored for this control.
        if (e.OldValue is CollectionViewConfig oldConfig &&
            itemsControl.GetValue(RefreshHandlerProperty) is EventHandler oldHandler)
        {
            oldConfig.RefreshRequested -= oldHandler;
            itemsControl.ClearValue(RefreshHandlerProperty);
        }

        if (e.NewValue is not CollectionViewConfig newConfig)
        {
            return;
        }

        // The lambda captures this control and this config, so each control gets its own handler
        // even when several share one config.
        EventHandler handler = (_, _) => Apply(itemsControl, newConfig);
        newConfig.RefreshRequested += handler;
        itemsControl.SetValue(RefreshHandlerProperty, handler);

        Apply(itemsControl, newConfig);
    }

    private static void Apply(ItemsControl itemsControl, CollectionViewConfig config)
    {
        var view = itemsControl.Items;
        // DeferRefresh batches the clears and adds below, so the view refreshes once when the
        // using block ends instead of after each change.
        using (view.DeferRefresh())
        {
            // Sorts are cleared and rebuilt rather than accumulated; an empty SortBy removes all
            // sorting.
            view.SortDescriptions.Clear();
            foreach (var sort in config.SortBy)
            {
                view.SortDescriptions.Add(new SortDescription(
                    sort.PropertyName,
                    sort.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending));
            }

            // Grouping is only touched when the view supports it; otherwise the view is left
            // ungrouped.
            if (view.CanGroup)
            {
                view.GroupDescriptions.Clear();
                foreach (var propertyName in config.GroupBy)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(propertyName));
                }
            }

            // A null Filter removes any filtering.
            view.Filter = config.Filter;
        }

        // Live shaping is set after the deferred refresh has completed.
        ApplyLiveShaping(view, config);
    }

    private static void ApplyLiveShaping(ICollectionView view, CollectionViewConfig config)
    {
        // Views without live-shaping support keep only the static sort, group and filter.
        if (view is not ICollectionViewLiveShaping live)
        {
            return;
        }

        if (config.IsLiveShaping)
        {
            if (live.CanChangeLiveSorting)
            {
                live.LiveSortingProperties.Clear();
                foreach (var sort in config.SortBy)
                {
                    live.LiveSortingProperties.Add(sort.PropertyName);
                }

                // Live sorting is on only when there are sort keys; for example, an empty SortBy
                // turns it off.
                live.IsLiveSorting = config.SortBy.Count > 0;
            }

            if (live.CanChangeLiveFiltering)
            {
                // Live filtering is on only when a filter is present.
                live.IsLiveFiltering = config.Filter is not null;
            }
        }
        else
        {
            // With IsLiveShaping off, both modes are switched off explicitly, so a previous
            // config's live settings do not remain.
            if (live.CanChangeLiveSorting)
            {
                live.IsLiveSorting = false;
            }

            if (live.CanChangeLiveFiltering)
            {
                live.IsLiveFiltering = false;
            }
        }
    }
}

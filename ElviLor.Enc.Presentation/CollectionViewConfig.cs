using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ElviLor.Enc.Presentation;

/// <summary>One sort target: a property plus its direction.</summary>
public sealed class SortSpec
{
    /// <summary>
    /// The property name is not checked for null or existence.
    /// </summary>
    public SortSpec(string propertyName, bool descending = false)
    {
        PropertyName = propertyName;
        Descending = descending;
    }

    public string PropertyName { get; }
    public bool Descending { get; }
}

/// <summary>
/// Settings for an <see cref="ICollectionView"/>: a <see cref="Filter"/>,
/// ordered <see cref="SortBy"/> targets and ordered <see cref="GroupBy"/>
/// targets. It holds no data of its own; the host applies it to its view and
/// refreshes the view when <see cref="RefreshRequested"/> is raised.
/// </summary>
public class CollectionViewConfig
{
    /// <summary>
    /// Raised by <see cref="Refresh"/>, asking every view built from this
    /// configuration to refresh.
    /// </summary>
    public event EventHandler RefreshRequested;

    /// <summary>Predicate applied to each item; <see langword="null"/> = no filter.</summary>
    public Predicate<object> Filter { get; set; }

    /// <summary>
    /// Ordered sort targets; keys may mix directions.
    /// </summary>
    public IList<SortSpec> SortBy { get; } = new List<SortSpec>();

    /// <summary>Ordered group-by property names; empty = no grouping.</summary>
    public IList<string> GroupBy { get; } = new List<string>();

    /// <summary>
    /// Whether the host applies the configuration as live shaping on its view.
    /// </summary>
    public bool IsLiveShaping { get; set; }

    /// <summary>Raises <see cref="RefreshRequested"/>.</summary>
    public void Refresh() => RefreshRequested?.Invoke(this, EventArgs.Empty);
}

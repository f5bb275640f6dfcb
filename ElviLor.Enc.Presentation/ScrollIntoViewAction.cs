/*
 * Scrolls a ListBox or DataGrid target so one item is visible, the trigger's parameter if given
 * and otherwise the current selection; any other target type, or no item at all, does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>Brings the targeted list's selected (or the given) item into view.</summary>
public class ScrollIntoViewAction : TargetedTriggerAction<FrameworkElement>
{
    protected override void Invoke(object parameter)
    {
        switch (Target)
        {
            // This case also matches a ListView, which derives from ListBox.
            case ListBox list:
            {
                object item = parameter ?? list.SelectedItem;
                if (item != null)
                    list.ScrollIntoView(item);
                break;
            }
            case DataGrid grid:
            {
                object item = parameter ?? grid.SelectedItem;
                if (item != null)
                    grid.ScrollIntoView(item);
                break;
            }
        }
    }
}

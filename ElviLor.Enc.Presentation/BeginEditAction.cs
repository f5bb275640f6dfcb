using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Puts the targeted grid into edit mode on the parameter's row, selecting and
/// scrolling to it first so the cell editor appears on that row, not where the
/// grid last left its current cell.
/// </summary>
public class BeginEditAction : TargetedTriggerAction<FrameworkElement>
{
    protected override void Invoke(object parameter)
    {
        if (Target is not DataGrid grid)
            return;

        // With a null parameter, editing starts at whatever cell is current.
        if (parameter != null)
        {
            grid.SelectedItem = parameter;
            // The first column is used; a grid with no columns keeps its current cell, since
            // DataGridCellInfo throws on a null column.
            if (grid.Columns.Count > 0)
                grid.CurrentCell = new DataGridCellInfo(parameter, grid.Columns[0]);
            grid.ScrollIntoView(parameter);
        }

        grid.BeginEdit();
    }
}

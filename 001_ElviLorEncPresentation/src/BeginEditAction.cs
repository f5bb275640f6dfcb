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
            // The first column is used; a grid with no columns gets a cell with no column.
            grid.CurrentCell = new DataGridCellInfo(
                parameter, grid.Columns.Count > 0 ? grid.Columns[0] : null);
            grid.ScrollIntoView(parameter);
        }

        grid.BeginEdit();
    }
}

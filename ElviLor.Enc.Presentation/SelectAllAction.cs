using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>Focuses the targeted text box and selects its whole content.</summary>
public class SelectAllAction : TargetedTriggerAction<FrameworkElement>
{
    protected override void Invoke(object parameter)
    {
        // Focus comes first, so the selection is visible in the focused box; non-TextBox targets
        // are ignored.
        if (Target is TextBox box)
        {
            box.Focus();
            box.SelectAll();
        }
    }
}

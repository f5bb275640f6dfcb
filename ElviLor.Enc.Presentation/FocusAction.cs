using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Gives focus to the targeted element — for opening a dialog box or a grid for
/// editing, where focus matters and the caller decides when.
/// </summary>
public class FocusAction : TargetedTriggerAction<FrameworkElement>
{
    /// <summary>
    /// Without a Target nothing happens: Keyboard.Focus(null) would move focus away from the
    /// focused control.
    /// </summary>
    protected override void Invoke(object parameter)
    {
        if (Target == null)
            return;

        // Both calls: Focus() sets logical and keyboard focus where it can,
        // Keyboard.Focus() then sets keyboard focus explicitly.
        Target.Focus();
        Keyboard.Focus(Target);
    }
}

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
    /// Keyboard.Focus with a null Target is still called.
    /// </summary>
    protected override void Invoke(object parameter)
    {
        // Both calls: Focus() sets logical and keyboard focus where it can,
        // Keyboard.Focus() then sets keyboard focus explicitly.
        Target?.Focus();
        Keyboard.Focus(Target);
    }
}

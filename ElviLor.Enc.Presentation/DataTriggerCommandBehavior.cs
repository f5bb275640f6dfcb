using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Runs a command whenever an observed value satisfies a comparison against a
/// literal — the code-behind analogue of WPF's <c>DataTrigger</c>.
/// </summary>
/// <remarks>
/// <para>
/// The match itself stays declarative in XAML (<see cref="Binding"/>,
/// <see cref="Comparison"/> and <see cref="Value"/> are all ordinary
/// dependency properties). Only the <em>reaction</em> — running a
/// <see cref="System.Windows.Input.ICommand"/> — is code.
/// </para>
/// <para>
/// Fires once per <em>entry</em>: when the comparison goes
/// <c>false → true</c>, not on every property change that leaves it true.
/// Without a <see cref="Value"/>, it fires on every change of
/// <see cref="Binding"/>.
/// </para>
/// </remarks>
public class DataTriggerCommandBehavior : Behavior<DependencyObject>
{
    /// <summary>The value being watched.</summary>
    public static readonly DependencyProperty BindingProperty =
        DependencyProperty.Register(nameof(Binding), typeof(object), typeof(DataTriggerCommandBehavior),
            new PropertyMetadata(default(object), OnStateChanged));

    /// <summary>Relational operator applied between <see cref="Binding"/> and <see cref="Value"/>.</summary>
    public static readonly DependencyProperty ComparisonProperty =
        DependencyProperty.Register(nameof(Comparison), typeof(ComparisonCondition), typeof(DataTriggerCommandBehavior),
            new PropertyMetadata(ComparisonCondition.Equal, OnStateChanged));

    /// <summary>
    /// Sentinel for "not set", distinct from null, so an explicit null Value or CommandParameter
    /// can still be compared or passed.
    /// </summary>
    private static readonly object Unset = new();

    /// <summary>Literal compared against. Omit it to act on every change of <see cref="Binding"/>.</summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(object), typeof(DataTriggerCommandBehavior),
            new PropertyMetadata(Unset, OnStateChanged));

    /// <summary>The command to run when the comparison becomes true.</summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(DataTriggerCommandBehavior),
            new PropertyMetadata(null));

    /// <summary>
    /// Parameter passed to <see cref="Command"/>. Defaults to the value of
    /// <see cref="Binding"/>.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(DataTriggerCommandBehavior),
            new PropertyMetadata(Unset));

    /// <summary>
    /// Whether the last comparison held; a command runs only on a false-to-true change, so repeated
    /// notifications that stay true do nothing.
    /// </summary>
    private bool _lastResult;

    /// <summary>The value being watched.</summary>
    public object Binding
    {
        get { return GetValue(BindingProperty); }
        set { SetValue(BindingProperty, value); }
    }

    /// <summary>Relational operator applied between <see cref="Binding"/> and <see cref="Value"/>.</summary>
    public ComparisonCondition Comparison
    {
        get { return (ComparisonCondition)GetValue(ComparisonProperty); }
        set { SetValue(ComparisonProperty, value); }
    }

    /// <summary>Literal compared against. Omit it to act on every change of <see cref="Binding"/>.</summary>
    public object Value
    {
        get { return GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>The command to run when the comparison becomes true.</summary>
    public ICommand Command
    {
        get { return (ICommand)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// Parameter passed to <see cref="Command"/>. Defaults to the value of
    /// <see cref="Binding"/>.
    /// </summary>
    public object CommandParameter
    {
        get { return GetValue(CommandParameterProperty); }
        set { SetValue(CommandParameterProperty, value); }
    }

    /// <summary>
    /// Any of Binding, Comparison or Value changing re-evaluates, but without a Value only a
    /// Binding change counts as a trigger.
    /// </summary>
    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as DataTriggerCommandBehavior)?.Evaluate(e.Property == BindingProperty);
    }

    private void Evaluate(bool raisedByBinding)
    {
        object source = Binding;
        object literal = Value;

        if (literal == Unset)
        {
            // No comparison requested: the trigger is the source changing at
            // all.
            if (raisedByBinding)
                Execute(source);
            return;
        }

        // Changing Comparison or Value can also make the result true and fire the command, not
        // only a new Binding.
        bool result = Compare(source, literal, Comparison);
        if (result && !_lastResult)
            Execute(source);

        // Kept even when false, so the next entry into the matching state fires again.
        _lastResult = result;
    }

    /// <summary>
    /// An unset CommandParameter falls back to the watched value; a command that refuses CanExecute
    /// is skipped silently.
    /// </summary>
    private void Execute(object bindingValue)
    {
        ICommand command = Command;
        object parameter = CommandParameter;
        if (parameter == Unset)
            parameter = bindingValue;

        if (command != null && command.CanExecute(parameter))
            command.Execute(parameter);
    }

    /// <summary>
    /// Shared with StoryboardTriggerBehavior. A null left has no type, so the literal stays
    /// uncoerced and only Equal with a null literal can match.
    /// </summary>
    internal static bool Compare(object left, object right, ComparisonCondition condition)
    {
        // The literal arrives as a string from XAML, so coerce it to the
        // source's type before comparing. Without this, Equal on a number or
        // an enum would ask object.Equals(int, string) and be false on a match.
        right = CoerceToType(right, left?.GetType());

        switch (condition)
        {
            case ComparisonCondition.Equal:
                return Equals(left, right);
            case ComparisonCondition.NotEqual:
                return !Equals(left, right);
        }

        // Ordering needs an IComparable source and a non-null literal; otherwise every ordering
        // condition is false.
        if (left is not IComparable comparable || right == null)
            return false;

        int relation;
        try
        {
            // CompareTo throws ArgumentException when the literal kept its own type after a failed
            // coercion, for example int against "abc"; that counts as no match.
            relation = comparable.CompareTo(right);
        }
        catch (ArgumentException)
        {
            return false;
        }

        return condition switch
        {
            ComparisonCondition.LessThan => relation < 0,
            ComparisonCondition.LessThanOrEqual => relation <= 0,
            ComparisonCondition.GreaterThan => relation > 0,
            ComparisonCondition.GreaterThanOrEqual => relation >= 0,
            _ => false,
        };
    }

    // Converts the XAML literal to the source's type: enums by name, anything
    // else through Convert.ChangeType with the invariant culture. Anything that
    // cannot be converted keeps the literal as-is, which then fails the
    // comparison quietly rather than throwing.
    private static object CoerceToType(object value, Type targetType)
    {
        if (value == null || targetType == null || targetType.IsInstanceOfType(value))
            return value;

        try
        {
            // Enum names match case-insensitively; numeric text such as "2" parses as well.
            if (targetType.IsEnum && value is string enumText)
                return Enum.Parse(targetType, enumText, ignoreCase: true);

            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            return value;
        }
    }
}

/*
 * Adds four TextBox behaviours through attached properties: a gray watermark drawn by an adorner
 * while the text is empty, input filtering against a regular expression, a numeric-only switch
 * that sets that expression, and selecting all text on focus. Each callback adds or removes
 * handlers only on the transition between unset and set, so handlers are attached once. The filter
 * builds the text as it would read after typing, a space or a paste replaces the selection, and
 * blocks the input when that whole result fails to match.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ElviLor.Enc.Presentation;

public static class TextBoxExtension
{
    /// <summary>
    /// An optional minus, digits, at most one dot, then digits. Every part is optional, so partial
    /// entries such as empty, "-", "." or "12." pass while typing. Example: "-3.5" matches, while
    /// "1.2.3" and "3-" do not.
    /// </summary>
    private const string NumericPattern = @"^-?\d*\.?\d*$";

    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.RegisterAttached(
            "Watermark",
            typeof(string),
            typeof(TextBoxExtension),
            new PropertyMetadata(null, OnWatermarkChanged));

    public static readonly DependencyProperty InputPatternProperty =
        DependencyProperty.RegisterAttached(
            "InputPattern",
            typeof(string),
            typeof(TextBoxExtension),
            new PropertyMetadata(null, OnInputPatternChanged));

    public static readonly DependencyProperty IsNumericOnlyProperty =
        DependencyProperty.RegisterAttached(
            "IsNumericOnly",
            typeof(bool),
            typeof(TextBoxExtension),
            new PropertyMetadata(false, OnIsNumericOnlyChanged));

    public static readonly DependencyProperty SelectAllOnFocusProperty =
        DependencyProperty.RegisterAttached(
            "SelectAllOnFocus",
            typeof(bool),
            typeof(TextBoxExtension),
            new PropertyMetadata(false, OnSelectAllOnFocusChanged));

    public static void SetWatermark(DependencyObject target, string? value)
        => target.SetValue(WatermarkProperty, value);

    public static string? GetWatermark(DependencyObject target)
        => (string?)target.GetValue(WatermarkProperty);

    public static void SetInputPattern(DependencyObject target, string? value)
        => target.SetValue(InputPatternProperty, value);

    public static string? GetInputPattern(DependencyObject target)
        => (string?)target.GetValue(InputPatternProperty);

    public static void SetIsNumericOnly(DependencyObject target, bool value)
        => target.SetValue(IsNumericOnlyProperty, value);

    public static bool GetIsNumericOnly(DependencyObject target)
        => (bool)target.GetValue(IsNumericOnlyProperty);

    public static void SetSelectAllOnFocus(DependencyObject target, bool value)
        => target.SetValue(SelectAllOnFocusProperty, value);

    public static bool GetSelectAllOnFocus(DependencyObject target)
        => (bool)target.GetValue(SelectAllOnFocusProperty);

    private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
        {
            return;
        }

        // Handlers are attached when the value goes from null to a string and removed when it goes
        // back to null. A change between two strings keeps them and only redraws. Loaded is hooked
        // because there is no adorner layer before loading.
        if (e.OldValue is string && e.NewValue is null)
        {
            textBox.Loaded -= OnWatermarkStateChanged;
            textBox.TextChanged -= OnWatermarkStateChanged;
            UpdateWatermark(textBox);
            return;
        }

        if (e.OldValue is null && e.NewValue is string)
        {
            textBox.Loaded += OnWatermarkStateChanged;
            textBox.TextChanged += OnWatermarkStateChanged;
        }

        UpdateWatermark(textBox);
    }

    private static void OnWatermarkStateChanged(object sender, RoutedEventArgs e)
        => UpdateWatermark((TextBox)sender);

    /// <summary>
    /// Removes every WatermarkAdorner first so at most one exists, then adds one only when the
    /// watermark is non-empty and the text is empty. An empty watermark string keeps the handlers
    /// but draws nothing.
    /// </summary>
    private static void UpdateWatermark(TextBox textBox)
    {
        var layer = AdornerLayer.GetAdornerLayer(textBox);
        if (layer is null)
        {
            return;
        }

        var existing = layer.GetAdorners(textBox);
        if (existing is not null)
        {
            foreach (var adorner in existing)
            {
                if (adorner is WatermarkAdorner)
                {
                    layer.Remove(adorner);
                }
            }
        }

        var text = GetWatermark(textBox);
        if (!string.IsNullOrEmpty(text) && string.IsNullOrEmpty(textBox.Text))
        {
            layer.Add(new WatermarkAdorner(textBox, text));
        }
    }

    private sealed class WatermarkAdorner : Adorner
    {
        private readonly string _text;

        public WatermarkAdorner(TextBox adorned, string text)
            : base(adorned)
        {
            _text = text;
            // Not hit-testable, so clicks on the watermark reach the TextBox underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var textBox = (TextBox)AdornedElement;
            // Drawn on one line in the TextBox's font, size and flow direction. The width is
            // ActualWidth minus both paddings and 8, with a floor of 1. Example: a width of 120
            // with padding 2 on each side gives 108.
            var formatted = new FormattedText(
                _text,
                CultureInfo.CurrentUICulture,
                textBox.FlowDirection,
                new Typeface(
                    textBox.FontFamily,
                    textBox.FontStyle,
                    textBox.FontWeight,
                    textBox.FontStretch),
                textBox.FontSize,
                Brushes.Gray,
                VisualTreeHelper.GetDpi(textBox).PixelsPerDip)
            {
                MaxTextWidth = Math.Max(
                    1,
                    textBox.ActualWidth
                    - textBox.Padding.Left
                    - textBox.Padding.Right
                    - 8),
                MaxLineCount = 1,
            };

            drawingContext.DrawText(
                formatted,
                new Point(textBox.Padding.Left + 4, textBox.Padding.Top + 2));
        }
    }

    /// <summary>
    /// True sets InputPattern to NumericPattern and false sets it to null, replacing whatever
    /// pattern InputPattern held, including one set directly.
    /// </summary>
    private static void OnIsNumericOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => SetInputPattern(d, e.NewValue is true ? NumericPattern : null);

    private static void OnInputPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
        {
            return;
        }

        // Same transition rule as the watermark. Switching from one pattern to another keeps the
        // handlers, which read the current pattern on every check.
        if (e.OldValue is string && e.NewValue is null)
        {
            textBox.PreviewTextInput -= OnPatternTextInput;
            textBox.PreviewKeyDown -= OnPatternKeyDown;
            DataObject.RemovePastingHandler(textBox, OnPatternPaste);
        }

        if (e.OldValue is null && e.NewValue is string)
        {
            textBox.PreviewTextInput += OnPatternTextInput;
            textBox.PreviewKeyDown += OnPatternKeyDown;
            DataObject.AddPastingHandler(textBox, OnPatternPaste);
        }
    }

    private static void OnPatternTextInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Marking the event handled discards the typed text.
        e.Handled = !IsResultValid(textBox, e.Text);
    }

    private static void OnPatternKeyDown(object sender, KeyEventArgs e)
    {
        // Space raises no PreviewTextInput, so it is checked here.
        if (e.Key == Key.Space)
        {
            e.Handled = !IsResultValid((TextBox)sender, " ");
        }
    }

    private static void OnPatternPaste(object sender, DataObjectPastingEventArgs e)
    {
        var textBox = (TextBox)sender;

        // Data with no Unicode text form is cancelled, as is text whose result fails the pattern.
        if (e.DataObject.GetData(DataFormats.UnicodeText) is not string pasted
            || !IsResultValid(textBox, pasted))
        {
            e.CancelCommand();
        }
    }

    private static bool IsResultValid(TextBox textBox, string incoming)
    {
        var pattern = GetInputPattern(textBox);
        if (string.IsNullOrEmpty(pattern))
        {
            return true;
        }

        // Builds the text as it would read after the input replaces the selection. Example: with
        // text "12", the caret at 2 and nothing selected, typing "a" gives "12a", which fails
        // NumericPattern, while "." gives "12." and passes.
        var result = textBox.Text
            .Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, incoming);
        return Regex.IsMatch(result, pattern, RegexOptions.CultureInvariant);
    }

    private static void OnSelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox textBox)
        {
            return;
        }

        // Reads the old and new values, so turning the flag off and on again leaves each handler
        // attached once.
        if (e.OldValue is true)
        {
            textBox.GotKeyboardFocus -= OnSelectAllGotFocus;
            textBox.PreviewMouseLeftButtonDown -= OnSelectAllMouseDown;
        }

        if (e.NewValue is true)
        {
            textBox.GotKeyboardFocus += OnSelectAllGotFocus;
            textBox.PreviewMouseLeftButtonDown += OnSelectAllMouseDown;
        }
    }

    private static void OnSelectAllGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        => ((TextBox)sender).SelectAll();

    /// <summary>
    /// While the TextBox lacks focus, the click focuses it, which selects all through
    /// GotKeyboardFocus. The click is then marked handled so the mouse-down does not place the
    /// caret and clear that selection. Once focused, later clicks act normally.
    /// </summary>
    private static void OnSelectAllMouseDown(object sender, MouseButtonEventArgs e)
    {
        var textBox = (TextBox)sender;

        if (!textBox.IsKeyboardFocusWithin)
        {
            textBox.Focus();
            e.Handled = true;
        }
    }
}

/*
 * Rebuilds a TextBlock's Inlines from two attached strings so that every case-insensitive
 * occurrence of the search text is drawn on the highlight brush. A change to Text, HighlightText
 * or HighlightBrush reruns the same OnChanged. OnChanged clears the Inlines and splits the text
 * into plain and highlighted Run pieces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// TextBlock 첨부 속성 기반 텍스트 강조. 원문(Text)에서 강조 텍스트(HighlightText)와
    /// 대소문자 구분 없이 일치하는 구간을 HighlightBrush 배경으로 표시한다.
    /// </summary>
    public static class HighlightExtension
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(HighlightExtension),
                new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty HighlightTextProperty =
            DependencyProperty.RegisterAttached("HighlightText", typeof(string), typeof(HighlightExtension),
                new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty HighlightBrushProperty =
            DependencyProperty.RegisterAttached("HighlightBrush", typeof(Brush), typeof(HighlightExtension),
                new PropertyMetadata(Brushes.Yellow, OnChanged));

        public static string? GetText(DependencyObject target) => (string?)target.GetValue(TextProperty);
        public static void SetText(DependencyObject target, string? value) => target.SetValue(TextProperty, value);

        public static string? GetHighlightText(DependencyObject target) => (string?)target.GetValue(HighlightTextProperty);
        public static void SetHighlightText(DependencyObject target, string? value) => target.SetValue(HighlightTextProperty, value);

        public static Brush? GetHighlightBrush(DependencyObject target) => (Brush?)target.GetValue(HighlightBrushProperty);
        public static void SetHighlightBrush(DependencyObject target, Brush? value) => target.SetValue(HighlightBrushProperty, value);

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock textBlock)
                return;

            string text = GetText(textBlock) ?? string.Empty;
            string highlight = GetHighlightText(textBlock) ?? string.Empty;

            // Inlines are cleared before the empty checks, so an empty Text leaves the TextBlock
            // blank and no stale runs survive.
            textBlock.Inlines.Clear();
            if (text.Length == 0)
                return;

            if (highlight.Length == 0)
            {
                textBlock.Inlines.Add(new Run(text));
                return;
            }

            var brush = GetHighlightBrush(textBlock);
            int index = 0;
            // Example: text "Hello hello" with highlight "lo" gives "Hel", "lo" (highlighted), "
            // hel", "lo" (highlighted). The search resumes after each match, so matches never
            // overlap. The loop ends because the highlight is never empty at this point.
            while (index < text.Length)
            {
                int match = text.IndexOf(highlight, index, StringComparison.OrdinalIgnoreCase);
                if (match < 0)
                {
                    textBlock.Inlines.Add(new Run(text[index..]));
                    break;
                }

                if (match > index)
                    textBlock.Inlines.Add(new Run(text[index..match]));

                // The run takes its characters from the original text, so the displayed casing is
                // the text's own, not the search string's.
                textBlock.Inlines.Add(new Run(text.Substring(match, highlight.Length)) { Background = brush });
                index = match + highlight.Length;
            }
        }
    }
}

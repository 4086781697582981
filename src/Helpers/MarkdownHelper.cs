/*
 * Renders a small subset of Markdown into WPF inlines through an attached string property on
 * TextBlock. Setting the property fires OnTextChanged, which clears the block and feeds the text
 * to ParseMarkdown. That method walks the matches of one regex, emitting plain Runs for the gaps
 * between matches and a styled inline for each match. Hyperlinks it creates are wired to
 * OnLinkNavigate, which hands the address to the operating system's shell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace ZendeRia.Helpers
{
    /// <summary>
    /// Attached property providing lightweight Markdown → WPF Inline rendering.
    /// <para>
    /// Usage: <c>&lt;TextBlock helpers:MarkdownHelper.Text="{Binding SomeProperty}"/&gt;</c>
    /// </para>
    /// <para>
    /// Supported syntax: <c>**bold**</c>, <c>*italic*</c>, <c>`monospace`</c>,
    /// <c>[label](https://url)</c> hyperlink, line breaks.
    /// </para>
    /// </summary>
    public static class MarkdownHelper
    {
        // ── Attached property ────────────────────────────────────────────────
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(MarkdownHelper),
                new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Get/Set accessor pair that XAML uses for the attached property; both accept only
        /// TextBlock.
        /// </summary>
        public static void SetText(TextBlock element, string value) =>
            element.SetValue(TextProperty, value);

        public static string? GetText(TextBlock element) =>
            (string?)element.GetValue(TextProperty);

        // ── Callback ─────────────────────────────────────────────────────────
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other element types are ignored; clearing before the empty check means setting null
            // or "" leaves the block with no content.
            if (d is not TextBlock tb) return;
            tb.Inlines.Clear();

            var text = e.NewValue as string;
            if (string.IsNullOrEmpty(text)) return;

            foreach (var inline in ParseMarkdown(text))
                tb.Inlines.Add(inline);
        }

        // ── Markdown parser ───────────────────────────────────────────────────
        // Regex alternation order matters — earlier groups win at the same position.
        private static readonly Regex Pattern = new(
            @"\*\*(.+?)\*\*|\*(.+?)\*|`(.+?)`|\[(.+?)\]\((https?://[^\)]+)\)|\r?\n",
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// One shared family with a fallback font, reused by every monospace Run.
        /// </summary>
        private static readonly FontFamily MonoFamily =
            new FontFamily("Consolas, Courier New");

        private static List<Inline> ParseMarkdown(string text)
        {
            var result = new List<Inline>();
            int pos = 0;

            // With the single-star group first, "**a**" would match as "**a*"; Singleline lets the
            // dot cross line breaks, so a newline between paired markers stays inside that span
            // instead of becoming a LineBreak.
            foreach (Match m in Pattern.Matches(text))
            {
                // Example: "Hi **x**\nok" gives Run "Hi " then Bold "x" (pos becomes 8), a
                // LineBreak (pos 9), and finally Run "ok" from the tail.
                if (m.Index > pos)
                    result.Add(new Run(text[pos..m.Index]));

                if (m.Value.StartsWith('\r') || m.Value.StartsWith('\n'))
                    result.Add(new LineBreak());
                else if (m.Groups[1].Success) // **bold**
                    result.Add(new Bold(new Run(m.Groups[1].Value)));
                else if (m.Groups[2].Success) // *italic*
                    result.Add(new Italic(new Run(m.Groups[2].Value)));
                else if (m.Groups[3].Success) // `monospace`
                    result.Add(new Run(m.Groups[3].Value) { FontFamily = MonoFamily });
                else if (m.Groups[4].Success) // [label](url)
                {
                    // The regex only captures http or https addresses that contain no closing
                    // parenthesis, so Uri construction receives an absolute URL; unmatched
                    // brackets stay plain text.
                    var hl = new Hyperlink(new Run(m.Groups[4].Value))
                    {
                        NavigateUri = new Uri(m.Groups[5].Value)
                    };
                    hl.RequestNavigate += OnLinkNavigate;
                    result.Add(hl);
                }

                // Advancing past the whole match, markers included, keeps the markers out of the
                // next plain Run.
                pos = m.Index + m.Length;
            }

            // Text after the last match, or the whole string when nothing matched, becomes one
            // final Run.
            if (pos < text.Length)
                result.Add(new Run(text[pos..]));

            return result;
        }

        private static void OnLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Open in system browser.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // UseShellExecute lets the shell open the URL with the default browser; marking the
            // event handled stops it from routing any further.
            e.Handled = true;
        }
    }
}

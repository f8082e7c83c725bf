/*
 * An attached string property that fills a TextBlock's Inlines by parsing the string as XAML
 * inline content, so markup such as Bold or LineBreak elements becomes formatted text. The value
 * is wrapped in a TextBlock element and loaded with XamlReader under the WPF presentation
 * namespace. The parsed inlines are then added to the target, and text that fails to parse is
 * shown as plain text.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace AllaRo.UI.Common.Controls
{
    public class TextBlockExtender
    {
        #region TextForInlines (attached property)

        public static readonly DependencyProperty TextForInlinesProperty = DependencyProperty.RegisterAttached("TextForInlines", typeof(string), typeof(TextBlockExtender),
            new FrameworkPropertyMetadata(string.Empty, OnTextForInlinesChanged));

        public static string GetTextForInlines(DependencyObject obj)
        {
            return (string)obj.GetValue(TextForInlinesProperty);
        }

        public static void SetTextForInlines(DependencyObject obj, string value)
        {
            obj.SetValue(TextForInlinesProperty, value);
        }

        private static void OnTextForInlinesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                var newValue = (String)e.NewValue;
                var oldValue = (String)e.OldValue;

                OnTextForInlinesChanged(textBlock, newValue, oldValue);
            }
        }

        private static void OnTextForInlinesChanged(TextBlock sender, string newValue, string oldValue)
        {
            // Clearing first makes each change replace the content, and a failed parse leaves only
            // the plain-text fallback.
            sender.Inlines.Clear();
            try
            {
                ParserContext context = new ParserContext();
                // Mapping the empty prefix lets the text use names such as Bold or Run without
                // declaring an xmlns.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                // Example: "Hi <Bold>you</Bold>" becomes <TextBlock>Hi
                // <Bold>you</Bold></TextBlock>, which yields a Run and a Bold inline. A null value
                // formats as an empty element and gives no inlines.
                string wrappedText = string.Format("<TextBlock>{0}</TextBlock>", newValue);
                MemoryStream stream = new MemoryStream();
                // Flush pushes the written bytes into the stream, and the position reset lets
                // XamlReader read from the start. Disposing the writer also closes the stream.
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(wrappedText);
                    writer.Flush();
                    stream.Position = 0;
                    TextBlock tb = XamlReader.Load(stream, context) as TextBlock;
                    if (tb != null)
                    {
                        Inline[] inlines = new Inline[tb.Inlines.Count];
                        tb.Inlines.CopyTo(inlines, 0);
                        sender.Inlines.AddRange(inlines);
                    }
                }
            }
            catch
            {
                // Any exception from parsing or adding lands here, and the raw string, markup
                // included, is shown as plain text.
                sender.Text = newValue; // Invalid xaml
            }
        }
        #endregion
    }
}

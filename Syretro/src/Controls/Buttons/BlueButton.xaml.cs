/*
 * A button that raises its own OnClick event on each Click and lets callers set the margin of the
 * template's "Text" element one side at a time.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syretro.Controls.Buttons
{
    public partial class BlueButton : Button
    {
        /// <summary>
        /// A struct field, so each setter edits one side in place and then pushes the whole margin
        /// to the template.
        /// </summary>
        private Thickness _textMargin;

        public BlueButton()
        {
            InitializeComponent();
            Click += (sender, e) =>
            {
                // Copied to a local so a handler removed between the check and the call cannot
                // leave it null.
                var handler = OnClick;
                if (handler != null)
                    handler(sender, e);
            };
        }

        /// <summary>
        /// Raised on each click, as Click is; the window wires this one.
        /// </summary>
        public new event RoutedEventHandler OnClick;

        /// <summary>
        /// TextLeft, TextTop, TextRight and TextBottom are the margin of the text inside the
        /// button.
        /// </summary>
        public double TextLeft
        {
            get { return _textMargin.Left; }
            set { _textMargin.Left = value; UpdateTextMargin(); }
        }

        public double TextTop
        {
            get { return _textMargin.Top; }
            set { _textMargin.Top = value; UpdateTextMargin(); }
        }

        public double TextRight
        {
            get { return _textMargin.Right; }
            set { _textMargin.Right = value; UpdateTextMargin(); }
        }

        public double TextBottom
        {
            get { return _textMargin.Bottom; }
            set { _textMargin.Bottom = value; UpdateTextMargin(); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applies sides that were set before the template existed, such as TextLeft given in
            // XAML.
            UpdateTextMargin();
        }

        private void UpdateTextMargin()
        {
            var text = GetTemplateChild("Text") as FrameworkElement;
            // The part is missing before the template is applied; the margin is then kept until
            // OnApplyTemplate.
            if (text != null)
                text.Margin = _textMargin;
        }
    }
}

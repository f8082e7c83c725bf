using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Syretro.Controls
{
    /// <summary>
    /// A borderless text box of the drop zone. RealText is the typed text; while the box is
    /// masked (by the RevealButton beside it) the screen shows one dot per character and typing
    /// edits RealText. Enter raises EnterPressed.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        private const char MaskCharacter = '\u25CF';

        public static readonly DependencyProperty RealTextProperty = DependencyProperty.Register("RealText", typeof(string),
            typeof(WatermarkTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((WatermarkTextBox)d).ShowRealText()));

        private static readonly Brush IncorrectPasswordBrush = new SolidColorBrush(Color.FromRgb(0x9B, 0x11, 0x11));

        private bool _masked;
        private bool _showingRealText;
        private bool _incorrectPassword;

        public WatermarkTextBox()
        {
            Background = new SolidColorBrush(Color.FromRgb(0xF3, 0x8F, 0x58));
            Foreground = Brushes.White;
            CaretBrush = Brushes.White;
            BorderThickness = new Thickness(0);
            FontSize = 16;
            Padding = new Thickness(10, 0, 33, 0);
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public event EventHandler<EventArgs> EnterPressed;

        public string RealText
        {
            get { return (string)GetValue(RealTextProperty); }
            set { SetValue(RealTextProperty, value); }
        }

        /// <summary>
        /// Marks the text as a wrong password.
        /// </summary>
        public bool IncorrectPassword
        {
            get { return _incorrectPassword; }
            set
            {
                _incorrectPassword = value;
                Foreground = value ? IncorrectPasswordBrush : Brushes.White;
            }
        }

        internal bool Masked
        {
            get { return _masked; }
            set
            {
                _masked = value;
                // Undo would bring back the dots of an earlier text.
                IsUndoEnabled = !value;
                ShowRealText();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (_showingRealText)
                return;

            // A masked box takes changes only through typing, so any other change (a dropped
            // text) is undone.
            if (_masked)
                ShowRealText();
            else
                RealText = Text;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (_masked && !string.IsNullOrEmpty(e.Text) && !char.IsControl(e.Text[0]))
            {
                ReplaceSelection(e.Text);
                e.Handled = true;
                return;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!_masked || e.Handled)
                return;

            // Space raises no text input in a text box; Back and Delete take one character when
            // nothing is selected.
            if (e.Key == Key.Space)
                ReplaceSelection(" ");
            else if (e.Key == Key.Back && (SelectionLength > 0 || SelectionStart > 0))
            {
                if (SelectionLength == 0)
                    Select(SelectionStart - 1, 1);
                ReplaceSelection(string.Empty);
            }
            else if (e.Key == Key.Delete && (SelectionLength > 0 || SelectionStart < Text.Length))
            {
                if (SelectionLength == 0)
                    Select(SelectionStart, 1);
                ReplaceSelection(string.Empty);
            }
            else
                return;

            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key != Key.Enter)
                return;

            var handler = EnterPressed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void ReplaceSelection(string text)
        {
            var start = SelectionStart;
            RealText = (RealText ?? string.Empty).Remove(start, SelectionLength).Insert(start, text);
            ShowRealText();
            CaretIndex = start + text.Length;
        }

        /// <summary>
        /// Puts RealText on the screen, as it is or masked, keeping the caret where it was.
        /// </summary>
        private void ShowRealText()
        {
            var realText = RealText ?? string.Empty;
            var shownText = _masked ? new string(MaskCharacter, realText.Length) : realText;
            if (Text == shownText)
                return;

            var caretIndex = CaretIndex;
            _showingRealText = true;
            Text = shownText;
            _showingRealText = false;
            CaretIndex = Math.Min(caretIndex, shownText.Length);
        }
    }
}

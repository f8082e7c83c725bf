using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Syretro.Common.Helpers;
using Syretro.Localization;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Syretro.Windows
{
    /// <summary>
    /// The standard Message Box.
    /// </summary>
    public partial class DMMessageBox
    {
        #region Dependency Properties

        /// <summary>
        /// Indentifies the Caption property.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Indentifies the Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DMMessageBox), 
                                        new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ButtonTextProperty.
        /// </summary>
        public static readonly DependencyProperty YesButtonTextProperty = 
            DependencyProperty.Register("YesButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ButtonTextProperty.
        /// </summary>
        public static readonly DependencyProperty NoButtonTextProperty =
            DependencyProperty.Register("NoButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Identifies the ButtonTextProperty.
        /// </summary>
        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.Register("CancelButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        #endregion

        #region Ctor

        private DMMessageBox()
        {
            InitializeComponent();

            // The window icon is loaded only on XP or later. The public constructor runs this one
            // first.
            if (SystemInfo.OsVersion >= ReadableOSVersion.WindowsXP)
            {
                // A missing or unreadable logo file is ignored, and the window keeps its default
                // icon.
                try
                {
                    // Window icon:
                    var iconUri = new Uri("pack://siteoforigin:,,,/Images/logo.ico", UriKind.Absolute);
                    Icon = BitmapFrame.Create(iconUri);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DMMessageBox"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The image.</param>
        public DMMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage image)
            : this()
        {
            // The title and message are bound to these properties. Setting them after
            // InitializeComponent updates the window directly.
            Text = message;
            Caption = caption;
            // Null or empty captions both fall back to the main window title.
            if (string.IsNullOrEmpty(Caption))
            {
                Caption = Texts.Current.MainWindowTitle;
            }
            // Buttons are set up before the image; the two steps touch separate elements, so their
            // order does not matter.
            SetupButtons(button);
            SetupImage(image);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts as None and stays None unless a button or the caller sets it, so closing from
        /// the title bar keeps the value set before ShowDialog.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.None;
        public MessageBoxResult Result
        {
            get { return _result; }
            set { _result = value; }
        }
        
        /// <summary>
        /// Gets or sets the text of this control.
        /// </summary>
        /// <value>The text.</value>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text of this control.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a text to display on this button.
        /// </summary>
        /// <value>The text.</value>
        public string YesButtonText
        {
            get { return (string)GetValue(YesButtonTextProperty); }
            set { SetValue(YesButtonTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a text to display on this button.
        /// </summary>
        /// <value>The text.</value>
        public string NoButtonText
        {
            get { return (string)GetValue(NoButtonTextProperty); }
            set { SetValue(NoButtonTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a text to display on this button.
        /// </summary>
        /// <value>The text.</value>
        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Shows/hide/label the buttons.
        /// </summary>
        /// <param name="buttons">Specifies the buttons.</param>
		private void SetupButtons(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                // OK shows only the first button, OKCancel also Cancel. Its label falls back to "OK"
                // through TargetNullValue when YesButtonText is null.
                case MessageBoxButton.OK:
                case MessageBoxButton.OKCancel:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    // Hidden, not Collapsed, keeps each button's slot in the StackPanel. The
                    // visible buttons keep the same positions in every layout.
                    Button_No.Visibility = Visibility.Hidden;
                    Button_Cancel.Visibility = buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNo:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_No.Visibility = Visibility.Visible;
                    Button_Cancel.Visibility = Visibility.Hidden;
                    Button_Yes.Focus();
                    break;

                // Any other value, YesNoCancel included, shows all three buttons.
                default:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_Cancel.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void SetupImage(MessageBoxImage image)
        {
            Icon icon;
            // MessageBoxImage aliases share values: Hand and Stop equal Error, Asterisk equals
            // Information, Exclamation equals Warning. They land in the matching case.
            switch (image)
            {
                case MessageBoxImage.Error:
                    icon = SystemIcons.Hand;
                    break;

                case MessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;

                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;

                case MessageBoxImage.Warning:
                    icon = SystemIcons.Exclamation;
                    break;

                // None and any unlisted value still get the Information icon, so the icon is
                // always shown.
                default:
                    icon = SystemIcons.Information;
                    break;
            }

            // Int32Rect.Empty converts the whole icon. The image element then scales it to 32x32.
            var imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            Image_Icon.Source = imageSource;
            Image_Icon.Visibility = Visibility.Visible;
        }
        #endregion

        #region Event Handlers

        private void Button_Yes_OnClick(object sender, RoutedEventArgs e)
        {
            // Every first-button layout reports Yes, including OK and OKCancel. Callers should
            // test for Yes, not OK.
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void Button_No_OnClick(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void Button_Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }
        #endregion
    }
}

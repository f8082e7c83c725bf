/*
 * Shows a WPF dialog that stands in for the standard message box. The public constructor first
 * runs the private one, which loads the XAML and may swap the window icon. It then fills in the
 * text and caption, picks which of the three buttons are shown and focused, and turns a system
 * icon into the dialog's image. Button labels are dependency properties that callers fill in after
 * construction. Each click handler stores a MessageBoxResult in Result and closes the window, so
 * the caller reads Result once ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Syretro.Common.Helpers;
using Syretro.Localization;

namespace Syretro.Windows
{
    /// <summary>
    /// Interaction logic for DMMessageBox.xaml
    /// </summary>
    public partial class DMMessageBox : Window
    {
        private DMMessageBox()
        {
            InitializeComponent();

            // Only Windows 8 and later get the replacement icon; on older systems the icon stays
            // as InitializeComponent left it.
            if (SystemInfo.OsVersion >= OsVersion.Windows_8)
            {
                // Any failure to load the icon is swallowed, so a missing icon file never stops
                // the dialog from opening.
                try
                {
                    var iconUri = new Uri("icons/application/windows8.ico", UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(iconUri);
                }
                catch
                {}
            }
        }

        /// <summary>
        /// The chained this() call must run first: ProcessMessageBoxButton and
        /// ProcessMessageBoxImage use named elements that exist only after InitializeComponent.
        /// </summary>
        public DMMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage image)
            : this()
        {
            Text = message;
            Caption = caption;

            // A null or empty caption, for example "", is replaced by the localized main window
            // title, so the title bar is never blank.
            if (string.IsNullOrEmpty(Caption))
            {
                Caption = Texts.Current.MainWindowTitle;
            }

            // Обрабатывем кнопки
            ProcessMessageBoxButton(button);

            // Обрабатываем иконки
            ProcessMessageBoxImage(image);
        }

        #region Свойства класса

        // Используем Dependency Property для поддержки привязок

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty YesButtonTextProperty =
            DependencyProperty.Register("YesButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty NoButtonTextProperty =
            DependencyProperty.Register("NoButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.Register("CancelButtonText", typeof(string), typeof(DMMessageBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Какую кнопку нажал пользователь
        /// </summary>
        public MessageBoxResult Result { get; set; }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string YesButtonText
        {
            get { return (string)GetValue(YesButtonTextProperty); }
            set { SetValue(YesButtonTextProperty, value); }
        }

        public string NoButtonText
        {
            get { return (string)GetValue(NoButtonTextProperty); }
            set { SetValue(NoButtonTextProperty, value); }
        }

        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// Maps the requested button set onto the fixed Yes, No and Cancel buttons. OK and OKCancel
        /// reuse the Yes button, so pressing it reports Yes rather than OK. The Yes button is
        /// visible and focused in every case.
        /// </summary>
        private void ProcessMessageBoxButton(MessageBoxButton boxButton)
        {
            switch (boxButton)
            {
                // OKCancel: Yes and Cancel are shown and No is collapsed.
                case MessageBoxButton.OKCancel:
                    YesButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    NoButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButton.YesNo:
                    YesButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    NoButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;

                // YesNoCancel shows all three buttons and focuses Yes after they are made visible.
                case MessageBoxButton.YesNoCancel:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    break;

                // Covers OK and any other value: only the Yes button stays visible.
                default:
                    YesButton.Visibility = Visibility.Visible;
                    YesButton.Focus();
                    NoButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Chooses a GDI system icon for the requested image. Asterisk, None and any unlisted value
        /// all fall back to the Information icon, so the image is always shown.
        /// </summary>
        private void ProcessMessageBoxImage(MessageBoxImage boxImage)
        {
            Icon icon;
            switch (boxImage)
            {
                case MessageBoxImage.Hand:
                    icon = SystemIcons.Hand;
                    break;
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Exclamation:
                    icon = SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Asterisk:
                    icon = SystemIcons.Information;
                    break;
                default:
                    icon = SystemIcons.Information;
                    break;
            }
            // Converts the native icon handle into a WPF bitmap. Int32Rect.Empty takes the whole
            // icon with no cropping.
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            IconImage.Source = imageSource;
            IconImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closing the window any other way, such as from the title bar, leaves Result at its
        /// default value None. Callers comparing against Yes therefore treat that as a refusal.
        /// </summary>
        private void Button_Yes_OnClick(object sender, RoutedEventArgs e)
        {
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
    }
}

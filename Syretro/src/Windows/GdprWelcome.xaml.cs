using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Syretro.Localization;

namespace Syretro.Windows
{
	/// <summary>
	/// Interaction logic for GdprWelcome.xaml
	/// </summary>
	public partial class GdprWelcome
	{
		public GdprWelcome()
		{
			// Инициализируем компоненты
			InitializeComponent();
		}

		/// <summary>
		/// Нажата ли экранная кнопка на этом окне
		/// </summary>
		public bool IsClosed { get; internal set; }

		private void AcceptTermsButton_OnClick(object sender, RoutedEventArgs e)
		{
			IsClosed = true;
			// Setting DialogResult makes ShowDialog return true to the caller. WPF allows it only
			// when this window was opened with ShowDialog.
			DialogResult = true;
			Close();
		}

		private void ExitButton_OnClick(object sender, RoutedEventArgs e)
		{
			DMMessageBox messageBox = new DMMessageBox
			(
				message: Texts.Current.SureToQuit,
				caption: Texts.Current.MainWindowTitle,
				button: MessageBoxButton.YesNo,
				image: MessageBoxImage.Exclamation
			)
			{
				Owner = this,
				YesButtonText = Texts.Current.Button_OK,
				NoButtonText = Texts.Current.Button_Cancel
			};
			messageBox.ShowDialog();

			// Only an explicit Yes quits. Closing the confirmation box in any other way leaves
			// Result at None and keeps the consent window open.
			if (messageBox.Result == MessageBoxResult.Yes)
			{
				// Shuts down the whole application, not just this window; DialogResult is never
				// set on this path.
				App.Current.Shutdown();
			}
		}

		/// <summary>
		/// Предоставляет возможность и двигать приложение не по шапке, а по любом фону
		/// </summary>
		private void MainBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void ReadPrivacyPolicyTextBlock_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			bool browserExist = OpenUrl("https://www.syretro.example/privacy-policy");

			if (!browserExist)
			{
				new DMMessageBox(
						message: Texts.Current.DefaultBrowserIsNotSet,
						caption: Texts.Current.MainWindowTitle,
						button: MessageBoxButton.OK,
						image: MessageBoxImage.Hand)
					{
						Owner = this,
						YesButtonText = Texts.Current.Button_OK
					}
					.ShowDialog();
			}
		}

		private void ReadTermsOfServiceTextBlock_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			bool browserExist = OpenUrl("https://www.syretro.example/terms-of-service");

			if (!browserExist)
			{
				new DMMessageBox(
						message: Texts.Current.DefaultBrowserIsNotSet,
						caption: Texts.Current.MainWindowTitle,
						button: MessageBoxButton.OK,
						image: MessageBoxImage.Hand)
					{
						Owner = this,
						YesButtonText = Texts.Current.Button_OK
					}
					.ShowDialog();
			}
		}

		/// <param name="url">Must begin with http:// or https://. If first method has an exception then any possible exceptions ignore. Try to use second method.</param>
		/// <returns>Default browser is available</returns>
		private bool OpenUrl(string url)
		{
			try
			{
				// Starting a URL goes through the shell, which opens the registered default
				// browser. If there is none it throws, and Internet Explorer is tried instead.
				Process.Start(url);

				return true;
			}
			catch
			{
				try
				{
					var startInfo = new ProcessStartInfo($@"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\Internet Explorer\iexplore.exe", url);

					Process.Start(startInfo);

					return true;
				}
				catch
				{
					// Both launches failed, so the caller shows the warning that no default
					// browser is set.
					return false;
				}
			}
		}
	}
}

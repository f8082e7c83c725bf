/*
 * Drives the main window of a file encryption tool: the user picks or drops files or a folder,
 * enters a password, and the window runs encryption or decryption through
 * FileServiceHelper.Current, then offers to save or open the result. Service events arrive in
 * ProcessStarted, ProgressChanged, ProcessFinished and the special and error handlers, and their
 * UI work is posted to the dispatcher to run the animations. Two TaskCompletionSource fields order
 * the progress animation: onDropTcs completes when the 3D slider has moved into place, and
 * onProgressTcs when it has reached its final position or the run was stopped; OnProgressDone only
 * runs after the latter. The restored flag tracks whether a finished result was saved or
 * deliberately left, and both Close and Start Over ask before discarding it. A DispatcherTimer
 * drives a particle effect whose emitter follows the slider's bottom margin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DMTracking.API;
using TormeBex.API;
using TormeBex.UI;
using Syretro.Common.Animations;
using Syretro.Common.Helpers;
using Syretro.Common.Helpers.UI;
using Syretro.Common.Logging;
using Syretro.Common.WCFClients.FileService;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Controls;
using Syretro.Controls.FilesViewer;
using Syretro.Localization;
using Syretro.Particles;
using Syretro.Windows;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using EventArgs = System.EventArgs;
using File = System.IO.File;
using ProgressChangedEventArgs = Syretro.Common.WCFClients.FileService.EventArguments.ProgressChangedEventArgs;

namespace Syretro
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : AdvancedWindow
	{
		/// <summary>
		/// Set by the service's SpecialEvent during a run and cleared in ProcessStarted;
		/// ShowCompleteView reads it to choose the open-folder ending instead of the save ending.
		/// </summary>
		private bool _specialEventRaised;
		/// <summary>
		/// True when the decrypt preview reports a zero result size; ScheduleEmptyResultFinish then
		/// starts the final slider slide when the process finishes.
		/// </summary>
		private bool InvalidateFileWrite;
		private long CompleteBytesPassed;
		/// <summary>
		/// Folder opened by OpenFolderButton_OnClick; set only by a successful save, to the chosen
		/// file's directory or to the copied folder.
		/// </summary>
		private string CompletePath;
		/// <summary>
		/// True from ProcessStarted until the progress sequence ends; the close button asks for
		/// confirmation while it is set.
		/// </summary>
		private bool _isProcessRunning;
		private static MainWindow _current;


		/// <summary>
		/// Items the user picked or dropped; an empty list marks the initial drop state, which the
		/// drag and drop handlers check.
		/// </summary>
		public static readonly DependencyProperty FilesDisplayListProperty = DependencyProperty.Register(
															"FilesDisplayList", typeof (FilesDisplayList), typeof (MainWindow), new PropertyMetadata(default(FilesDisplayList)));

		/// <summary>
		/// True when a single encrypted file was chosen; it selects the decrypt branch in
		/// CryptButton_OnClick and ValidatePaths, and the saved view after saving.
		/// </summary>
		public static readonly DependencyProperty IsDecryptViewProperty = DependencyProperty.Register(
											"IsDecryptView", typeof (bool), typeof (MainWindow),
											new PropertyMetadata(default(bool)));

		/// <summary>
		/// Remaining time in seconds, copied from each progress event that gets animated.
		/// </summary>
		public static readonly DependencyProperty ETAProperty = DependencyProperty.Register(
			"ETA", typeof (double), typeof (MainWindow), new PropertyMetadata(default(double)));


		/// <summary>
		/// Set once the slider has slid into its start position; progress before that is not
		/// animated. Stop and Start Over clear it.
		/// </summary>
		private bool _sliderReady;
		/// <summary>
		/// Set in ProcessStarted; progress is animated only while both this and _sliderReady are
		/// set.
		/// </summary>
		private bool _progressEnabled;
		/// <summary>
		/// Makes sure the 100 percent slide is scheduled at most once per run, even if several
		/// completion events arrive.
		/// </summary>
		private bool _finalStepScheduled;
		private bool InvalidateFileRead;
		/// <summary>
		/// Keeps OnTransitionToSliderCompleted from being subscribed again on later runs, which
		/// would run the slide-in more than once.
		/// </summary>
		private bool _sliderHandlerAttached;
		/// <summary>
		/// Completed by OnSliderMovedIn once the slider is in place; the final slide waits on it so
		/// it cannot start before the slide-in. Replaced with a fresh source in ProcessStarted and
		/// after each wait.
		/// </summary>
		private TaskCompletionSource<bool> onDropTcs = new TaskCompletionSource<bool>(false);
		/// <summary>
		/// Completed with true when the final slide finishes, or with false by StopButton_OnClick;
		/// ProcessFinished waits on it before calling OnProgressDone.
		/// </summary>
		private TaskCompletionSource<bool> onProgressTcs = new TaskCompletionSource<bool>(false);
		/// <summary>
		/// Set by the stop button and consumed once by OnProgressDone, which then returns to the
		/// password box without clearing its fields.
		/// </summary>
		private bool _isStopped;
		/// <summary>
		/// Path of the result the service produced, either a file or a folder; SaveButton_OnClick
		/// tells them apart with File.Exists.
		/// </summary>
		private string outputPath = string.Empty;
		/// <summary>
		/// Last slider storyboard; every new slide stops it first so two margin animations never
		/// act on Grid3DView at once.
		/// </summary>
		private Storyboard rollingAnim;
		private DispatcherTimer _frameTimer;
		/// <summary>
		/// Stops new particle spawns while the timer keeps updating the particles already alive.
		/// </summary>
		private bool _particlesStopped;
		private bool _frame3dControlLoaded;
		/// <summary>
		/// Where the next particle spawns; after the first spawn it follows the slider.
		/// </summary>
		private Point3D _frame3dLaserFirePosition;
		private double _frame3dDeltaTime;
		private double _frame3dElapsedTime;
		private int _frame3dPrevTickCount;
		private int _frame3dCurrentTickCount;
		private int _frame3dSmallRandom;
		private double _frame3dGravityValue;
		private int _frame3dRandomSeed;
		private ParticleSystemManager _particleSystemManager;
		private Random _random;
		/// <summary>
		/// False while a finished result is neither saved nor explicitly left; Close and Start Over
		/// prompt while it is false.
		/// </summary>
		private bool restored = true;

		public MainWindow()
		{
			FilesDisplayList = new FilesDisplayList();

			// Opens the shared service client and hooks its run events before the XAML is loaded;
			// SpecialEvent only raises a flag that ShowCompleteView reads at the end of the run.
			FileServiceHelper.Current.EnsureClientOpened();
			FileServiceHelper.Current.ProcessStarted += ProcessStarted;
			FileServiceHelper.Current.ProgressChanged += ProgressChanged;
			FileServiceHelper.Current.ProcessFinished += ProcessFinished;
			FileServiceHelper.Current.ErrorOccured += Current_ErrorOccured;
			FileServiceHelper.Current.SpecialEvent += (sender, args) => { _specialEventRaised = true; };

			InitializeComponent();

			// The icon is loaded from the packed resource only on Vista or later; any failure to
			// load it keeps the default icon.
			if (SystemInfo.OsVersion >= ReadableOSVersion.WindowsVista)
				try
				{
					Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Syretro;component/Resources/Icon16.ico", UriKind.Absolute));
				}
				catch
				{
				}

			// When the update check reports a feed, a modal update window is shown with it and a
			// dedicated 32 pixel icon.
			var updatesFramework = new UpdatesFramework();
			updatesFramework.AutoCheckUpdate(Application.Current.Dispatcher, rss =>
			{
				new TormeBexWindow(rss)
				{
					BigIconSource = new BitmapImage(new Uri("pack://application:,,,/Resources/fenrolia_updates_neutral_32.png"))
				}.ShowDialog();
			});

			TrackingFramework.Current.ApplicationStarted();
		}

		/// <summary>
		/// Returns the main window cast to MainWindow, reading it through a synchronous
		/// Send-priority dispatcher call when asked from another thread; null when there is no
		/// running Application or the main window is another type.
		/// </summary>
		public static MainWindow Current
		{
			get
			{
				if (Application.Current != null)
					return Application.Current.Dispatcher.CheckAccess()
						? Application.Current.MainWindow as MainWindow
						: Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Func<Window>(() => Application.Current.MainWindow)) as MainWindow;

				return null;
			}
		}

		public WindowSteps CurrentStep { get; set; }

		public FilesDisplayList FilesDisplayList
		{
			get { return (FilesDisplayList)GetValue(FilesDisplayListProperty); }
			set { SetValue(FilesDisplayListProperty, value); }
		}

		public bool IsDecryptView
		{
			get { return (bool)GetValue(IsDecryptViewProperty); }
			set { SetValue(IsDecryptViewProperty, value); }
		}


		public double ETA
		{
			get { return (double)GetValue(ETAProperty); }
			set { SetValue(ETAProperty, value); }
		}

		/// <summary>
		/// Pressing the left button on the main border lets the user drag the whole window.
		/// </summary>
		private void MainBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			// An unsaved result prompts first. Yes saves and continues once saved, Cancel aborts the
			// close, No discards the result.
			if (!restored)
			{
				var msg = string.Format(Texts.Current.RestoreMessage, Path.GetFileName(outputPath));
				var dmMsgbox = new DMMessageBox(msg, Texts.Current.MainWindowTitle, MessageBoxButton.YesNoCancel,
					MessageBoxImage.Exclamation);
				dmMsgbox.Result = MessageBoxResult.No;
				dmMsgbox.YesButtonText = Texts.Current.Button_Restore;
				dmMsgbox.NoButtonText = Texts.Current.Button_Leave;
				dmMsgbox.CancelButtonText = Texts.Current.Button_Cancel;
				dmMsgbox.ShowDialog();

				if (dmMsgbox.Result == MessageBoxResult.Yes)
				{
					SaveButton_OnClick(sender, new RoutedEventArgs());
					// A cancelled or failed save keeps the result and stops here.
					if (!restored)
						return;
				}
				else if (dmMsgbox.Result == MessageBoxResult.Cancel)
					return;
				else if (dmMsgbox.Result == MessageBoxResult.No)
					restored = true;
			}

			// Result starts as No, so only a different answer lets the shutdown go ahead while a
			// run is active.
			if (_isProcessRunning)
			{
				var msg = string.Format(Texts.Current.ExitMessage);
				var dmMsgbox = new DMMessageBox(msg, Texts.Current.MainWindowTitle, MessageBoxButton.YesNo,
					MessageBoxImage.Exclamation);
				dmMsgbox.Result = MessageBoxResult.No;
				dmMsgbox.YesButtonText = "Выйти";
				dmMsgbox.NoButtonText = Texts.Current.Button_Cancel;
				dmMsgbox.ShowDialog();

				if (dmMsgbox.Result == MessageBoxResult.No)
					return;
			}

			Application.Current.Shutdown();
		}

		/// <summary>
		/// Replaces the current list with the given paths; an empty list leaves the window
		/// untouched.
		/// </summary>
		private void AddFiles(List<string> paths)
		{
			if (paths.Count == 0)
				return;

			FilesDisplayList.Clear();
			foreach (var path in paths)
				FilesDisplayList.Add(path);

			// Only a lone item is probed: it opens decrypt view when the service reports it
			// encrypted, while several items or one plain item go to encrypt view.
			if (FilesDisplayList.Count == 1)
				if (FileServiceHelper.Current.IsFileCrypted(DriveHelper.GetRealPath(FilesDisplayList[0])))
				{
					DropZoneFileAdded(true);
					return;
				}

			DropZoneFileAdded(false);
		}

		private void DropZoneArea_OnOnFilesDrop(object sender, Common.Helpers.EventArgs<List<string>> e)
		{
			AddFiles(e.Parameter.ToList());
		}

		private void DropZone_OnOnAddFile(object sender, EventArgs e)
		{
			// Multi-select dialog starting in Documents; a cancelled dialog or an empty selection
			// changes nothing.
			var openFileDialog = new Microsoft.Win32.OpenFileDialog
			{
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				Multiselect = true
			};

			var result = openFileDialog.ShowDialog();

			if (result == null || !(bool)result)
				return;

			if (!openFileDialog.FileNames.Any())
				return;

			AddFiles(openFileDialog.FileNames.ToList());
		}

		private void DropZone_OnOnAddFolder(object sender, EventArgs e)
		{
			// A chosen folder becomes the only item and always opens encrypt view.
			var folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowseDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			if (folderBrowseDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;

			if (string.IsNullOrEmpty(folderBrowseDialog.SelectedPath))
				return;

			FilesDisplayList.Clear();
			FilesDisplayList.Add(folderBrowseDialog.SelectedPath);

			DropZoneFileAdded(false);
		}

		/// <summary>
		/// Switches the drop zone into icon view for the chosen items. Decrypt view clears any old
		/// password error and shows the stored hint after the localized label; encrypt view shows
		/// the lock image. Both refresh the description binding in both directions, request the
		/// items' size from the service and focus the password box.
		/// </summary>
		public void DropZoneFileAdded(bool crypted)
		{
			IsDecryptView = crypted;

			if (crypted)
			{
				DropZoneArea.SetPasswordError(false);
				var hint = FileServiceHelper.Current.GetHint(DriveHelper.GetRealPath(FilesDisplayList[0]));
				// An empty or missing hint leaves the previous hint text in place.
				if (!string.IsNullOrEmpty(hint))
					DropZoneArea.Hint = string.Format("{0}{1}", Texts.Current.DecryptView_Hint, hint);
			}
			else
			{
				Thumbnail.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/lock_big.png"));
			}

			DescriptionTextBlock.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
			DescriptionTextBlock.GetBindingExpression(TextBlock.TextProperty).UpdateSource();

			var fileList = FilesDisplayList.Select(DriveHelper.GetRealPath).ToList();
			FileServiceHelper.Current.GetItemsSize(fileList);
			DropZoneArea.TransformToIconView(crypted);
			DropZoneArea.FocusPass();
		}


		private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}


		/// <summary>
		/// Reveals the file list once the drop zone fades: lists and labels fade in, the file area
		/// slides to bottom margin 265 and the drop-zone background slides to top -90 while fading;
		/// CancelButton_OnClick plays the same elements back to their initial values.
		/// </summary>
		private void DropZone_OnFadeOutStarted(object sender, EventArgs e)
		{
			FilesListStatic.Opacity = 1;
			FilesListStatic.Visibility = Visibility.Visible;

			FilesListStatic.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();
			CompleteGrid.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();
			DescriptionTextBlock.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();

			InfoLabel.CreateAnimationList(this)
				.LinearFadeTo(toValue: 1)
				.Begin();

			FilesBackgroundGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(bottom: 265)
				.Begin();

			DropZoneBackgroundGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(top: -90)
				.EasingFadeOut(easingFunction: new CubicEase())
				.Begin();

			FilesCount.CreateAnimationList(this)
				.EasingMarginSlideTo(top: -40)
				.Begin();

			CryptButtonsPanel.CreateAnimationList(this)
				.EasingMarginSlideTo(bottom: 45, easingFunction: new CubicEase())
				.Begin();
		}

		/// <summary>
		/// Returns to the initial drop state: reverses the reveal animations, hides and resets the
		/// 3D view, restores the drop zone and empties the list, which makes dropping possible
		/// again.
		/// </summary>
		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			FilesListStatic.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();
			DescriptionTextBlock.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();
			InfoLabel.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();

			DropZoneBackgroundGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(top: -50)
				.EasingFadeIn(easingFunction: new CubicEase())
				.Begin();
			FilesBackgroundGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(bottom: 600)
				.Begin();
			FilesCount.CreateAnimationList(this)
				.EasingMarginSlideTo(top: 0)
				.Begin();
			CryptButtonsPanel.CreateAnimationList(this)
				.EasingMarginSlideTo(bottom: -50, easingFunction: new CubicEase())
				.Begin();

			Grid3DView.Visibility = Visibility.Collapsed;
			Grid3DView.Margin = new Thickness(0, 0, 0, 0);

			DropZoneArea.TransformToInitialView();
			FilesDisplayList.Clear();
		}

		/// <summary>
		/// Works on a copy of the real paths, so ValidatePaths can drop missing entries without
		/// touching the displayed list. Decrypt first renders the file icon at size 40 with the
		/// entered password, and a wrong password only marks the field. Encrypt builds one preview
		/// icon from all paths and passes password and hint. Both then swap the crypt buttons for
		/// the stop button and the percent text, which fades in 100 ms later.
		/// </summary>
		private void CryptButton_OnClick(object sender, RoutedEventArgs e)
		{
			var fromPath = FilesDisplayList.Select(DriveHelper.GetRealPath).ToList();

			if (fromPath.Count < 1)
				return;

			// Reset per run; only a decrypt preview with zero result size sets it again.
			InvalidateFileWrite = false;
			if (IsDecryptView)
			{
				var iconRes = PresentationImageHelper.GetFileIcon(DriveHelper.GetRealPath(FilesDisplayList[0]),
					DropZoneArea.Password, 40);

				if (iconRes.IncorrectPassword)
				{
					DropZoneArea.SetPasswordError(true);
					return;
				}
				DropZoneArea.SetPasswordError(false);

				if (!ValidatePaths(fromPath))
					return;

				Thumbnail.Source = PresentationImageHelper.Create(iconRes.Icon);
				// A zero-size result makes ScheduleEmptyResultFinish, not ProgressChanged, start
				// the final slide when the process finishes.
				InvalidateFileWrite = iconRes.ResultSize == 0;

				FileServiceHelper.Current.Decrypt(fromPath[0], DropZoneArea.Password);
			}
			else
			{
				if (!ValidatePaths(fromPath))
					return;

				var resultIconPreview = new IconPreview();
				resultIconPreview.Icon = PresentationImageHelper.GetPreviewBytes(fromPath);

				FileServiceHelper.Current.CryptEntries(fromPath, resultIconPreview, DropZoneArea.Password, DropZoneArea.Hint);
			}

			CryptButtonsPanel.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate { CryptButtonsPanel.Visibility = Visibility.Collapsed; });

			StopButton.Opacity = 0;
			StopButton.Visibility = Visibility.Visible;
			StopButton.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();

			PercentTextBlock.Opacity = 0;
			PercentTextBlock.Visibility = Visibility.Visible;
			var percentAnimation = PercentTextBlock.CreateAnimationList(this)
				.LinearFadeTo(toValue: 1);
			percentAnimation.BeginTime = TimeSpan.FromMilliseconds(100);
			percentAnimation.Begin();
		}


		/// <summary>
		/// The event parameter is the path of the produced result. SaveButton_OnClick, the restore
		/// prompt and the temp cleanup all read it later through outputPath.
		/// </summary>
		private void ProcessStarted(object sender, Common.Helpers.EventArgs<string> e)
		{
			outputPath = e.Parameter;

			// Resets the per-run flags and both wait sources before the progress view starts, so
			// leftovers from an earlier run cannot complete this run's waits.
			_progressEnabled = true;
			_finalStepScheduled = false;
			_specialEventRaised = false;
			InvalidateFileRead = false;
			_isProcessRunning = true;

			onDropTcs = new TaskCompletionSource<bool>();
			onProgressTcs = new TaskCompletionSource<bool>();

			// The UI work is posted to the dispatcher instead of being done inside the service
			// callback.
			Application.Current.Dispatcher.BeginInvoke(new Action(ShowProgressView));
		}

		/// <summary>
		/// Turns the drop zone into the slider; OnTransitionToSliderCompleted continues once that
		/// transition ends.
		/// </summary>
		private void ShowProgressView()
		{
			Thumbnail.Opacity = 1;
			DropZoneArea.TransformToSlider();

			if (!_sliderHandlerAttached)
			{
				_sliderHandlerAttached = true;
				DropZoneArea.TransitionToSliderCompleted += OnTransitionToSliderCompleted;
			}
		}

		/// <summary>
		/// Hides the drop zone, shows the 3D view, fades the info label after 1 s, slides the
		/// slider up to bottom margin 10 and starts the particle timer on first use. The slide's
		/// completion handler, OnSliderMovedIn, unblocks progress animation and the final step.
		/// </summary>
		private void OnTransitionToSliderCompleted(object sender, EventArgs e)
		{
			DropZoneArea.Visibility = Visibility.Collapsed;
			Grid3DView.Visibility = Visibility.Visible;

			InfoLabel.CreateAnimationList(this)
				.Wait(1000)
				.LinearFadeOut()
				.BeginSequential();

			if (rollingAnim != null)
				rollingAnim.Stop(this);

			rollingAnim = Grid3DView.CreateAnimationList(this)
				.LinearMarginSlideTo(bottom: 10)
				.Begin(OnSliderMovedIn);

			Init3dEvent();
			_particlesStopped = false;
		}

		private void OnSliderMovedIn(object sender, EventArgs e)
		{
			_sliderReady = true;
			// SetResult throws on a source that is already completed, so this relies on
			// ProcessStarted having given each run a fresh onDropTcs.
			onDropTcs.SetResult(true);
		}

		/// <summary>
		/// Maps percent to slider height as bottom margin 10 + 1.2 × percent, so 0 % gives 10, 50 %
		/// gives 70 and 99 % gives 128.8. Below 100 it animates only once the slider is ready and
		/// progress is enabled; at 100 it schedules the slide to 160 once per run.
		/// </summary>
		private void ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			var canAnimate = true;

			if (e.Percent < 100)
			{
				if (_sliderReady && _progressEnabled && canAnimate)
				{
					canAnimate = false;
					var percentOffset = 10 + e.Percent * 1.2;
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						Grid3DView.CreateAnimationList(this)
							.LinearMarginSlideTo(bottom: percentOffset)
							.Begin(delegate { canAnimate = true; });
						ETA = e.ETA.TotalSeconds;
					}));
				}
			}

			if (e.Percent >= 100 && canAnimate && !_finalStepScheduled)
			{
				_finalStepScheduled = true;

				// Waits for the slide-in first; ContinueWith gets no scheduler here, so the slide
				// itself is posted to the dispatcher, and its end releases onProgressTcs for
				// OnProgressDone.
				onDropTcs.Task.ContinueWith(t =>
				{
					onDropTcs = new TaskCompletionSource<bool>();
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						if (rollingAnim != null)
							rollingAnim.Stop(this);

						rollingAnim = Grid3DView.CreateAnimationList(this)
							.LinearMarginSlideTo(bottom: 160)
							.Begin(delegate { onProgressTcs.TrySetResult(true); });
						ETA = e.ETA.TotalSeconds;
					}));
				});
			}
		}

		/// <summary>
		/// Invoke runs the empty-result check synchronously on the UI thread; then OnProgressDone,
		/// with the run's success flag, is queued behind onProgressTcs on the synchronization
		/// context current in this handler.
		/// </summary>
		private void ProcessFinished(object sender, Common.Helpers.EventArgs<bool> e)
		{
			Application.Current.Dispatcher.Invoke(new Action(ScheduleEmptyResultFinish));

			onProgressTcs.Task.ContinueWith(t => OnProgressDone(e.Parameter),
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// When the items' size is zero or the decrypt result was reported empty, starts the final
		/// slide to 160 itself once the slider is in place, and clears _isProcessRunning when it
		/// ends. It runs through Invoke, so FromCurrentSynchronizationContext captures the UI
		/// context and the continuation can touch elements directly.
		/// </summary>
		private void ScheduleEmptyResultFinish()
		{
			if (FilesDisplayList.Size == 0 || InvalidateFileWrite)
			{
				onDropTcs.Task.ContinueWith(t =>
				{
					onDropTcs = new TaskCompletionSource<bool>();

					if (rollingAnim != null)
						rollingAnim.Stop(this);

					rollingAnim = Grid3DView.CreateAnimationList(this)
						.LinearMarginSlideTo(bottom: 160)
						.Begin(delegate
						{
							onProgressTcs.TrySetResult(true);
							_isProcessRunning = false;
						});
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// A failed or stopped run slides the slider back to 0, shows the password box again and
		/// stops spawning particles; the fields are cleared only after a failure, not after a user
		/// stop. A successful run shows the completion view.
		/// </summary>
		private void OnProgressDone(bool success)
		{
			// A fresh source for the next wait; ProcessStarted replaces it again at the next run.
			onProgressTcs = new TaskCompletionSource<bool>();
			_isProcessRunning = false;

			if (!success || _isStopped)
			{
				var stoppedByUser = _isStopped;
				_isStopped = false;

				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (rollingAnim != null)
						rollingAnim.Stop(this);

					rollingAnim = Grid3DView.CreateAnimationList(this)
						.LinearMarginSlideTo(bottom: 0)
						.Begin(delegate
						{
							Grid3DView.Visibility = Visibility.Collapsed;
							DropZoneArea.Visibility = Visibility.Visible;

							if (!stoppedByUser)
								DropZoneArea.ClearFields(IsDecryptView);

							DropZoneArea.TransformFromSliderToPassbox(IsDecryptView);
							_particlesStopped = true;
						});
				}));
				return;
			}

			Application.Current.Dispatcher.BeginInvoke(new Action(ShowCompleteView));
		}

		/// <summary>
		/// Two endings: after SpecialEvent the open-folder buttons appear and restored stays as it
		/// was; otherwise the save and start-over buttons appear with an elastic slide and restored
		/// turns false, so leaving asks first.
		/// </summary>
		private void ShowCompleteView()
		{
			Grid3DView.Visibility = Visibility.Collapsed;
			_particlesStopped = true;

			StopButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate { StopButton.Visibility = Visibility.Collapsed; });

			PercentTextBlock.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate { PercentTextBlock.Visibility = Visibility.Collapsed; });

			if (_specialEventRaised)
			{
				OpenFolderButton.Opacity = OpenFolderPanel.Opacity = StartOverButton.Opacity = 0;
				StartOverButton.Visibility = Visibility.Visible;
				OpenFolderButton.Visibility = OpenFolderPanel.Visibility = Visibility.Visible;

				OpenFolderButton.CreateAnimationList(this)
					.LinearFadeIn()
					.Begin();
				OpenFolderPanel.CreateAnimationList(this)
					.LinearFadeIn()
					.Begin();
				StartOverButton.CreateAnimationList(this)
					.LinearFadeIn()
					.Begin();
				return;
			}

			SaveButton.Opacity = StartOverButton.Opacity = 0;
			StartOverButton.Visibility = Visibility.Visible;
			SaveButton.Visibility = Visibility.Visible;

			// EaseOut with springiness 3 and one oscillation gives a single overshoot at the end
			// of each slide.
			var elasticEase = new ElasticEase
			{
				Springiness = 3,
				Oscillations = 1,
				EasingMode = EasingMode.EaseOut
			};

			Thumbnail.CreateAnimationList(this)
				.EasingMarginSlideTo(top: 48, easingFunction: elasticEase)
				.Begin();
			CompleteGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(top: 0, easingFunction: elasticEase)
				.Begin();
			SaveButton.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();
			StartOverButton.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();

			restored = false;
		}

		/// <summary>
		/// Sets InvalidateFileRead only when both parts of the error carry the wrong-password key;
		/// every other error is ignored here.
		/// </summary>
		private void Current_ErrorOccured(object sender, Common.Helpers.EventArgs<Tuple<string, string>> e)
		{
			if (e.Parameter.Item1 == "error.CryptoOperationWithWrongPasswordFound")
				if (e.Parameter.Item2 == "error.CryptoOperationWithWrongPasswordFound")
				{
					InvalidateFileRead = true;
				}
		}

		#region 3d animation

		/// <summary>
		/// Creates the 10 ms frame timer, a system of 200 yellow particles in the 3D model group,
		/// and a random generator seeded with this window's hash code. Init3dEvent calls it once.
		/// </summary>
		private void InitVertices3d()
		{
			_frameTimer = new DispatcherTimer();
			_frameTimer.Tick += OnFrame;
			_frameTimer.Interval = TimeSpan.FromMilliseconds(10);

			_frame3dLaserFirePosition = new Point3D(0, 0, 50);
			_frame3dPrevTickCount = Environment.TickCount;
			_particleSystemManager = new ParticleSystemManager();

			if (_particleSystemManager != null)
				Frame3dModelGroup.Children.Add(_particleSystemManager.CreateParticleSystem(200, Colors.Yellow));

			_random = new Random(GetHashCode());
		}

		/// <summary>
		/// Runs only on the first slide-in; later runs reuse the timer, which keeps ticking, and
		/// only toggle _particlesStopped.
		/// </summary>
		private void Init3dEvent()
		{
			if (_frame3dControlLoaded) return;

			_frame3dControlLoaded = true;
			InitVertices3d();
			_frameTimer.Start();
		}

		/// <summary>
		/// Each tick turns the time since the last tick into seconds (16 ms gives 0.016) to advance
		/// the particles, then the loop over 0, 20, 40, 60 and 80 spawns five particles unless
		/// spawning is stopped. Each spawn moves the emitter: x is (r1 − 0.5) × r2 × 10, strictly
		/// between −5 and 5, y sits 1.5 above the slider's current bottom margin, z is 0.5.
		/// </summary>
		private void OnFrame(object sender, EventArgs e)
		{
			_frame3dCurrentTickCount = Environment.TickCount;
			_frame3dDeltaTime = (_frame3dCurrentTickCount - _frame3dPrevTickCount) / 1000.0;
			_frame3dElapsedTime += _frame3dDeltaTime;
			_frame3dPrevTickCount = _frame3dCurrentTickCount;

			_particleSystemManager.Update((float)_frame3dDeltaTime);
			for (var i = 0; i < 100; i += 20)
			{
				if (!_particlesStopped)
				{
					_particleSystemManager.SpawnParticle(_frame3dLaserFirePosition, 1.0, Colors.Yellow,
						200.0, 12*_random.NextDouble());
					_frame3dLaserFirePosition =
						new Point3D(
							(_random.NextDouble() - 0.5)*_random.NextDouble()*10,
							1.5 + Grid3DView.Margin.Bottom,
							0.5);
				}
			}
		}

		#endregion


		private void StopButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Marks the stop for OnProgressDone and keeps further progress events from animating
			// the slider.
			_isStopped = true;
			_sliderReady = false;

			// Completes the progress wait with false, so OnProgressDone takes the stopped path and
			// restores the password box. A second click, or a final slide that already completed
			// the wait, leaves it as it is.
			onProgressTcs.TrySetResult(false);
			FileServiceHelper.Current.StopCryptProcess();

			StopButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate { StopButton.Visibility = Visibility.Collapsed; });

			PercentTextBlock.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate { PercentTextBlock.Visibility = Visibility.Collapsed; });

			// The crypt buttons come back at once, so the same items can be started again.
			CryptButtonsPanel.Visibility = Visibility.Visible;
			CryptButtonsPanel.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();
		}

		/// <summary>
		/// A file result asks for a target file, deletes an existing one first and copies with the
		/// shell's dialogs; a folder result is copied under its own name into a chosen folder. A
		/// successful copy sets CompletePath, marks the result restored and, in decrypt view, shows
		/// the saved view. Errors show a message, are logged and leave restored as it was.
		/// </summary>
		private void SaveButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (File.Exists(outputPath))
			{
				var sfd = new System.Windows.Forms.SaveFileDialog();
				sfd.CheckPathExists = true;
				sfd.OverwritePrompt = true;
				sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				sfd.FileName = Path.GetFileName(outputPath);
				// The default extension drops ".aes": for out.aes the extension becomes empty,
				// while report.txt keeps ".txt".
				sfd.DefaultExt = Path.GetExtension(outputPath).Replace(".aes", "");
				if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;

				// The dialog's overwrite prompt already confirmed the replacement; deleting first
				// reports a permission problem before any copying starts.
				if (File.Exists(sfd.FileName))
				{
					try
					{
						File.Delete(sfd.FileName);
					}
					catch (UnauthorizedAccessException erreur)
					{
						new DMMessageBox(Texts.Current.MessboxWindowDontHaveAPermission, Texts.Current.MainWindowTitle,
							MessageBoxButton.OK, MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK}.
							ShowDialog();
						Logger.Log(@"save error: " + erreur);
						return;
					}
					catch (Exception erreur)
					{
						new DMMessageBox(Texts.Current.MessboxWindowDontHaveAPermission, Texts.Current.MainWindowTitle,
							MessageBoxButton.OK, MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK}.
							ShowDialog();
						Logger.Log(@"save error: " + erreur);
						return;
					}
				}

				try
				{
					// UICancelOption.DoNothing returns without throwing when the user cancels the
					// shell dialog.
					Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(outputPath, sfd.FileName,
						Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
						Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);

					CompletePath = Path.GetDirectoryName(sfd.FileName);
					if (IsDecryptView)
						ShowSavedView();

					restored = true;
				}
				catch (Exception erreur)
				{
					new DMMessageBox(Texts.Current.Message_Copy_Save_Error, Texts.Current.MainWindowTitle, MessageBoxButton.OK,
						MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK}.ShowDialog();
					Logger.Log(@"save error: " + erreur);
				}
			}
			else
			{
				var fbd = new System.Windows.Forms.FolderBrowserDialog();
				fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

				if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return;

				if (string.IsNullOrEmpty(fbd.SelectedPath))
					return;
				try
				{
					var resultPath = Path.Combine(fbd.SelectedPath, Path.GetFileName(outputPath));
					Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(outputPath, resultPath,
						Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
						Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);

					CompletePath = resultPath;
					if (IsDecryptView)
						ShowSavedView();

					restored = true;
				}
				catch (UnauthorizedAccessException erreur)
				{
					new DMMessageBox(Texts.Current.MessboxWindowDontHaveAPermission, Texts.Current.MainWindowTitle, MessageBoxButton.OK,
						MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK}.ShowDialog();
					Logger.Log(@"save error: " + erreur);
				}
				catch (Exception erreur)
				{
					new DMMessageBox(Texts.Current.Message_Copy_Save_Error, Texts.Current.MainWindowTitle, MessageBoxButton.OK,
						MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK}.ShowDialog();
					Logger.Log(@"save error: " + erreur);
				}
			}
		}

		/// <summary>
		/// Same unsaved-result prompt as closing, without the file name. Afterwards it lowers the
		/// slider, restores and clears the drop zone, slides the result away, reuses
		/// CancelButton_OnClick for the rest of the reset, hides every completion button, parks the
		/// crypt buttons fully opaque at the hidden bottom margin and deletes the folder holding
		/// the last result.
		/// </summary>
		private void StartOverButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (!restored)
			{
				var msg = string.Format(Texts.Current.RestoreMessage, "");
				var dmMsgbox = new DMMessageBox(msg, Texts.Current.MainWindowTitle, MessageBoxButton.YesNoCancel,
					MessageBoxImage.Exclamation);
				dmMsgbox.Result = MessageBoxResult.No;
				dmMsgbox.YesButtonText = Texts.Current.Button_Restore;
				dmMsgbox.NoButtonText = Texts.Current.Button_Leave;
				dmMsgbox.CancelButtonText = Texts.Current.Button_Cancel;
				dmMsgbox.ShowDialog();

				if (dmMsgbox.Result == MessageBoxResult.Yes)
				{
					SaveButton_OnClick(sender, e);
					// A cancelled or failed save keeps the result and stops here.
					if (!restored)
						return;
				}
				else if (dmMsgbox.Result == MessageBoxResult.Cancel)
					return;
				else if (dmMsgbox.Result == MessageBoxResult.No)
					restored = true;
			}

			_sliderReady = false;

			Grid3DView.CreateAnimationList(this)
				.LinearMarginSlideTo(bottom: 0)
				.Begin();

			DropZoneArea.Visibility = Visibility.Visible;
			DropZoneArea.ClearFields(IsDecryptView);

			Thumbnail.CreateAnimationList(this)
				.LinearFadeOut()
				.EasingMarginSlideTo(top: -48, easingFunction: new CircleEase())
				.Begin();

			CompleteGrid.CreateAnimationList(this)
				.EasingMarginSlideTo(top: -50, easingFunction: new CircleEase())
				.Begin();

			CancelButton_OnClick(sender, e);

			SaveButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { SaveButton.Visibility = Visibility.Collapsed; });

			StartOverButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { StartOverButton.Visibility = Visibility.Collapsed; });

			OpenFolderPanel.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { OpenFolderPanel.Visibility = Visibility.Collapsed; });

			OpenFolderButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { OpenFolderButton.Visibility = Visibility.Collapsed; });

			OpenSavedFolderButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { OpenSavedFolderButton.Visibility = Visibility.Collapsed; });

			GiveawayPanel.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin(delegate(object o, EventArgs args) { GiveawayPanel.Visibility = Visibility.Collapsed; });

			// Matches the hidden position that CancelButton_OnClick slides to, so the next reveal
			// starts from below.
			CryptButtonsPanel.Margin = new Thickness(-3, 0, 0, -50);
			CryptButtonsPanel.Opacity = 1;
			CryptButtonsPanel.Visibility = Visibility.Visible;

			CleanDataFromTempDir(Path.GetDirectoryName(outputPath));
		}

		/// <summary>
		/// Asks the tracking framework for an id provider and does nothing without one. Otherwise
		/// it fills the offer address with version, OS, language and id, opens it through the
		/// shell, then resets as Start Over does, including its prompt.
		/// </summary>
		private void CompleteGiveaway_OnClick(object sender, RoutedEventArgs e)
		{
			var getLinkId = TrackingFramework.Current.ApplicationStarted(10062) as Func<string>;

			if (getLinkId == null)
				return;

			var openAddress = "http://giveaway.example/offers/syretro?appVersion={0}&osVersion={1}&lang={2}&appID={3}";

			var url = string.Format(openAddress, Settings.Version,
				SystemInfo.OsVersion, Settings.Current.Localization, getLinkId());

			Process.Start(url);

			StartOverButton_OnClick(sender, e);
		}

		/// <summary>
		/// Drops are taken only in the initial state with an empty list, and an accepted drop
		/// brings the window to the front; a drop while items are loaded shows a warning instead.
		/// </summary>
		private void MainWindow_OnDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				if (FilesDisplayList.Count == 0)
				{
					var files = (string[])e.Data.GetData(DataFormats.FileDrop);
					if (files != null && files.Length > 0)
					{
						AddFiles(files.ToList());

						Activate();

						return;
					}
				}
				else
				{
					var dmMsgbox = new DMMessageBox(Texts.Current.Message_AddFile_Warning, Texts.Current.MainWindowTitle,
						MessageBoxButton.OK, MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_OK, Owner = MainWindow1};
					dmMsgbox.ShowDialog();
				}
			}
		}

		/// <summary>
		/// The drop highlight and the Move effect apply only while the list is empty.
		/// </summary>
		private void MainWindow_OnDragEnter(object sender, DragEventArgs e)
		{
			if (FilesDisplayList.Count != 0)
				return;

			DropZoneArea.DropEffectEnter();

			e.Effects = DragDropEffects.Move;
		}

		private void MainWindow_OnDragLeave(object sender, DragEventArgs e)
		{
			if (FilesDisplayList.Count != 0)
				return;

			DropZoneArea.DropEffectLeave();
		}

		/// <summary>
		/// Enter in the password box starts the run like the crypt button, but never with an empty
		/// password.
		/// </summary>
		private void DropZoneArea_OnEnterPressed(object sender, System.EventArgs e)
		{
			if (string.IsNullOrEmpty(DropZoneArea.Password))
				return;

			CryptButton_OnClick(sender, new RoutedEventArgs());
		}

		/// <summary>
		/// Failures are logged and swallowed, so cleanup never interrupts the caller.
		/// </summary>
		private void CleanDataFromTempDir(string dirPath)
		{
			try
			{
				FileServiceHelper.Current.DeleteDirectory(dirPath);
			}
			catch (Exception erreur)
			{
				Logger.Log(@"file clean error: " + erreur);
			}
		}

		/// <summary>
		/// Stops both service processes, ignoring any error, then deletes the whole working
		/// directory.
		/// </summary>
		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				FileServiceHelper.Current.StopDecryptProcess();
			}
			catch
			{
			}

			try
			{
				FileServiceHelper.Current.StopCryptProcess();
			}
			catch
			{
			}

			var tempPath = WorkDirHelper.GetFullPath(Common.Entities.CryptSettings.WorkingDirectoryName);

			CleanDataFromTempDir(tempPath);
		}

		/// <summary>
		/// A path counts as missing when it is neither an existing file nor an existing folder.
		/// </summary>
		private static bool IsMissingPath(string path)
		{
			return !File.Exists(path) && !Directory.Exists(path);
		}

		/// <summary>
		/// Decrypt needs its single file to exist, otherwise the window resets. Encrypt resets when
		/// every path is gone; when only some are, the user may continue and the missing ones are
		/// removed from this list. Last, the working drive's free space must exceed
		/// FilesDisplayList.Size by 10485760 bytes, that is 10 × 1024 × 1024.
		/// </summary>
		private bool ValidatePaths(List<string> paths)
		{
			if (IsDecryptView)
			{
				if (!File.Exists(paths[0]))
				{
					var fileName = Path.GetFileName(paths[0]);
					new DMMessageBox(string.Format(Texts.Current.Message_Error_Crypto_FileIssue_Deleted, fileName), "",
						MessageBoxButton.OK, MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_Cancel}.ShowDialog();
					CancelButton_OnClick(this, new RoutedEventArgs());
					return false;
				}
			}
			else if (paths.Any(IsMissingPath))
			{
				var missingPath = paths.FirstOrDefault(IsMissingPath);

				if (paths.All(IsMissingPath))
				{
					new DMMessageBox(string.Format(Texts.Current.Message_Error_All_FileIssue_Deleted, missingPath), "",
						MessageBoxButton.OK, MessageBoxImage.Warning){YesButtonText = Texts.Current.Button_Cancel}.ShowDialog();
					CancelButton_OnClick(this, new RoutedEventArgs());
					return false;
				}

				var dmMsgbox = new DMMessageBox(string.Format(Texts.Current.Message_Error_FileIssue_Deleted, missingPath), "",
					MessageBoxButton.YesNo, MessageBoxImage.Warning);
				dmMsgbox.Result = MessageBoxResult.No;
				dmMsgbox.NoButtonText = Texts.Current.Message_Button_CancelEncryption;
				dmMsgbox.YesButtonText = Texts.Current.Message_Button_ContinueEncryption;
				dmMsgbox.ShowDialog();

				if (dmMsgbox.Result == MessageBoxResult.No)
					return false;

				foreach (var path in paths.Where(IsMissingPath).ToList())
					paths.Remove(path);
			}

			var freeSpace = DriveHelper.GetFreeSpace(WorkDirHelper.WorkDirectoryPath);
			// Example: 50 MiB free and a size of 45 MiB leave 5 MiB, under the margin, so the need
			// is 10 + 45 − 50 = 5 MiB and the text reads 5; whole megabytes are rounded down, and
			// a need of 1 MiB or less reads 1.
			if (freeSpace - FilesDisplayList.Size * 1.0 < 10485760.0)
			{
				var neededSpace = 10485760 + FilesDisplayList.Size - freeSpace;
				var neededText = "1";
				if (neededSpace > 1048576)
				{
					long neededMegabytes = neededSpace / 1024 / 1024;
					neededText = neededMegabytes.ToString("N0");
				}

				var driveRoot = Path.GetPathRoot(WorkDirHelper.WorkDirectoryPath);
				new DMMessageBox(string.Format(Texts.Current.Message_Error_NoFreeSpace, neededText, driveRoot),
					Texts.Current.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning)
				{
					YesButtonText = Texts.Current.Message_Button_CancelEncryption
				}.ShowDialog();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shown only after a decrypt-view save: fades out the result and save button, then fades
		/// in the saved-folder button and the giveaway panel.
		/// </summary>
		private void ShowSavedView()
		{
			Thumbnail.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();
			CompleteGrid.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();
			SaveButton.CreateAnimationList(this)
				.LinearFadeOut()
				.Begin();

			OpenSavedFolderButton.Opacity = 0;
			OpenSavedFolderButton.Visibility = Visibility.Visible;
			OpenSavedFolderButton.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();

			GiveawayPanel.Opacity = 0;
			GiveawayPanel.Visibility = Visibility.Visible;
			GiveawayPanel.CreateAnimationList(this)
				.LinearFadeIn()
				.Begin();
		}

		/// <summary>
		/// Opens CompletePath through the shell with the open verb.
		/// </summary>
		private void OpenFolderButton_OnClick(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo
			{
				FileName = CompletePath,
				UseShellExecute = true,
				Verb = "open"
			});
		}
	}
}

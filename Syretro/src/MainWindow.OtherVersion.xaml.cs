/*
 * Runs the main window of a file encryption and decryption workflow. Dropped or picked entries
 * fill FilesDisplayList, and a single encrypted file switches the window to the decrypt view. The
 * Crypt button checks the paths and free space, then hands the work to FileServiceHelper. The
 * service's ProcessStarted, ProgressChanged and ProcessFinished events move a slider by animating
 * DropZoneGrid's bottom margin. Two TaskCompletionSource fields keep those animations in order:
 * one completes when the first slide ends, the other when the final slide ends or Stop is pressed.
 * After that the window shows the result, saves or discards the output, and clears working folders
 * on Start Over and on closing.
 */
using System;
using System.Collections.Generic;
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
using Syretro.Common.Animations;
using Syretro.Common.Helpers;
using Syretro.Common.Helpers.UI;
using Syretro.Common.Logging;
using Syretro.Common.WCFClients.FileService;
using Syretro.Common.WCFClients.FileService.EventArguments;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Controls;
using Syretro.Controls.FilesViewer;
using Syretro.Localization;
using Syretro.Particles;
using Syretro.Windows;

namespace Syretro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : AdvancedWindow
    {
        #region Public properties

        /// <summary>
        /// Set when the 1500 ms entry slide started in ProcessStarted ends, and cleared by Stop and
        /// Start Over. While it is false, ProgressChanged starts no intermediate slides.
        /// </summary>
        private bool _sliderReady;
        /// <summary>
        /// Reset by ProcessStarted and set by the first progress event at or above 100 percent, so
        /// each run queues the final slide to 400 only once.
        /// </summary>
        private bool _finalStepScheduled;
        /// <summary>
        /// Set by the service's SpecialEvent and reset by ProcessStarted. ShowProcessResult shows
        /// the save controls when it is true and the continue layout when it is false.
        /// </summary>
        private bool needToSave;
        private bool _isProcessRunning;
        /// <summary>
        /// Set by ProcessStarted. ProgressChanged needs it before it animates any progress below
        /// 100 percent.
        /// </summary>
        private bool _progressEnabled;
        private bool wasFileChanged;
        /// <summary>
        /// Set during decryption when the icon lookup reports a result size of zero.
        /// ProcessFinished then runs its own long final slide, as it does for a list with size
        /// zero.
        /// </summary>
        private bool FilesDisplayListError;
        /// <summary>
        /// Makes sure the TransitionToSliderCompleted handler is added only once. Without it, each
        /// run would add one more handler, and one transition would repeat the slide and the
        /// particle start.
        /// </summary>
        private bool _sliderHandlerAttached;
        /// <summary>
        /// Set by Stop. The finish continuation copies it, clears it, and uses the copy to go back
        /// to the password box without clearing the fields.
        /// </summary>
        private bool stopRequested;
        private bool _particlesStopped;
        private bool _particlesStarted;
        /// <summary>
        /// Destination folder of the last successful save, opened by OpenFolderButton_OnClick.
        /// </summary>
        private string OpenFolderPath;
        /// <summary>
        /// The slider storyboard that is currently running. Each new slide stops it first, so two
        /// storyboards never animate DropZoneGrid's margin at the same time.
        /// </summary>
        private Storyboard progressbarCounterStoryboard;
        /// <summary>
        /// Ticks every 15 ms once StartParticles has run, and drives OnFrame.
        /// </summary>
        private DispatcherTimer _frameTimer;
        /// <summary>
        /// Where the next particle spawns. OnFrame spawns at this point and only then picks the
        /// next one.
        /// </summary>
        private Point3D _particlePosition;
        private double _deltaTime;
        private double _elapsedTime;
        /// <summary>
        /// Environment.TickCount from the previous frame. OnFrame subtracts it to get the frame
        /// time in seconds.
        /// </summary>
        private int _previousTickCount;
        private int _currentTickCount;
        private ParticleSystemManager _particleSystem;
        private Random _random;
        private WindowSteps _currentStep;

        /// <summary>
        /// Backs the bindable FilesDisplayList. Its default is null, and the constructor replaces
        /// it before InitializeComponent runs.
        /// </summary>
        public static readonly DependencyProperty FilesDisplayListProperty =
            DependencyProperty.Register("FilesDisplayList", typeof (FilesDisplayList), typeof (MainWindow), new PropertyMetadata(null));

        /// <summary>
        /// True when the single entry in the list is an encrypted file. Set only by
        /// DropZoneFileAdded, and read by the crypt, save and reset paths to pick the decrypt
        /// behaviour.
        /// </summary>
        public static readonly DependencyProperty IsDecryptViewProperty =
            DependencyProperty.Register("IsDecryptView", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Remaining time in seconds, copied from progress events. It is always set inside a
        /// dispatcher call because a DependencyProperty must be written on the UI thread.
        /// </summary>
        public static readonly DependencyProperty ETAProperty =
            DependencyProperty.Register("ETA", typeof(double), typeof(MainWindow), new PropertyMetadata(0.0));

        /// <summary>
        /// Returns the application's main window if it is a MainWindow, and null otherwise or when
        /// there is no Application. Calls from other threads are sent to the dispatcher with Send
        /// priority and wait for the answer.
        /// </summary>
        public static MainWindow Current
        {
            get
            {
                if (Application.Current != null)
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        return Application.Current.MainWindow as MainWindow;
                    }
                    return Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Func<Window>(() => Application.Current.MainWindow)) as MainWindow;
                }
                return null;
            }
        }

        public WindowSteps CurrentStep
        {
            get { return _currentStep; }
            set { _currentStep = value; }
        }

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
        /// Output path received from ProcessStarted. Save copies it, the close prompt shows its
        /// file name, and Start Over deletes its parent directory.
        /// </summary>
        string OutputLocation = string.Empty;

        #endregion

        #region Main Constructor

        /// <summary>
        /// Completed with SetResult when the entry slide ends, and final slides wait for it through
        /// ContinueWith. ProcessStarted and each of those continuations replace it, so every wait
        /// needs a fresh completion.
        /// </summary>
        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>(false);
        /// <summary>
        /// Completed when the final slide ends or when Stop is pressed. The continuation added in
        /// ProcessFinished waits on it before it shows the result or goes back to the password box.
        /// </summary>
        private TaskCompletionSource<bool> _cryptingCompletionSource = new TaskCompletionSource<bool>(false);

        /// <summary>
        /// The list is created and the service events are subscribed before InitializeComponent, so
        /// bindings and early service events already find a list and handlers.
        /// </summary>
        public MainWindow()
        {
            FilesDisplayList = new FilesDisplayList();
            FileServiceHelper.Current.EnsureClientOpened();
            #region Subscribe to crypting and decrypting events

            FileServiceHelper.Current.ProcessStarted += ProcessStarted;
            FileServiceHelper.Current.ProgressChanged += ProgressChanged;
            FileServiceHelper.Current.ProcessFinished += ProcessFinished;
            FileServiceHelper.Current.ErrorOccured += Current_ErrorOccured;
            // Only marks that the coming result needs the save controls. ProcessStarted clears the
            // mark again at the start of each run.
            FileServiceHelper.Current.SpecialEvent += (sender, args) => { needToSave = true; };

            #endregion

            InitializeComponent();

            // The short icon is used only on Windows 8.1 and later. If it fails to load, the error
            // is swallowed and the window keeps its current icon.
            if (SystemInfo.OsVersion >= OSType.Windows81)
            {
                try
                {
                    var uriSource = new Uri("Images/SyretroShortIcon.ico", UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(uriSource);
                }
                catch
                {
                }
            }

            // Checks for updates automatically on the application dispatcher and calls
            // CheckUpdatesFinished with the feed once the check ends.
            var updFramework = new UpdatesFramework();
            updFramework.AutoCheckUpdate(Application.Current.Dispatcher, CheckUpdatesFinished);

            TrackingFramework.Current.ApplicationStarted();
        }
#endregion

        #region External methods

        /// <summary>
        /// Shows the update window as a modal dialog for the feed it received, with the updates
        /// logo as its big icon.
        /// </summary>
        private void CheckUpdatesFinished(TormeBex.RSS.XMLRss rss)
        {
            new TormeBex.UI.TormeBexWindow(rss) { BigIconSource = new BitmapImage(new Uri("Images/Logo-Updates.png", UriKind.RelativeOrAbsolute)) }.ShowDialog();
        }

        #endregion

        #region Window events
        #region Buttons

        /// <summary>
        /// DragMove lets the borderless window be moved by its border. It only works while the left
        /// button is held, which is when this handler runs.
        /// </summary>
        void MainBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Cleared by ShowProcessResult when a result is shown without the save controls. While
        /// false, closing or starting over first asks whether to save. Yes saves and goes on once
        /// saved, No goes on, and Cancel (also the default result) aborts.
        /// </summary>
        private bool fileToPersistChanged = true;
        /// <summary>
        /// Close button handler. It first runs the same save prompt as Start Over, with the
        /// output's file name in the text, then the running-process check, and only then shuts the
        /// application down.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (!fileToPersistChanged)
            {
                // If file opened, not encrypted
                string stringToEcho = string.Format(Texts.Current.Message_Persistence_Confirmation, Path.GetFileName(this.OutputLocation));

                var save = new DMMessageBox(stringToEcho, "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                save.Result = MessageBoxResult.Cancel;
                save.YesButtonText = Texts.Current.Message_Button_Save;
                save.NoButtonText = Texts.Current.Message_Button_LeaveFileToPersist;
                save.CancelButtonText = Texts.Current.Message_Button_CancelAction;
                save.ShowDialog();
                if (save.Result == MessageBoxResult.Yes)
                {
                    // SaveButton_OnClick sets fileToPersistChanged back to true only after the
                    // file or folder has been copied.
                    SaveButton_OnClick(sender, new RoutedEventArgs());
                    // A cancelled or failed save keeps the result and stops here.
                    if (!fileToPersistChanged)
                        return;
                }
                else if (save.Result == MessageBoxResult.Cancel)
                    return;
                else if (save.Result == MessageBoxResult.No)
                    fileToPersistChanged = true;
            }

            // _isProcessRunning is true from ProcessStarted until the finish continuation runs. Closing
            // during that time asks for confirmation, and the default result No keeps the window
            // open.
            if (_isProcessRunning)
            {
                string closingMessage = string.Format(Texts.Current.Message_Closing_Confirmation, new object[] { });
                var closingBox = new Syretro.Windows.DMMessageBox(closingMessage, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // No is the preset result, so closing the box without a choice keeps the window
                // open.
                closingBox.Result = MessageBoxResult.No;
                closingBox.YesButtonText = Texts.Current.Message_Button_Exit;
                closingBox.NoButtonText = Texts.Current.Message_Button_CancelAction;
                closingBox.ShowDialog();
                if (closingBox.Result == MessageBoxResult.No)
                    return;
            }

            Application.Current.Shutdown();
        }
        #endregion

        #region Drop Zone
        private void DropZoneArea_OnOnFilesDrop(object sender, EventArgs<List<string>> e)
        {
            HandleFilesDrop(e.Parameter.ToList());
        }

        /// <summary>
        /// Replaces the list with the given paths. The decrypt view opens only when there is
        /// exactly one entry and the service reports it as encrypted. Two encrypted files, a folder
        /// or a plain file all open the encrypt view. An empty input returns at once and keeps the
        /// old list.
        /// </summary>
        private void HandleFilesDrop(List<string> files)
        {
            if (files.Count == 0)
                return;

            FilesDisplayList.Clear();
            foreach(var file in files) FilesDisplayList.Add(file);
            if (FilesDisplayList.Count == 1)
            {
                // The service receives the real path from DriveHelper, not the path as it is shown
                // in the list.
                if (FileServiceHelper.Current.IsFileCrypted(DriveHelper.GetRealPath(FilesDisplayList[0])))
                {
                    DropZoneFileAdded(true);
                    return;
                }
            }
            DropZoneFileAdded(false);
        }

        #region Show drop zone

        /// <summary>
        /// Multi-select file picker that starts in the user's Documents folder. A cancelled dialog,
        /// which ShowDialog reports as false or null, or an empty selection changes nothing.
        /// </summary>
        private void DropZone_OnOnAddFile(object sender, EventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Multiselect = true,
            };
            bool? dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == false || !dialogResult.HasValue)
                return;
            if (!openFileDialog.FileNames.Any())
                return;

            HandleFilesDrop(openFileDialog.FileNames.ToList());
        }

        /// <summary>
        /// A chosen folder becomes the only entry and always opens the encrypt view, because no
        /// encryption check is made on folders.
        /// </summary>
        private void DropZone_OnOnAddFolder(object sender, EventArgs e)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            if (string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                return;
            FilesDisplayList.Clear();
            FilesDisplayList.Add(folderBrowserDialog.SelectedPath);
            DropZoneFileAdded(false);
        }

        #endregion

        #region File Added and Removed to DropZone

        /// <summary>
        /// Switches the drop zone to the icon view for the current list. In the decrypt view it
        /// clears the password error and shows the file's hint. In the encrypt view it shows the
        /// container image. In both views it refreshes the status text, passes the real paths to
        /// GetItemsSize and focuses the password box.
        /// </summary>
        public void DropZoneFileAdded(bool crypted)
        {
            IsDecryptView = crypted;
            if (crypted)
            {
                // Get and set hint
                DropZoneControl.SetPasswordError(false);
                string hint = Syretro.Common.WCFClients.FileService.FileServiceHelper.Current.GetHint(DriveHelper.GetRealPath(FilesDisplayList[0]));
                // An empty hint leaves DropZoneControl.Hint unchanged. A non-empty hint is shown
                // after the localized hint prefix.
                if (!string.IsNullOrEmpty(hint))
                    DropZoneControl.Hint = string.Format("{0}{1}", Texts.Current.DecryptView_Hint, hint);
            }
            else
            {
                PreviewImage.Source = new BitmapImage(new Uri("Images/FileContainer.png", UriKind.RelativeOrAbsolute));
            }
            // Updating the target and then the source makes the status text read its binding again
            // after the list has changed.
            StatusText.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
            StatusText.GetBindingExpression(TextBlock.TextProperty).UpdateSource();
            var files = FilesDisplayList.Select(x => DriveHelper.GetRealPath(x)).ToList();
            FileServiceHelper.Current.GetItemsSize(files);
            DropZoneControl.TransformToIconView(crypted);
            DropZoneControl.FocusPass();
        }

        /// <summary>
        /// Brings in the file list and the action controls, and moves the toolbar down and the side
        /// panel up out of view. CancelButton_OnClick reverses these margins and fades.
        /// </summary>
        private void DropZone_OnFadeOutStarted(object sender, EventArgs e)
        {
            FileListView.Opacity = 0;
            FileListView.Visibility = Visibility.Visible;
            ControlAnimationExtender.CreateAnimationList(FileListView, this).LinearFadeIn(200, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(ActionGrid, this).LinearFadeIn(100, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(StatusText, this).LinearFadeIn(100, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(SubtitleText, this).LinearFadeTo(100, 0.4, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(ToolbarGrid, this)
                .EasingMarginSlideTo(200, marginBottom: -300, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(SidePanel, this)
                .EasingMarginSlideTo(200, marginTop: -150, holdEnd: FillBehavior.HoldEnd)
                .EasingFadeOut(150, new CubicEase(), FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(HeaderText, this)
                .EasingMarginSlideTo(150, marginTop: 0, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(ButtonPanel, this)
                .EasingMarginSlideTo(200, marginBottom: 20, easing: new CubicEase(), holdEnd: FillBehavior.Stop)
                .Begin();
        }

        #endregion

        #region Cancel core

        /// <summary>
        /// Reverses DropZone_OnFadeOutStarted: the side panel, toolbar, header and button panel go
        /// back to margins 0, 0, 50 and -24. It then resets the drop zone and empties the list.
        /// Start Over and PathCheckBeforeCrypt also call it to return to the start.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            ControlAnimationExtender.CreateAnimationList(FileListView, this).LinearFadeOut(100, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(StatusText, this).LinearFadeOut(100, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(SubtitleText, this).LinearFadeOut(100, FillBehavior.HoldEnd).Begin();

            #region Sequential

            ControlAnimationExtender.CreateAnimationList(SidePanel, this)
                .EasingMarginSlideTo(200, marginTop: 0, holdEnd: FillBehavior.HoldEnd)
                .EasingFadeIn(150, new CubicEase(), FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(ToolbarGrid, this)
                .EasingMarginSlideTo(200, marginBottom: 0, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(HeaderText, this)
                .EasingMarginSlideTo(150, marginTop: 50, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(ButtonPanel, this)
                .EasingMarginSlideTo(200, marginBottom: -24, easing: new CubicEase(), holdEnd: FillBehavior.Stop)
                .Begin();
            #endregion

            DropZoneGrid.Visibility = Visibility.Collapsed;
            // DropZoneGrid gets its starting bottom margin of 60 back, so the next run's slide
            // starts from the same place.
            DropZoneGrid.Margin = new Thickness(0, 0, 0, 60);
            DropZoneControl.TransformToInitialView();
            FilesDisplayList.Clear();
        }

        #endregion

        #region Start crypting core

        private void CryptButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The real paths are built from the list. PathCheckBeforeCrypt may remove missing
            // entries from this same List instance, so missing entries never reach the service.
            var files = FilesDisplayList.Select(x => DriveHelper.GetRealPath(x)).ToList();
            if (files.Count < 1)
                return;
            FilesDisplayListError = false;
            if (IsDecryptView)
            {
                // The password is checked by building a 100 pixel icon of the encrypted file. A
                // wrong password only flags the error and returns, before the path check and
                // before any animation.
                var fileIcon = PresentationImageHelper.GetFileIcon(DriveHelper.GetRealPath(FilesDisplayList[0]), DropZoneControl.Password, 100);
                if (fileIcon.IncorrectPassword)
                {
                    DropZoneControl.SetPasswordError(true);
                    return;
                }

                DropZoneControl.SetPasswordError(false);

                if (!PathCheckBeforeCrypt(files))
                    return;

                PreviewImage.Source = PresentationImageHelper.Create(fileIcon.Icon);
                // A zero result size marks the run so that ProcessFinished runs its own final
                // slide.
                FilesDisplayListError = fileIcon.ResultSize == 0;
                // Only the first entry is decrypted, because the decrypt view is only opened for a
                // single entry.
                Syretro.Common.WCFClients.FileService.FileServiceHelper.Current.Decrypt(files[0], DropZoneControl.Password);
            }
            else
            {
                if (!PathCheckBeforeCrypt(files))
                    return;

                var preview = new IconPreview();
                // The preview bytes, made from the remaining paths, are sent together with the
                // password and hint to CryptEntries.
                preview.Icon = PresentationImageHelper.GetPreviewBytes(files);
                Syretro.Common.WCFClients.FileService.FileServiceHelper.Current.CryptEntries(files, preview, DropZoneControl.Password, DropZoneControl.Hint);
            }

            // The button panel fades out and is collapsed when the fade ends. The stop control
            // fades in, and the progress text fades to 0.4 opacity after a 2000 ms delay.
            ControlAnimationExtender.CreateAnimationList(ButtonPanel, this).LinearFadeOut(250, FillBehavior.Stop).Begin(new EventHandler((o, args) =>
                {
                    ButtonPanel.Visibility = System.Windows.Visibility.Collapsed;
                }));

            StopControl.Opacity = 0;
            StopControl.Visibility = Visibility.Visible;
            ControlAnimationExtender.CreateAnimationList(StopControl, this).LinearFadeIn(250, FillBehavior.HoldEnd).Begin();
            ProgressText.Opacity = 0;
            ProgressText.Visibility = Visibility.Visible;
            var filesSizeTimeline = ControlAnimationExtender.CreateAnimationList(ProgressText, this).LinearFadeTo(250, 0.4, FillBehavior.HoldEnd);
            filesSizeTimeline.BeginTime = TimeSpan.FromMilliseconds(2000);
            filesSizeTimeline.Begin();
        }

        #endregion

        #region Progress

        /// <summary>
        /// Resets all per-run flags and makes new completion sources before any progress event of
        /// the run can use them. The UI work is posted with BeginInvoke because the event may be
        /// raised off the UI thread.
        /// </summary>
        private void ProcessStarted(object sender, EventArgs<string> e)
        {
            OutputLocation = e.Parameter;
            _progressEnabled = true;
            _finalStepScheduled = false;
            needToSave = false;
            wasFileChanged = false;
            _isProcessRunning = true;
            taskCompletionSource = new TaskCompletionSource<bool>();
            _cryptingCompletionSource = new TaskCompletionSource<bool>();

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PreviewImage.Opacity = 1;
                    DropZoneControl.TransformToSlider();
                    if (!_sliderHandlerAttached)
                    {
                        _sliderHandlerAttached = true;
                        // Runs when the drop zone has finished turning into the slider. It hides
                        // the drop zone, shows the slider grid, fades the subtitle after one
                        // second, and slides the grid to a bottom margin of 132 over 1500 ms.
                        DropZoneControl.TransitionToSliderCompleted += (s, ee) =>
                            {
                                DropZoneControl.Visibility = System.Windows.Visibility.Collapsed;
                                DropZoneGrid.Visibility = System.Windows.Visibility.Visible;
                                ControlAnimationExtender.CreateAnimationList(SubtitleText, this).Wait(1000, FillBehavior.HoldEnd).LinearFadeOut(200, FillBehavior.HoldEnd).BeginSequential();
                                if (progressbarCounterStoryboard != null)
                                    progressbarCounterStoryboard.Stop(this);
                                progressbarCounterStoryboard =
                                ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this)
                                    .LinearMarginSlideTo(1500, marginBottom: 132, holdEnd: FillBehavior.HoldEnd)
                                .Begin((el, args) =>
                                {
                                    _sliderReady = true;
                                    // SetResult throws if the source is already complete. This
                                    // relies on ProcessStarted having replaced the source at the
                                    // start of the run.
                                    taskCompletionSource.SetResult(true);
                                });
                                // Particles are started here, and _particlesStopped = false lets
                                // OnFrame spawn them until the run finishes.
                                StartParticles();
                                _particlesStopped = false;
                            };
                    }
                }));
        }

        /// <summary>
        /// Moves the slider with each progress report and, at 100 percent, queues the final slide.
        /// That final slide waits until the entry slide has completed taskCompletionSource.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bool canAnimate = true;
            // Slides only happen below 100%, after the first slide has ended (_sliderReady), and
            // while a run is active.
            if (e.Percent < 100 && _sliderReady && _progressEnabled && canAnimate)
            {
                canAnimate = false;
                // The bottom margin grows by two per percent from a base of 132. For example, 40
                // percent gives 212 and 99 percent gives 330. The final step then goes to 400.
                double endMargin = 132 + e.Percent * 2;

                Application.Current.Dispatcher.BeginInvoke(new Action(delegate()
                {
                    ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this)
                        .LinearMarginSlideTo(100, marginBottom: endMargin, holdEnd: FillBehavior.HoldEnd)
                        .Begin((el, args) =>
                               {
                                   canAnimate = true;
                               });
                    this.ETA = e.ETA.TotalSeconds;
                }));
            }
            // The 100% step runs once per run because of _finalStepScheduled. It waits for the first slide,
            // then moves the slider to 400 over 800 ms.
            if (e.Percent >= 100 && canAnimate && _finalStepScheduled == false)
            {
                _finalStepScheduled = true;

                // ContinueWith without a scheduler may run away from the UI thread, so the
                // storyboard is started through the dispatcher.
                taskCompletionSource.Task.ContinueWith(tc =>
                {
                    taskCompletionSource = new TaskCompletionSource<bool>();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (progressbarCounterStoryboard != null)
                            progressbarCounterStoryboard.Stop(this);
                        progressbarCounterStoryboard =
                            ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this)
                            .LinearMarginSlideTo(800, marginBottom: 400, holdEnd: FillBehavior.HoldEnd).Begin((object s, EventArgs ee) =>
                            {
                                // TrySetResult is used because Stop may already have completed
                                // this source.
                                _cryptingCompletionSource.TrySetResult(true);
                            });
                        ETA = e.ETA.TotalSeconds;
                    }));
                });
            }
        }

        /// <summary>
        /// Runs in two stages. First, on the UI thread, an empty or errored list gets a 2500 ms
        /// final slide once the entry slide is done. Other runs rely on the final slide queued by
        /// ProgressChanged. Second, once _cryptingCompletionSource completes, the outcome is
        /// chosen: failure or stop goes back to the password box, success goes to
        /// ShowProcessResult.
        /// </summary>
        private void ProcessFinished(object sender, EventArgs<bool> e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (FilesDisplayList.Size == 0 || FilesDisplayListError)
                {
                    taskCompletionSource.Task.ContinueWith(task =>
                    {
                        taskCompletionSource = new TaskCompletionSource<bool>();
                        if (progressbarCounterStoryboard != null)
                            progressbarCounterStoryboard.Stop(this);
                        progressbarCounterStoryboard =
                            ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this)
                            .LinearMarginSlideTo(2500, marginBottom: 400, holdEnd: FillBehavior.HoldEnd).Begin((object s, EventArgs ee) =>
                            {
                                _cryptingCompletionSource.TrySetResult(true);
                                // This path also clears the running flag here, because it
                                // completes the crypting source itself.
                                _isProcessRunning = false;
                            });
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }));

            _cryptingCompletionSource.Task.ContinueWith(task =>
            {
                // A new source is made so the next run does not find this one already complete.
                _cryptingCompletionSource = new TaskCompletionSource<bool>();
                _isProcessRunning = false;
                if (!e.Parameter || stopRequested)
                {
                    // The value is copied before the field is cleared, so the animation callback
                    // still sees this run's stop request.
                    bool wasStopRequested = stopRequested;
                    stopRequested = false;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (progressbarCounterStoryboard != null)
                            progressbarCounterStoryboard.Stop(this);
                        progressbarCounterStoryboard =
                            ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this)
                            .LinearMarginSlideTo(200, marginBottom: 50, holdEnd: FillBehavior.HoldEnd).Begin((object s, EventArgs ee) =>
                            {
                                DropZoneGrid.Visibility = Visibility.Collapsed;
                                DropZoneControl.Visibility = Visibility.Visible;
                                // After a stop, the password and hint are kept so the user can
                                // retry. After a failed run they are cleared.
                                if (!wasStopRequested)
                                    DropZoneControl.ClearFields(IsDecryptView);
                                DropZoneControl.TransformFromSliderToPassbox(IsDecryptView);
                                // Setting _particlesStopped stops OnFrame from spawning new particles.
                                _particlesStopped = true;
                            });
                    }));
                    return;
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(ShowProcessResult));
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Hides the slider, stops particle spawning and fades out the stop control and progress
        /// text. With needToSave set, it shows the save controls and leaves fileToPersistChanged
        /// unchanged. Otherwise it shows Continue, slides the preview and actions down with an
        /// elastic ease, and clears the flag, so that closing or starting over asks about saving.
        /// </summary>
        private void ShowProcessResult()
        {
            DropZoneGrid.Visibility = Visibility.Collapsed;
            _particlesStopped = true;
            ControlAnimationExtender.CreateAnimationList(StopControl, this).LinearFadeOut(300, FillBehavior.HoldEnd)
                .Begin((o, args) => StopControl.Visibility = Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(ProgressText, this).LinearFadeOut(300, FillBehavior.HoldEnd)
                .Begin((o, args) => ProgressText.Visibility = Visibility.Collapsed);

            if (needToSave)
            {
                AccentButton.Opacity = SecondaryPanel.Opacity = CancelControl.Opacity = 0;
                CancelControl.Visibility = Visibility.Visible;
                AccentButton.Visibility = SecondaryPanel.Visibility = Visibility.Visible;
                ControlAnimationExtender.CreateAnimationList(AccentButton, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
                ControlAnimationExtender.CreateAnimationList(SecondaryPanel, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
                ControlAnimationExtender.CreateAnimationList(CancelControl, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
                return;
            }

            ContinueButton.Opacity = CancelControl.Opacity = 0;
            CancelControl.Visibility = Visibility.Visible;
            ContinueButton.Visibility = Visibility.Visible;
            // EaseOut with one oscillation and springiness 6 makes both slides overshoot once and
            // settle at 86 and 214.
            var elasticEase = new ElasticEase
            {
                Springiness = 6,
                Oscillations = 1,
                EasingMode = EasingMode.EaseOut
            };
            ControlAnimationExtender.CreateAnimationList(PreviewImage, this)
                .EasingMarginSlideTo(400, marginTop: 86, easing: elasticEase, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(ActionGrid, this)
                .EasingMarginSlideTo(400, marginTop: 214, easing: elasticEase, holdEnd: FillBehavior.HoldEnd)
                .Begin();
            ControlAnimationExtender.CreateAnimationList(ContinueButton, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(CancelControl, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
            fileToPersistChanged = false;
        }

        #endregion
        #region New error message

        /// <summary>
        /// Reacts only when Item1 is "PinSentEvent" and Item2 matches the fixed message exactly.
        /// Every other pair, including real errors, is ignored here.
        /// </summary>
        private void Current_ErrorOccured(object sender, EventArgs<Tuple<string, string>> e)
        {
            if(e.Parameter.Item1 == "PinSentEvent")
                if (e.Parameter.Item2 == "Пин-код успешно изменён")
                    wasFileChanged = true;
        }

        #endregion
        #region Stop core

        /// <summary>
        /// Sets up a 15 ms frame timer, adds a 2000-particle yellow system to ParticleModels, and
        /// seeds the random generator with the window's hash code. StartParticles calls it only
        /// once.
        /// </summary>
        private void InitializeParticles()
        {
            _frameTimer = new DispatcherTimer();
            _frameTimer.Tick += OnFrame;
            _frameTimer.Interval = TimeSpan.FromMilliseconds(15);
            _particlePosition = new Point3D(0, 0, 0);
            _previousTickCount = Environment.TickCount;
            _particleSystem = new ParticleSystemManager();
            if (_particleSystem != null)
                ParticleModels.Children.Add(_particleSystem.CreateParticleSystem(2000, Colors.Yellow));
            _random = new Random(GetHashCode());
        }

        /// <summary>
        /// Particles are initialised only once per window. Later runs reuse the running timer, and
        /// _particlesStopped alone switches spawning on and off.
        /// </summary>
        private void StartParticles()
        {
            if (_particlesStarted)
                return;
            _particlesStarted = true;
            InitializeParticles();
            _frameTimer.Start();
        }

        /// <summary>
        /// Each tick turns the tick-count difference into seconds, for example 15 ms gives 0.015.
        /// It always updates the existing particles, so they keep moving after spawning stops, and
        /// it spawns up to four new ones while _particlesStopped is false.
        /// </summary>
        void OnFrame(object sender, EventArgs e)
        {
            _currentTickCount = Environment.TickCount;

            _deltaTime = (_currentTickCount - _previousTickCount) / 1000.0;
            _elapsedTime += _deltaTime;
            _previousTickCount = _currentTickCount;

            _particleSystem.Update((float)_deltaTime);
            for (int i = 0; i < 4; i++)
                if (!_particlesStopped)
                {
                    _particleSystem.SpawnParticle(_particlePosition, 50, Colors.Yellow, 8, 1.5 * _random.NextDouble());
                    // The next x is (r1 - 0.5) * r2 * 300 with both random values in [0,1), so it
                    // stays between -150 and 150 and clusters near 0. The y value follows the
                    // slider: a bottom margin of 132 gives -54.
                    _particlePosition = new Point3D((_random.NextDouble() - 0.5) * _random.NextDouble() * 300, -186 + DropZoneGrid.Margin.Bottom, 0);
                }
        }

        /// <summary>
        /// The flags are set before the service is told to stop. This way a ProcessFinished raised
        /// by stopping sees stopRequested and returns to the password box. _sliderReady = false also
        /// blocks further progress slides.
        /// </summary>
        private void StopButton_OnClick(object sender, RoutedEventArgs e)
        {
            stopRequested = true;
            _sliderReady = false;
            // Completing the crypting source lets the ProcessFinished continuation go on without
            // waiting for a final slide. If ProcessFinished comes later, its ContinueWith runs at
            // once.
            _cryptingCompletionSource.TrySetResult(true);
            Syretro.Common.WCFClients.FileService.FileServiceHelper.Current.StopCryptProcess();

            ControlAnimationExtender.CreateAnimationList(StopControl, this)
                .LinearFadeOut(250, FillBehavior.HoldEnd).Begin(new EventHandler(delegate(Object o, EventArgs args)
                    {
                        StopControl.Visibility = System.Windows.Visibility.Collapsed;
                    }));

            ControlAnimationExtender.CreateAnimationList(ProgressText, this).LinearFadeOut(250, FillBehavior.HoldEnd).Begin(new EventHandler(delegate(Object o, EventArgs args)
                {
                    ProgressText.Visibility = System.Windows.Visibility.Collapsed;
                }));

            // Shows the Crypt and Cancel buttons again while the service stops.
            ButtonPanel.Visibility = Visibility.Visible;
            ControlAnimationExtender.CreateAnimationList(ButtonPanel, this).LinearFadeIn(250, FillBehavior.Stop).Begin();
        }
        #endregion
        #region Save

        /// <summary>
        /// A file output is saved through a save-file dialog, and a directory output is copied into
        /// a chosen folder under its own name. The caller's prompt checks fileToPersistChanged
        /// afterwards, and it is set back to true only after a successful copy.
        /// </summary>
        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (File.Exists(OutputLocation))
            {
                var save = new System.Windows.Forms.SaveFileDialog();
                save.CheckPathExists = true;
                save.OverwritePrompt = true;
                save.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                save.FileName = Path.GetFileName(OutputLocation);
                // The default extension is the output's extension with the crypt file name
                // constant removed.
                save.DefaultExt = Path.GetExtension(OutputLocation).Replace(Strings.StringConstants.FilesDisplayListCryptFileName, "");

                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // An existing destination file is deleted first. A permission error or any
                    // other error shows a message, logs it and returns, so nothing is copied and
                    // the flag stays unchanged.
                    if (File.Exists(save.FileName))
                    {
                        try
                        {
                            File.Delete(save.FileName);
                        }
                        catch (UnauthorizedAccessException unauthorizedAccessException)
                        {
                            new DMMessageBox(Texts.Current.Message_Save_NoPermission, "", MessageBoxButton.OK, MessageBoxImage.Hand)
                                {YesButtonText = Texts.Current.Button_OK}.ShowDialog();
                            Logger.Log(Texts.Current.Message_Error_Crypto_Log + unauthorizedAccessException);
                            return;
                        }
                        catch (Exception ex)
                        {
                            new DMMessageBox(Texts.Current.Message_Save_InternalError, "", MessageBoxButton.OK, MessageBoxImage.Hand)
                                {YesButtonText = Texts.Current.Button_OK}.ShowDialog();
                            Logger.Log(Texts.Current.Message_Error_Crypto_Log + ex);
                            return;
                        }
                    }
                    try
                    {
                        // AllDialogs shows the shell's copy progress, and UICancelOption.DoNothing
                        // means a cancel in that dialog raises no exception.
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(this.OutputLocation, save.FileName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                        this.OpenFolderPath = Path.GetDirectoryName(save.FileName);
                        // After a decrypted file is saved, OpenInCryptView swaps the result
                        // controls for the confirm button and the footer.
                        if (IsDecryptView)
                            OpenInCryptView();
                        fileToPersistChanged = true;
                    }
                    catch (Exception ex)
                    {
                        new DMMessageBox(Texts.Current.Message_Save_InternalError, "", MessageBoxButton.OK, MessageBoxImage.Hand)
                                {YesButtonText = Texts.Current.Button_OK}.ShowDialog();
                        Logger.Log(Texts.Current.Message_Error_Crypto_Log + ex);
                    }
                }
            }
            else
            {
                    var saveFolder = new System.Windows.Forms.FolderBrowserDialog();
                    saveFolder.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (saveFolder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;
                    if (string.IsNullOrEmpty(saveFolder.SelectedPath))
                        return;
                    try
                    {
                        // The copy keeps the output folder's name. For example, an output of
                        // C:\Work\Out\Photos saved to D:\Backup is copied to D:\Backup\Photos.
                        string directoryPath = Path.Combine(saveFolder.SelectedPath, Path.GetFileName(this.OutputLocation));
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(this.OutputLocation, directoryPath, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                        this.OpenFolderPath = directoryPath;
                        if (IsDecryptView)
                            OpenInCryptView();
                        fileToPersistChanged = true;
                    }
                    catch (UnauthorizedAccessException unauthorizedAccessException)
                    {
                        new DMMessageBox(Texts.Current.Message_Save_NoPermission, "", MessageBoxButton.OK, MessageBoxImage.Hand)
                                {YesButtonText = Texts.Current.Button_OK}.ShowDialog();
                        Logger.Log(Texts.Current.Message_Error_Crypto_Log + unauthorizedAccessException);
                    }
                    catch (Exception ex)
                    {
                        new DMMessageBox(Texts.Current.Message_Save_InternalError, "", MessageBoxButton.OK, MessageBoxImage.Hand)
                                {YesButtonText = Texts.Current.Button_OK}.ShowDialog();
                        Logger.Log(Texts.Current.Message_Error_Crypto_Log + ex);
                    }
            }
        }
        #endregion
        #region Start Over

        /// <summary>
        /// Asks the same save question as the close button, but without a file name. It then resets
        /// the window: the slider snaps to 50, the drop zone and its fields are reset, the preview
        /// and actions go back to 36 and 170, and CancelButton_OnClick empties the list. The result
        /// controls fade out, the button panel is restored, and the output's parent folder is
        /// deleted.
        /// </summary>
        private void StartOverButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!fileToPersistChanged)
            {
                // If file opened, not encrypted
                string stringToEcho = string.Format(Texts.Current.Message_Persistence_Confirmation, "");

                var save = new DMMessageBox(stringToEcho, "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                save.Result = MessageBoxResult.Cancel;
                save.YesButtonText = Texts.Current.Message_Button_Save;
                save.NoButtonText = Texts.Current.Message_Button_LeaveFileToPersist;
                save.CancelButtonText = Texts.Current.Message_Button_CancelAction;
                save.ShowDialog();
                if (save.Result == MessageBoxResult.Yes)
                {
                    SaveButton_OnClick(sender, e);
                    // A cancelled or failed save keeps the result and stops here.
                    if (!fileToPersistChanged)
                        return;
                }
                else if (save.Result == MessageBoxResult.Cancel)
                    return;
                else if (save.Result == MessageBoxResult.No)
                    fileToPersistChanged = true;
            }
            // Clearing _sliderReady blocks progress slides until the next run's entry slide has
            // ended.
            _sliderReady = false;
            ControlAnimationExtender.CreateAnimationList(DropZoneGrid, this).LinearMarginSlideTo(1, marginBottom: 50, holdEnd: FillBehavior.HoldEnd).Begin();
            DropZoneControl.Visibility = System.Windows.Visibility.Visible;

            DropZoneControl.ClearFields(IsDecryptView);
            ControlAnimationExtender.CreateAnimationList(PreviewImage, this).LinearFadeOut(300, FillBehavior.Stop).EasingMarginSlideTo(1, marginTop: 36, easing: new CircleEase(), holdEnd: FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(ActionGrid, this).EasingMarginSlideTo(1, marginTop: 170, easing: new CircleEase(), holdEnd: FillBehavior.HoldEnd).Begin();
            CancelButton_OnClick(sender, e);

            ControlAnimationExtender.CreateAnimationList(ContinueButton, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => ContinueButton.Visibility = System.Windows.Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(CancelControl, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => CancelControl.Visibility = System.Windows.Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(SecondaryPanel, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => SecondaryPanel.Visibility = System.Windows.Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(AccentButton, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => AccentButton.Visibility = System.Windows.Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(ConfirmButton, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => ConfirmButton.Visibility = System.Windows.Visibility.Collapsed);
            ControlAnimationExtender.CreateAnimationList(FooterPanel, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin((o, eventArgs) => FooterPanel.Visibility = System.Windows.Visibility.Collapsed);

            ButtonPanel.Margin = new Thickness(0, 0, 0, -24);
            ButtonPanel.Opacity = 1;
            ButtonPanel.Visibility = System.Windows.Visibility.Visible;
            // Deletes the whole directory that holds OutputLocation through the service.
            // ClearFolder logs any failure instead of throwing it.
            ClearFolder(Path.GetDirectoryName(OutputLocation));
        }

        #endregion
        #region Handout

        /// <summary>
        /// Goes on only if the tracking call returns a Func&lt;string&gt;. Its result goes into the
        /// localized tracking URL, which is opened through the shell, and then the window starts
        /// over.
        /// </summary>
        private void CompleteGiveaway_OnClick(object sender, RoutedEventArgs e)
        {
            var attempt = TrackingFramework.Current.ApplicationStarted(13142831) as Func<string>;
            if (attempt == null)
                return;

            var trackingUriString = String.Format(Texts.Current.Message_Tracking, Settings.Version, SystemInfo.OsVersion, Settings.Current.Localization,
                                                  attempt());
            Process.Start(trackingUriString);
            StartOverButton_OnClick(sender, e);
        }

        #endregion

        #region Dragging
        /// <summary>
        /// A file drop is accepted only while the list is empty. Otherwise a warning box owned by
        /// this window explains why. Activate brings the window to the front after a drop from
        /// another application.
        /// </summary>
        private void MainWindow_OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if(FilesDisplayList.Count == 0)
                {
                    var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    if (files != null && files.Length > 0)
                    {
                        HandleFilesDrop(files.ToList());
                        this.Activate();
                    }
                }
                else 
                {
                    var notice = new DMMessageBox(Texts.Current.Message_AddFile_Warning, Texts.Current.MainWindowTitle, MessageBoxButton.OK,
                        MessageBoxImage.Warning)
                    {
                        YesButtonText = Texts.Current.Button_OK,
                        Owner = this
                    };
                    notice.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The drop effect and copy cursor are offered only while the list is empty, matching what
        /// MainWindow_OnDrop accepts.
        /// </summary>
        private void MainWindow_OnDragEnter(object sender, DragEventArgs e)
        {
            if (FilesDisplayList.Count != 0)
                return;

            DropZoneControl.DropEffectEnter();
            e.Effects = DragDropEffects.Copy;
        }

        private void MainWindow_OnDragLeave(object sender, DragEventArgs e)
        {
            if (FilesDisplayList.Count != 0)
                return;

            DropZoneControl.DropEffectLeave();
        }

        #endregion

        /// <summary>
        /// Enter in the password box does nothing while the password is empty. Otherwise it behaves
        /// exactly like the Crypt button.
        /// </summary>
        private void DropZoneArea_OnEnterPressed(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(DropZoneControl.Password))
                return;
            CryptButton_OnClick(sender, new RoutedEventArgs());
        }

        /// <summary>
        /// Deletes the directory through the service and logs any exception instead of throwing it,
        /// so closing and Start Over always finish.
        /// </summary>
        private void ClearFolder(string directory)
        {
            try
            {
                FileServiceHelper.Current.DeleteDirectory(directory);
            }
            catch (Exception ex)
            {
                Logger.Log(StringConstants.CestaNetClean + ex);
            }
        }

        /// <summary>
        /// Each stop call has its own try block, so a failure in one still lets the other run
        /// before the Cache folder in the work directory is cleared.
        /// </summary>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close background process;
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
            string cachePath = WorkDirHelper.GetFullPath("Cache");
            
            ClearFolder(cachePath);
        }

        #endregion

        #endregion

        #region Other Methods

        /// <summary>
        /// Returns true only when the crypt may start. Decryption needs the single file to exist.
        /// For encryption, all entries missing goes back to the start, while some missing asks the
        /// user and, on Yes, removes the missing entries from the caller's list. Both views then
        /// need enough free space.
        /// </summary>
        private bool PathCheckBeforeCrypt(List<string> files)
        {
            if (IsDecryptView)
            {
                // File does not exist
                if (!File.Exists(files[0]))
                {
                    string filename = Path.GetFileName(files[0]);
                    new DMMessageBox(String.Format(Texts.Current.Message_Error_Crypto_FileIssue_Deleted, filename), "", MessageBoxButton.OK,
                                                   MessageBoxImage.Warning)
                                      { YesButtonText = Texts.Current.Button_Cancel }.ShowDialog();
                    // Going back to the start empties the list before false is returned.
                    CancelButton_OnClick(this, new RoutedEventArgs());
                    return false;
                }
            }
            else
            {
                // Not all files exist;
                if (files.Any(x => !File.Exists(x) && !Directory.Exists(x)))
                {
                    // filename of deleted file (single)
                    var filename = files.FirstOrDefault(x => !File.Exists(x) && !Directory.Exists(x));

                    // All the files are missing, need to go back
                    if (files.All(x => !File.Exists(x) && !Directory.Exists(x)))
                    {
                        new DMMessageBox(String.Format(Texts.Current.Message_Error_All_FileIssue_Deleted, filename), "", MessageBoxButton.OK,
                                                   MessageBoxImage.Warning)
                                      { YesButtonText = Texts.Current.Button_Cancel }.ShowDialog();
                        CancelButton_OnClick(this, new RoutedEventArgs());

                        return false;
                    }
                    else
                    {
                        var uiIssue = new DMMessageBox(String.Format(Texts.Current.Message_Error_FileIssue_Deleted, filename), "", MessageBoxButton.YesNo,
                                                       MessageBoxImage.Warning)
                        {
                            Result = MessageBoxResult.No,
                            NoButtonText = Texts.Current.Message_Button_CancelEncryption,
                            YesButtonText = Texts.Current.Message_Button_ContinueEncryption
                        };
                        uiIssue.ShowDialog();
                        if (uiIssue.Result == MessageBoxResult.No)
                            return false;
                        // ToList takes a snapshot first, because removing items while enumerating
                        // the same list would throw.
                        foreach (var file in files.Where(x => !File.Exists(x) && !Directory.Exists(x)).ToList())
                            files.Remove(file);
                    }
                }
            }
            #region Check free space
            var freeSpace = DriveHelper.GetFreeSpace(WorkDirHelper.WorkDirectoryPath);
            // The check fails when free space minus 1.1 times the list size drops below 209715200
            // bytes. For example, 1,000,000,000 free bytes and a size of 800,000,000 leave
            // 120,000,000, so it fails, and spaceNeeded becomes 230,686,720 + 800,000,000 -
            // 1,000,000,000 = 30,686,720.
            if (freeSpace - FilesDisplayList.Size * 1.1 < 209715200)
            {
                var spaceNeeded = 230686720L + FilesDisplayList.Size - freeSpace;
                // "??" is shown when the shortfall is 1048576 bytes or less.
                String spaceNeededString = "??";
                if (spaceNeeded > 1048576)
                    spaceNeededString = (spaceNeeded / 1024L / 1024L).ToString("0.## ы МБ");
                // The message names the drive root of the work directory, which is where the free
                // space was measured.
                var diskName = Path.GetPathRoot(WorkDirHelper.WorkDirectoryPath);
                var stringToEcho = string.Format(Texts.Current.Message_Error_NoFreeSpace, spaceNeededString, diskName);
                var message =
                    new DMMessageBox(stringToEcho, String.Empty, MessageBoxButton.OK, MessageBoxImage.Warning)
                        {YesButtonText = Texts.Current.Message_Button_CancelEncryption};
                message.ShowDialog();
                return false;
            }
            #endregion
            return true;    
        }

        /// <summary>
        /// Shown after a decrypted output has been saved. It fades out the preview, the actions and
        /// the Continue button, and fades in the confirm button and the footer from zero opacity.
        /// </summary>
        private void OpenInCryptView()
        {
            ControlAnimationExtender.CreateAnimationList(PreviewImage, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(ActionGrid, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin();
            ControlAnimationExtender.CreateAnimationList(ContinueButton, this).LinearFadeOut(300, FillBehavior.HoldEnd).Begin();
            ConfirmButton.Opacity = 0;
            ConfirmButton.Visibility = Visibility.Visible;
            ControlAnimationExtender.CreateAnimationList(ConfirmButton, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
            FooterPanel.Opacity = 0;
            FooterPanel.Visibility = Visibility.Visible;
            ControlAnimationExtender.CreateAnimationList(FooterPanel, this).LinearFadeIn(300, FillBehavior.HoldEnd).Begin();
        }

        /// <summary>
        /// Opens the last save destination with the shell's open verb. OpenFolderPath is set only
        /// by a successful save.
        /// </summary>
        private void OpenFolderButton_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo()
                              {FileName = OpenFolderPath, UseShellExecute = true, Verb = "open"});
        }

        #endregion
    }
}

/*
 * Routes command-line arguments into the UI on the dispatcher thread. A consent window may hold
 * them back first. After that, either a one-time welcome screen or the main window is shown.
 * Arguments that are existing paths, or a comma-separated list following the localized add-files
 * label, are then loaded into the main window's file list. Each pass also fills the static
 * settings of the imported update framework. Failures when reading or saving settings are
 * swallowed, so a failed read behaves as though the one-time screens were already dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Syretro.Localization;
using Syretro.Windows;
using Syretro.Common.WCFClients.FileService;
using Syretro.Common.Helpers;
using TormeBex.API;
using System.IO;
using AllaRo;

namespace Syretro
{
    public class CommandLineArgsProcessor
    {
        #region Constants

        public const String AddFilesArg = "/add";

        #endregion Constants

        #region Members

        #endregion Members

        #region Constructors

        public CommandLineArgsProcessor() { }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Queues the work on the dispatcher at Normal priority and returns at once, so it can be
        /// called from a non-UI thread. The args array is captured by the lambda and read later.
        /// </summary>
        public static void ProcessArgs(params String[] args)
        {
            App.CurrentApp.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // While the consent window is the open main window, the call is dropped and
                    // its arguments are lost rather than queued.
                    if (Application.Current.MainWindow is GdprWelcome && !(Application.Current.MainWindow as GdprWelcome).IsClosed)
                        return;

                    bool showGdprWelcome = false;

                    try
                    {
                        // If reading the setting throws, the flag stays false, so the consent
                        // window is skipped instead of blocking argument handling.
                        showGdprWelcome = Settings.Current.ShowGdprWelcome;
                    }
                    catch { }

                    if (showGdprWelcome)
                    {
                        GdprWelcome welcomeScreen = new GdprWelcome();
                        // Arguments are processed only when the dialog closes with a true result.
                        // Any other close leaves them unprocessed and the flag still set, so the
                        // consent window appears again on the next call.
                        welcomeScreen.Closing += (sender, e) =>
                        {
                            if (welcomeScreen.DialogResult == true)
                            {
                                try
                                {
                                    Settings.Current.ShowGdprWelcome = false;
                                    Settings.Current.Save();
                                }
                                catch { }

                                ProcessArgsInternal(args);
                            }
                        };

                        // ShowDialog blocks this dispatcher callback until the window closes, so
                        // the Closing handler above has run before the callback returns.
                        welcomeScreen.ShowDialog();
                    }
                    else
                        ProcessArgsInternal(args);
                }));
        }

        #endregion Public Methods

        #region Private Methods

        private static void ProcessArgsInternal(params String[] args)
        {
            // Runs on every call, so the framework settings are reapplied each time arguments
            // arrive.
            SetupAllaRo();

            List<String> arguments = new List<String>(args);

            if (Application.Current.MainWindow is WelcomeScreen && (!(Application.Current.MainWindow as WelcomeScreen).IsClosed))
            {
                //Ignore all arguments while the welcome screen is open
            }
            else
            {
                MainWindow win = MainWindow.Current;
                bool mainWindowExist = win != null && !win.IsClosed;

                bool showWelcomeScreen = false;

                // The welcome screen is considered only when no open main window exists yet.
                if (!mainWindowExist)
                {
                    try
                    {
                        showWelcomeScreen = Settings.Current.ShowWelcomeScreen;
                    }
                    catch { }
                }

                // When the welcome screen is shown, mainWindowExist stays false, so the file
                // arguments below are not loaded on this pass.
                if (showWelcomeScreen)
                {
                    var welcomeScreen = new WelcomeScreen();
                    welcomeScreen.Show();
                    welcomeScreen.Activate();

                    try
                    {
                        // Clearing the flag right after showing makes the welcome screen a
                        // one-time display. If the save fails, it may appear again.
                        Settings.Current.ShowWelcomeScreen = false;
                        Settings.Current.Save();
                    }
                    catch { }
                }
                else
                {
                    if (!mainWindowExist)
                    {
                        win = new MainWindow();

                        // Registering the new window as the application's main window makes later
                        // checks of Application.Current.MainWindow see it.
                        Application.Current.MainWindow = win;
                        mainWindowExist = true;
                    }

                    win.Show();
                    win.Activate();
                }

                // Files are loaded when every argument names an existing file or folder, or when
                // any argument equals the localized add-files label. An empty argument list never
                // qualifies. Example: two existing paths give true; one existing and one missing
                // path, with no label, give false.
                bool processFiles = (arguments.Count > 0 && arguments.All(a => File.Exists(a) || Directory.Exists(a)))
                    || arguments.Contains(Syretro.Localization.Texts.Current.Button_AddFiles);

                if (mainWindowExist && processFiles)
                {
                    // Arguments are added only to an empty list; otherwise the user gets a warning
                    // and nothing is added.
                    if (win.FilesDisplayList.Count == 0)
                    {
                        // If the label is absent, FindIndex gives -1 and the arguments themselves
                        // are the files; otherwise the argument after the label is read as the list.
                        int argsindex = arguments.FindIndex(a => a == Syretro.Localization.Texts.Current.Button_AddFiles);
                        // Example: for args [a.txt, b.txt] with no label, argsindex is -1, so
                        // filesCollection is a.txt and only serves the emptiness check. For args
                        // [label, "x","y"], argsindex is 0 and the second argument is the list.
                        String filesCollection = (arguments.Count > argsindex + 1) ? arguments[argsindex + 1] : String.Empty;

                        if (!String.IsNullOrEmpty(filesCollection))
                        {
                            String[] filesArray = filesCollection.Split(',');
                            // With the label, the list is split on commas and double quotes are
                            // trimmed from both ends of each entry. Without the label, the raw
                            // arguments are used unchanged.
                            List<String> files = argsindex < 0 ? arguments : filesArray.ToList().Select(f => f.Trim('"')).ToList();

                            foreach (String file in files)
                            {
                                // Empty entries, such as one produced by a trailing comma, are
                                // skipped.
                                if (!String.IsNullOrEmpty(file))
                                    win.FilesDisplayList.Add(file);
                            }

                            // A single existing file that the file service reports as encrypted
                            // goes to DropZoneFileAdded(true). Any other set, such as one folder
                            // or several files, goes to DropZoneFileAdded(false).
                            if (win.FilesDisplayList.Count == 1 && File.Exists(win.FilesDisplayList[0]))
                                if (FileServiceHelper.Current.IsFileCrypted(DriveHelper.GetRealPath(win.FilesDisplayList[0])))
                                {
                                    win.DropZoneFileAdded(true);
                                    return;
                                }

                            win.DropZoneFileAdded(false);
                            return;
                        }
                    }
                    else
                        new DMMessageBox(Texts.Current.Message_AddFile_Warning, Texts.Current.MainWindowTitle,
                            MessageBoxButton.OK, MessageBoxImage.Warning) { YesButtonText = Texts.Current.Button_OK, Owner = win }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Fills the imported framework's static settings: first-run state, identity strings,
        /// version and localization from the settings, an icon path, a public DSA key, updater
        /// arguments, and automatic update checking without test updates.
        /// </summary>
        private static void SetupAllaRo()
        {
            // A first run is inferred solely from the settings file being absent from the work
            // directory.
            AllaRoSettings.IsFirstRun = !File.Exists(WorkDirHelper.GetFullPath(Settings.SettingFileName));

            AllaRoSettings.CompanyName = "LorveNex";
            AllaRoSettings.ApplicationName = "DM_Syretro";
            AllaRoSettings.ApplicationBundleId = "com.LorveNex.Syretro";

            AllaRoSettings.ApplicationVersion = Settings.Version;
            AllaRoSettings.Localization = Settings.Current.Localization;

            AllaRoSettings.ApplicationIcon = "Resources/DM_Syretro.ico";

            TormeBexFrameworkSettings.PublickDSAKey = @"<DSAKeyValue>
                <P>nehYwwX7c8UBXolWNhMg/yyfxSUfEsqnbX5qii31CxfUR2TCkWG7mm730y8RVLlrMt+irWhz8OQ0u3jusx5EsJJ+pUnaQ2mYrStWqBzaVF+nMCP+dceInHGDkvFmIIepnSsyp5ATszXkKcUIrwx9bOd44PP7KM/ef4lZD6fL0gs=</P>
                <Q>zFy5Y8OUAfF6Ld894NWPuCUEJ1c=</Q>
                <G>HN3GMzgVQPsGa3pF/iXCs8rpnO51uGIrTAzYKPfJi9hbmK/sq2YbwCB35CIHkpgbr/vEEOIJwq23Agex/UIQp4taqnkoV85I1UcKRzsKnv+qTSHdGjsOimlIRDo3fWhoFl1c7DEcgzsTfnYwp6bu/DlrjPck38YCWyp53u/3/pQ=</G>
                <Y>GZZ9xl/X1bYYBokHldCOjJrrCiSikopWsC29baAeTxP3L2KsQ2aZSjFiN/s7Kia97EyX/fd/GKcp+JHZ7NbLurXMPUal890gXbvLuGR/a3+zNfaGUrM/TRi2MTEvncmwf2RAoAS80JgjFXXm7kdFLCyPhhHUHID26+eDC/v5dIEq84tVOfiAMk4pFGjsvulJB+NeccMzLXCrQn200yfPNjSC0RPIsyZ4Y0l8R9eHogWpwxAuWOz87I3LMC44Aw0ZpKHDIszSkucPJ/x2Qbmjmnb5Ssfn6WddU5n+NiXovsViKEXblWzWZMlxxeA3X8wmn/WLRwaniAh6+vw/Nttu5COS20fDamOST9pc+SXVYtAIyQSHgLZ2T4mzA6/uaVfb</Y>
                <J>AAAAATBXcu4WaiiMexInYXQEBNmnp23kWZyA1ZWmsp6rZADAQjhBrhDPvRLe5Bd3AQpthgM=</J>
                <Seed>BcRyOs6vjQu/O8iR4RdZ+lNlsFw=</Seed>
                <PgenCounter>AQ==</PgenCounter>
              </DSAKeyValue>";
            TormeBexFrameworkSettings.UpdateArguments = "--updates   http://download.syretro.de/swupdate/version.xml";

            TormeBexFrameworkSettings.CheckForUpdatesAutomatically = true;
            TormeBexFrameworkSettings.CheckForTestUpdates = false;
            // The action handed over here shuts the WPF application down whenever the framework
            // invokes it.
            TormeBexFrameworkSettings.ActionBeforeStartUpdater = new Action(() => { Application.Current.Shutdown(); });
        }

        #endregion Private Methods
    }
}

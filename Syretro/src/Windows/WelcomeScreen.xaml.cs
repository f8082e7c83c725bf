using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Syretro.Common.Helpers;
using Syretro.Common.Helpers.UI;
using Syretro.Controls;
using AllaRo;
using TormeBex;

namespace Syretro.Windows
{
    /// <summary>
    /// Interaction logic for WelcomeScreen.xaml
    /// </summary>
    public partial class WelcomeScreen : AdvancedWindow
    {
        public WelcomeScreen()
        {
            InitializeComponent();

            // Load icon only if not XP
            if (SystemInfo.OsVersion >= ReadableOSVersion.WindowsVista)
            {
                try
                {
                    Uri iconUri = new Uri("pack://application:,,,/Syretro;component/Icons/aero-icon.ico", UriKind.Absolute);
                    Icon = BitmapFrame.Create(iconUri);
                }
                catch
                {

                }
            }
            
            // Set an event handler to know when to close the dialog
            this.browser.ScrollBarsEnabled = false;
            this.browser.DocumentCompleted += browser_DocumentCompleted;
            this.browser.Navigated += browser_Navigate;

            // Open the file
            browser.Navigate(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "Changelog\\index.html"));
        }

        private string ExtractFilesFromAssembly()
        {
            // Get the names of all the resources
            var resources = Assembly.GetCallingAssembly().GetManifestResourceNames();

            // Only get the changelog ones
            var changelogResources = resources.Where(name => name.Contains(".Changelog.")).ToList();

            // Create a new mapping containing the actual resource name and the normal name
            var map = changelogResources.Select(name =>
                                                    {
                                                        string relativePath = name;
                                                        bool replace = false;
                                                        if (name.Contains(".Changelog."))
                                                        {
                                                            relativePath = name.Replace(".Changelog.", "\\");
                                                            replace = true;
                                                        }
                                                        // Resource names use dots for both folders and the
                                                        // extension, so every dot but the last becomes a
                                                        // folder separator, e.g. "A.Changelog.css.site.css"
                                                        // becomes "A\css\site.css" and then
                                                        // "A.Changelog\css\site.css".
                                                        string[] pathSplit = relativePath.Split('.');
                                                        string finalPath =
                                                            String.Join("\\",
                                                                        pathSplit.Take(pathSplit.Length - 1)) +
                                                            '.' + pathSplit[pathSplit.Length - 1];
                                                        // The assembly prefix stays one folder named after the
                                                        // resource prefix, with the changelog's folders below it.
                                                        if (replace) finalPath = finalPath.Insert(finalPath.IndexOf('\\'), ".Changelog");
                                                        return new { resourceName = name, normalPath = finalPath };
                                                    });

            // Temporary path
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            dir = Path.Combine(dir, Path.GetRandomFileName());

            // Each retry appends to the previous path, so a collision nests one level deeper
            // rather than picking a sibling name.
            while ((File.Exists(dir) || Directory.Exists(dir)))
            {
                dir = Path.Combine(dir, Path.GetRandomFileName());
                // File exists or directory is occupied, re-generate path
            }

            Directory.CreateDirectory(dir);

            string indexPath = string.Empty;

            // Extract each file from the map
            foreach (var entry in map)
            {
                // Open the file
                Stream resourceStream = Assembly.GetCallingAssembly().GetManifestResourceStream(entry.resourceName);

                // Create the file
                string path = Path.Combine(dir, entry.normalPath);

                // Create the directory if it doesn't exist
                string dirpath = Path.GetDirectoryName(path);

                if (!Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }

                CopyFile(resourceStream, path);
                resourceStream.Close();

                // Any path containing "index.html" overwrites this, so with several matches the
                // last one extracted is returned; with none the result is an empty string.
                if (path.Contains("index.html"))
                {
                    indexPath = path;
                }
            }

            return indexPath;
        }

        private void CopyFile(Stream source, string destination, int bufferSize = 1024 * 1024, bool resetInputStreamPosition = true)
        {
            Stream dest = null;

            try
            {
                // FileMode.Create truncates an existing file, so a shorter resource never leaves
                // stale bytes behind.
                dest = File.Open(destination, FileMode.Create, FileAccess.Write, FileShare.None);

                // Rewinding only when the stream can seek; a non-seekable stream is copied from
                // wherever it currently stands.
                if (resetInputStreamPosition)
                {
                    if (source.CanSeek)
                        source.Position = 0;
                }

                CopyStream(source, dest, bufferSize);
            }
            finally
            {
                if (dest != null)
                    dest.Close();
            }
        }

        private void CopyStream(Stream sourceStream, Stream destinationStream, int bufferSize = 4096)  // This does not ignore the Position prop of the input Stream.
        {
            var bytes = new byte[bufferSize];
            int length;


            // Read may return fewer bytes than the buffer holds, so only the returned length is
            // written; zero ends the copy.
            while ((length = sourceStream.Read(bytes, 0, bytes.Length)) > 0)
            {
                destinationStream.Write(bytes, 0, length);
            }
        }


        /// <summary>
        /// The main window opens on every close, whether from a "close" link, a successful news hit
        /// or the user, so the app continues past this screen by any route.
        /// </summary>
        private void WelcomeScreen_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Now open the main window and continue
            MainWindow mainWindow = new MainWindow();
            // Setting MainWindow before Show keeps it as the application's main window once this
            // screen has gone.
            System.Windows.Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        ///   Handles a document complete event of the MyBrowser control
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> WebBrowserDocumentCompletedEventArgs that contains the event data. </param>
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs args)
        {
            object domDocument = browser.Document.DomDocument;
            // Assigning a string to oncontextmenu through late binding reaches the COM DOM, which
            // has no typed property here; the right-click menu is also turned off on the control
            // itself.
            domDocument.GetType().InvokeMember("oncontextmenu", System.Reflection.BindingFlags.SetProperty, null, domDocument, new string[] { "Stop" });
            browser.IsWebBrowserContextMenuEnabled = false;
        }

        /// <summary>
        /// Handles a navigate event of the MyBrowser control
        /// </summary>
        /// <param name="sender"> The source of the event. </param>
        /// <param name="args"> WebBrowserNavigatedEventArgs that contains the event data. </param>
        private void browser_Navigate(object sender, WebBrowserNavigatedEventArgs args)
        {
            // Fix DPI with 120% DPI setting cutting off some content.
            if (PresentationImageHelper.GetDPI() > 96)
            {
                // Above the default 96 DPI the page is zoomed to 90% so it fits the window; this
                // runs on every navigation.
                browser.Zoom(90);
            }

            // A link whose fragment contains "close" ends the screen.
            if (args.Url.Fragment.Contains("close"))
            {
                Close();
            }

            if (args.Url.Fragment.Contains("news"))
            {
                HtmlElementCollection elements = browser.Document.GetElementsByTagName("body");
                if (elements != null)
                {
                    if (elements.Count > 0)
                    {
                        // The hit is only reported when the body's scroll attribute does not
                        // contain "yes".
                        if (!elements[0].GetAttribute("scroll").Contains("yes"))
                        {
                            string url = elements[0].GetAttribute("custom-url");
                            
                            // With no custom-url on the body, nothing is sent and the screen stays
                            // open.
                            if (string.IsNullOrEmpty(url))
                            {
                                return;
                            }

                            // Track this hit
                            var helper = new InternetHelper();

                            // The request completes off the UI thread, so Close is marshalled
                            // through the dispatcher; on failure the screen stays open.
                            helper.RequestCompleted += (o, eventArgs) =>
                                                           {

                                                               if (eventArgs.Successful)
                                                               {
                                                                   App.CurrentApp.Dispatcher.BeginInvoke((Action) Close);
                                                               }
                                                           };

                            // The page's URL must already carry a query string, since the
                            // parameters are appended starting with "&".
                            string formatString = "{0}&appname={1}&appver={2}&osver={3}&locale={4}";

                            string requestUrl = string.Format(formatString, url, Settings.AppName, Settings.Version, SystemInfo.OsVersion, Settings.Current.Localization);

                            helper.SendGETRequestAsync(requestUrl);

                        }
                    }
                }
            }
        }
    }
}

using System;

namespace TormeBex.API
{
    /// <summary>
    /// Set by the host program at start-up, read by UpdatesFramework and TormeBexWindow.
    /// </summary>
    public static class TormeBexFrameworkSettings
    {
        /// <summary>
        /// DSA public key (.NET XML key format) for the updater's signature check.
        /// </summary>
        public static string PublickDSAKey { get; set; }

        /// <summary>
        /// Updater arguments; the feed address follows "--updates".
        /// </summary>
        public static string UpdateArguments { get; set; }

        public static bool CheckForUpdatesAutomatically { get; set; }

        /// <summary>
        /// When false, items of category "test" are not offered.
        /// </summary>
        public static bool CheckForTestUpdates { get; set; }

        /// <summary>
        /// Run when the user chooses to install, before the download link is opened.
        /// </summary>
        public static Action ActionBeforeStartUpdater { get; set; }
    }
}

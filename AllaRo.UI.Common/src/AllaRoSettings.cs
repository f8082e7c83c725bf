namespace AllaRo
{
    /// <summary>
    /// Application facts the host program sets once at start-up (CommandLineArgsProcessor.SetupAllaRo);
    /// the update check compares the feed's versions with ApplicationVersion.
    /// </summary>
    public static class AllaRoSettings
    {
        public static bool IsFirstRun { get; set; }

        public static string CompanyName { get; set; }

        public static string ApplicationName { get; set; }

        public static string ApplicationBundleId { get; set; }

        public static string ApplicationVersion { get; set; }

        public static string Localization { get; set; }

        public static string ApplicationIcon { get; set; }
    }
}

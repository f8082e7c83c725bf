namespace Syretro.Common.Entities
{
    public static class CryptSettings
    {
        /// <summary>
        /// The folder of the work folder that holds the service's results.
        /// </summary>
        public static string WorkingDirectoryName = "Crypt";
    }
}

using System;
using System.IO;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// The folders shared by the service and the client, computed alike in both: the machine-wide
    /// program data folder, and the work folder inside it where archives are made and extracted.
    /// </summary>
    public static class WorkDirHelper
    {
        public static string ProgramDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syretro");

        /// <summary>
        /// The service empties this folder when it starts and stops.
        /// </summary>
        public static string WorkDirectoryPath = Path.Combine(ProgramDataPath, "Work");

        /// <summary>
        /// A folder of the program data folder beside the work folder, so that it outlives the
        /// work folder's cleanup; null when it does not exist and is not to be created.
        /// </summary>
        public static DirectoryInfo GetSubDirectory(string name, bool create)
        {
            var directory = new DirectoryInfo(Path.Combine(ProgramDataPath, name));
            if (create)
                directory.Create();
            return directory.Exists ? directory : null;
        }

        public static string GetFullPath(string relativePath)
        {
            return Path.Combine(WorkDirectoryPath, relativePath);
        }
    }
}

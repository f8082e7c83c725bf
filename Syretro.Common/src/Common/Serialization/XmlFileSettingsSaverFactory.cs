using Syretro.Common.Helpers;

namespace Syretro.Common.Serialization
{
    public static class XmlFileSettingsSaverFactory
    {
        /// <summary>
        /// The file lies in the work folder (WorkDirHelper.GetFullPath).
        /// </summary>
        public static XmlFileSettingsSaver Create(string fileName)
        {
            return new XmlFileSettingsSaver(WorkDirHelper.GetFullPath(fileName));
        }
    }
}

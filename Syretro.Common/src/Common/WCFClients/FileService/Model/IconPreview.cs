using System.Runtime.Serialization;

namespace Syretro.Common.WCFClients.FileService.Model
{
    /// <summary>
    /// An archive's preview image (encoded image bytes), sent with a new archive and read back
    /// with the size of what the archive holds.
    /// </summary>
    [DataContract]
    public class IconPreview
    {
        [DataMember]
        public byte[] Icon { get; set; }

        /// <summary>
        /// Set when the archive was opened with a wrong password; Icon and ResultSize are then
        /// empty.
        /// </summary>
        [DataMember]
        public bool IncorrectPassword { get; set; }

        /// <summary>
        /// Total bytes of the files in the archive.
        /// </summary>
        [DataMember]
        public long ResultSize { get; set; }
    }
}

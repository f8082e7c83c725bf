using System.Collections.Generic;

namespace Syretro.Core
{
    /// <summary>
    /// Receives an archive's start, progress, errors and end. The dictionaries are keyed by the
    /// kEncryptedArchive* texts of StaticResources.
    /// </summary>
    public interface IEncryptedArchiveDelegate
    {
        void OperationStarted(IEncryptedArchive archive, Dictionary<object, object> info);
        void OperationProgress(IEncryptedArchive archive, Dictionary<object, object> info);
        void OperationError(IEncryptedArchive archive, Dictionary<object, object> info);
        void OperationFinished(IEncryptedArchive archive, Dictionary<object, object> info);
        void OperationPasswordNeeded(IEncryptedArchive archive);
        void OperationHmacMismatch(IEncryptedArchive archive, IEncryptedArchiveItem forItem);
    }
}

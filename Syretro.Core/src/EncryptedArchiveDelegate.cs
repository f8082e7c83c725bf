/*
 * Implements the archive callback interface with empty bodies, so every started, progress, error,
 * finished, password-needed and HMAC-mismatch notification is accepted and ignored. An instance
 * can be passed wherever a callback target is required.
 */
using System.Collections.Generic;

namespace Syretro.Core
{
    public class EncryptedArchiveDelegate : IEncryptedArchiveDelegate
    {
        public EncryptedArchiveDelegate()
        {
        }

        public void OperationStarted(IEncryptedArchive archive, Dictionary<object, object> info)
        {
        }

        public void OperationProgress(IEncryptedArchive archive, Dictionary<object, object> info)
        {
        }

        public void OperationError(IEncryptedArchive archive, Dictionary<object, object> info)
        {
        }

        public void OperationFinished(IEncryptedArchive archive, Dictionary<object, object> info)
        {
        }

        public void OperationPasswordNeeded(IEncryptedArchive archive)
        {
        }

        public void OperationHmacMismatch(IEncryptedArchive archive, IEncryptedArchiveItem forItem)
        {
        }
    }
}

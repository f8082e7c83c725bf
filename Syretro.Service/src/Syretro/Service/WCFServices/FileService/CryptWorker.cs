/*
 * Runs EncryptedArchive jobs for the file service. CryptEntries and Decrypt build an archive and a
 * fresh output folder, then hand a job to Run, which attaches a ProgressDelegate, records the
 * archive for Stop and runs the job on a long-running task. Each job raises ProcessStarted itself
 * once its result path is known. Run turns a false result or an exception into ErrorOccured,
 * deletes the output folder on failure, then raises ProcessFinished. GetHint, GetPreview and
 * IsFileCrypted run synchronously on their own archive instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syretro.Common.Entities;
using Syretro.Common.Helpers;
using Syretro.Common.WCFClients.FileService.EventArguments;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Core;

namespace Syretro.Service.WCFServices.FileService
{
    /// <summary>
    /// Does the file service's work with the archive engine. Encryption and decryption run on a
    /// worker thread and write into a new folder of the work folder's CryptSettings.WorkingDirectoryName;
    /// ProcessStarted gives the result's path, ProgressChanged the percent done, and ProcessFinished
    /// whether the result is complete. A failed or stopped job leaves no output behind.
    /// </summary>
    public class CryptWorker
    {
        public const string ArchiveExtension = ".aes";
        /// <summary>
        /// First item of the ErrorOccured tuple; for a wrong password the second item repeats it,
        /// otherwise it holds the engine's code or an exception message.
        /// </summary>
        public const string WrongPasswordError = "error.CryptoOperationWithWrongPasswordFound";
        public const string OperationFailedError = "error.CryptoOperationFailed";

        /// <summary>
        /// Set by Run and read by Stop; a later Run replaces it, so only the most recently started
        /// job can be stopped.
        /// </summary>
        private EncryptedArchive _runningArchive;

        public CryptWorker()
        {
        }

        /// <summary>
        /// Raised on the worker task's thread, with TimeSpan.Zero as the time argument.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<EventArgs<string>> ProcessStarted;
        public event EventHandler<EventArgs<Tuple<string, string>>> ErrorOccured;
        public event EventHandler<EventArgs<bool>> ProcessFinished;
        public event EventHandler<EventArgs<Tuple<string, string>>> SpecialEvent;

        /// <summary>
        /// The archive is named after the single entry, or after the folder of several entries.
        /// </summary>
        public void CryptEntries(List<string> entries, IconPreview preview, string password, string hint)
        {
            // Trailing separators are stripped so that a folder given as C:\data\ yields data
            // rather than the empty name GetFileName returns for it. entries must not be empty,
            // since entries[0] is read first.
            var first = entries[0].TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // With several entries the archive takes the parent folder's name: C:\data\a.txt and
            // C:\data\b.txt give data.
            var name = entries.Count == 1 ? Path.GetFileName(first) : Path.GetFileName(Path.GetDirectoryName(first));
            var outputDirectory = CreateOutputDirectory();
            // An empty name falls back to Archive, giving Archive.aes inside the new folder.
            var archive = new EncryptedArchive(Path.Combine(outputDirectory, (string.IsNullOrEmpty(name) ? "Archive" : name) + ArchiveExtension));

            Run(archive, outputDirectory, () =>
            {
                // Raised before Create, so listeners receive the target path even if creation
                // fails and the folder is later deleted.
                Raise(ProcessStarted, new EventArgs<string>(archive.ArchivePath));
                return archive.Create(entries, password, hint, preview == null ? null : preview.Icon);
            });
        }

        public void StopCryptProcess()
        {
            // Shares Stop with StopDecryptProcess: both cancel whichever archive Run last started.
            Stop();
        }

        /// <summary>
        /// The result is the archive's single top-level file or folder, or the whole output folder
        /// when the archive holds several.
        /// </summary>
        public void Decrypt(string file, string password)
        {
            var outputDirectory = CreateOutputDirectory();
            var archive = new EncryptedArchive(file);

            Run(archive, outputDirectory, () =>
            {
                // A rejected password ends the job here, before ProcessStarted is raised.
                if (!archive.ReadDirectory(password))
                    return false;
                // Item paths use / as separator: docs/a.txt and docs/b.txt give the one name docs,
                // so the result is outputDirectory\docs; adding readme.txt gives two names, and
                // the result becomes the output folder itself.
                var topLevel = archive.Items.Select(item => item.Path.Split('/')[0]).Distinct().ToList();
                Raise(ProcessStarted, new EventArgs<string>(topLevel.Count == 1 ? Path.Combine(outputDirectory, topLevel[0]) : outputDirectory));
                return archive.ExtractAll(outputDirectory);
            });
        }

        public void StopDecryptProcess()
        {
            Stop();
        }

        public bool IsFileCrypted(string file)
        {
            return EncryptedArchive.IsEncryptedArchive(file);
        }

        /// <summary>
        /// Null when the file is no archive.
        /// </summary>
        public string GetHint(string file)
        {
            var archive = new EncryptedArchive(file);
            // Open takes no password; when it returns false, null is returned and the hint is not
            // read.
            return archive.Open() ? archive.PasswordHint : null;
        }

        /// <summary>
        /// The preview and the total size of the archive's files; IncorrectPassword when the
        /// password does not open it.
        /// </summary>
        public IconPreview GetPreview(string file, string password)
        {
            var archive = new EncryptedArchive(file);
            // No ProgressDelegate is attached here, so nothing reaches this worker's events, and
            // every ReadDirectory failure, not only a wrong password, is reported as
            // IncorrectPassword.
            if (!archive.ReadDirectory(password))
                return new IconPreview { IncorrectPassword = true };
            // In an unchecked context, a ulong total above long.MaxValue would come out negative.
            return new IconPreview { Icon = archive.Preview, ResultSize = (long)archive.TotalSize };
        }

        private static string CreateOutputDirectory()
        {
            // The GUID in N format (32 hex digits) gives each job its own folder, so concurrent
            // jobs never share output.
            var path = WorkDirHelper.GetFullPath(Path.Combine(CryptSettings.WorkingDirectoryName, Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(path);
            return path;
        }

        private void Run(EncryptedArchive archive, string outputDirectory, Func<bool> job)
        {
            // Attached before the task starts so progress from the engine's first call already
            // reaches ProgressChanged.
            archive.Delegate = new ProgressDelegate(this);
            _runningArchive = archive;
            // The returned task is discarded; callers learn of completion only through
            // ProcessFinished.
            Task.Factory.StartNew(() =>
            {
                bool result = false;
                try
                {
                    result = job();
                    if (!result)
                        ReportError(archive.LastError);
                }
                catch (Exception ex)
                {
                    // Exceptions, including ones thrown by event handlers called inside the job,
                    // become OperationFailedError with the exception's message.
                    Raise(ErrorOccured, new EventArgs<Tuple<string, string>>(Tuple.Create(OperationFailedError, ex.Message)));
                }
                // On any failure the whole output folder is removed along with anything written so
                // far; a failed delete is ignored so that ProcessFinished is still raised.
                if (!result)
                {
                    try
                    {
                        Directory.Delete(outputDirectory, true);
                    }
                    catch
                    {
                    }
                }
                Raise(ProcessFinished, new EventArgs<bool>(result));
            }, TaskCreationOptions.LongRunning);
        }

        private void Stop()
        {
            // Copied to a local so the null check and the Cancel call act on the same archive even
            // if Run replaces the field meanwhile.
            var archive = _runningArchive;
            if (archive != null)
                archive.Cancel();
        }

        private void ReportError(EncryptedError error)
        {
            // Only the engine's invalid-password code maps to WrongPasswordError; any other code
            // is sent as its ToString text, and a null error as an empty text.
            if (error != null && error.ErrorCode == StaticResources.ENEncryptedArchiveInvalidPassword)
                Raise(ErrorOccured, new EventArgs<Tuple<string, string>>(Tuple.Create(WrongPasswordError, WrongPasswordError)));
            else
                Raise(ErrorOccured, new EventArgs<Tuple<string, string>>(Tuple.Create(OperationFailedError,
                    error == null ? string.Empty : error.ErrorCode.ToString())));
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // The handler arrives as a parameter, so the check and the call use the same snapshot
            // even if a subscriber detaches meanwhile.
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Passes the engine's total progress on as ProgressChanged.
        /// </summary>
        private class ProgressDelegate : EncryptedArchiveDelegate, IEncryptedArchiveDelegate
        {
            private readonly CryptWorker _worker;

            public ProgressDelegate(CryptWorker worker)
            {
                _worker = worker;
            }

            /// <summary>
            /// Declared new to hide the base method. Because this class re-implements
            /// IEncryptedArchiveDelegate, calls through the interface reach this method, while the
            /// other members keep the base versions.
            /// </summary>
            public new void OperationProgress(IEncryptedArchive archive, Dictionary<object, object> info)
            {
                object percent;
                // Only the total-progress entry is used. The value is unboxed as double, so
                // anything but a boxed double throws InvalidCastException.
                if (info.TryGetValue(StaticResources.kEncryptedArchiveTotalProgress, out percent))
                    _worker.Raise(_worker.ProgressChanged, new ProgressChangedEventArgs((double)percent, TimeSpan.Zero));
            }
        }
    }
}

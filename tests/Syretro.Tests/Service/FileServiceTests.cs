/*
 * Drives the WCF FileService directly, with no host: each test puts a Recorder into the service's
 * private `_Channels` dictionary under "test", so the callbacks the service sends to its
 * subscribers land in it. The constructor points program data at a temporary folder through
 * WorkDirCollection and builds an input tree holding note.txt and folder/sub/deep.txt, four bytes
 * each. Encryption, decryption and size counting run in the background and report through the
 * callback methods; tests wait on the finished event or poll the size. Results are looked for
 * under the crypt working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Syretro.Common.Entities;
using Syretro.Common.Helpers;
using Syretro.Common.WCFClients.FileService.EventArguments;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Common.WCFServiceInterfaces.FileService;
using Syretro.Service.WCFServices.FileService;
using Xunit;

namespace Syretro.Tests.Service
{
    /// <summary>
    /// The file service as the host creates it, with a subscriber that records its callbacks.
    /// </summary>
    [Collection("WorkDir")]
    public class FileServiceTests
    {
        private readonly string _input;
        private readonly FileService _service = new FileService();
        private readonly Recorder _client = new Recorder();

        public FileServiceTests()
        {
            var data = WorkDirCollection.UseTemporaryProgramData();
            _input = Path.Combine(data, "input");
            Directory.CreateDirectory(Path.Combine(_input, "folder", "sub"));
            File.WriteAllText(Path.Combine(_input, "note.txt"), "note");
            File.WriteAllText(Path.Combine(_input, "folder", "sub", "deep.txt"), "deep");
            // Reflection into the private field; the entry makes the Recorder a subscriber without
            // opening a channel.
            var channels = (Dictionary<string, IFileServiceCallback>)typeof(FileService)
                .GetField("_Channels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);
            channels["test"] = _client;
        }

        /// <summary>
        /// Starts encryption with a password, hint and icon preview, waits for OnProcessFinished,
        /// and returns the path OnProcessStarted reported, which is the archive.
        /// </summary>
        private string Encrypt(List<string> entries)
        {
            _service.CryptEntries(entries, new IconPreview { Icon = new byte[] { 1, 2, 3 } }, "secret", "the hint");
            Assert.True(_client.WaitFinished());
            return _client.Started;
        }

        private string[] ResultFolders()
        {
            // Each job's output lands in a folder under the crypt working folder; a missing
            // working folder counts as no results.
            var crypt = WorkDirHelper.GetFullPath(CryptSettings.WorkingDirectoryName);
            return Directory.Exists(crypt) ? Directory.GetDirectories(crypt) : new string[0];
        }

        [Fact]
        public void EncryptsEntriesIntoOneArchiveInTheWorkFolder()
        {
            var archive = Encrypt(new List<string> { Path.Combine(_input, "note.txt"), Path.Combine(_input, "folder") });

            // The archive is named after the entries' parent folder, `input`, with `.aes` added.
            Assert.Equal("input.aes", Path.GetFileName(archive));
            Assert.StartsWith(WorkDirHelper.GetFullPath(CryptSettings.WorkingDirectoryName), archive);
            Assert.Equal(100, _client.Percents.Last());
            Assert.True(_client.Result);
            Assert.True(_service.IsFileCrypted(archive));
            Assert.False(_service.IsFileCrypted(Path.Combine(_input, "note.txt")));
            Assert.Equal("the hint", _service.GetHint(archive));
        }

        [Fact]
        public void DecryptsWithTheRightPasswordAndRefusesAWrongOne()
        {
            var archive = Encrypt(new List<string> { Path.Combine(_input, "folder") });

            _client.Reset();
            _service.Decrypt(archive, "wrong");
            Assert.True(_client.WaitFinished());
            Assert.False(_client.Result);
            // A wrong password reports WrongPasswordError in both parts of the tuple and leaves no
            // new result folder beside the encryption's own.
            Assert.Equal(Tuple.Create(CryptWorker.WrongPasswordError, CryptWorker.WrongPasswordError), _client.Error);
            Assert.Single(ResultFolders());

            _client.Reset();
            _service.Decrypt(archive, "secret");
            Assert.True(_client.WaitFinished());
            Assert.True(_client.Result);
            // Started now names the output folder, called after the folder that was encrypted.
            Assert.Equal("folder", Path.GetFileName(_client.Started));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(_client.Started, "sub", "deep.txt")));
        }

        [Fact]
        public void PreviewNeedsTheRightPassword()
        {
            var archive = Encrypt(new List<string> { Path.Combine(_input, "note.txt") });

            var preview = _service.GetPreview(archive, "secret");
            Assert.False(preview.IncorrectPassword);
            Assert.Equal(new byte[] { 1, 2, 3 }, preview.Icon);
            // ResultSize 4 is note.txt's length.
            Assert.Equal(4, preview.ResultSize);
            Assert.True(_service.GetPreview(archive, "wrong").IncorrectPassword);
        }

        [Fact]
        public void StopEndsARunningJobWithoutOutput()
        {
            var big = Path.Combine(_input, "big.bin");
            // 64 << 20 bytes (64 MiB), large enough that the job is still running when the first
            // progress report arrives.
            var data = new byte[64 << 20];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(big, data);
            // Stops the job from inside a progress callback.
            _client.OnProgress = () => _service.StopCryptProcess();

            _service.CryptEntries(new List<string> { big }, new IconPreview(), "secret", "");

            Assert.True(_client.WaitFinished());
            Assert.False(_client.Result);
            Assert.True(_client.Percents.Last() < 100);
            // A stopped job leaves no result folder.
            Assert.Empty(ResultFolders());
        }

        [Fact]
        public void ItemsSizeCountsFilesAndFolderTreesAndDeleteDirectoryRemovesOne()
        {
            _service.GetItemsSize(new List<string> { Path.Combine(_input, "note.txt"), Path.Combine(_input, "folder") });
            // Polls up to 100 times 50 ms, 5 seconds in all, for note.txt's 4 bytes plus
            // deep.txt's 4.
            for (var i = 0; i < 100 && _client.Size != 8; i++)
                Thread.Sleep(50);
            Assert.Equal(8, _client.Size);

            _service.DeleteDirectory(Path.Combine(_input, "folder"));
            Assert.False(Directory.Exists(Path.Combine(_input, "folder")));
        }

        [Fact]
        public void ItemsSizeOfSeveralFoldersCountsEachTreeOnceAndANewRequestEndsTheLastOnesScans()
        {
            // 500 folders with a one-byte file each; with folder's 4 bytes the total is 504.
            var big = Path.Combine(_input, "big");
            for (var i = 0; i < 500; i++)
            {
                Directory.CreateDirectory(Path.Combine(big, i.ToString()));
                File.WriteAllText(Path.Combine(big, i.ToString(), "f"), "1");
            }
            var folder = Path.Combine(_input, "folder");

            _service.GetItemsSize(new List<string> { big, folder });
            Assert.Equal(504, SettledSize());

            // The third request follows at once, so scans from the second must stop and add
            // nothing to its 4.
            _service.GetItemsSize(new List<string> { big, folder });
            _service.GetItemsSize(new List<string> { folder });
            Assert.Equal(4, SettledSize());
        }

        /// <summary>
        /// Returns the size once it has stayed the same over a 500 ms pause.
        /// </summary>
        private long SettledSize()
        {
            long size;
            do
            {
                size = _client.Size;
                Thread.Sleep(500);
            } while (_client.Size != size);
            return size;
        }

        [Fact]
        public void EtaIsTheTimeLeftAtTheAverageSpeedSinceTheFirstReport()
        {
            // Calls the private progress handler directly; the zero ETA passed in shows the
            // reported ETA comes from the service's own timing.
            var report = typeof(FileService).GetMethod("fileManager_ProgressChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            Action<double> progress = percent => report.Invoke(_service, new object[] { null, new ProgressChangedEventArgs(percent, TimeSpan.Zero) });

            // The 0 percent report starts the timing; 10 percent about a second later sets the
            // speed.
            progress(0);
            Thread.Sleep(500);
            progress(5);
            Thread.Sleep(500);
            progress(10);

            // 10 percent a second leaves 9 seconds for the last 90 percent.
            Assert.InRange(_client.Eta.TotalSeconds, 8, 10);
        }

        private class Recorder : IFileServiceCallback
        {
            private readonly ManualResetEvent _finished = new ManualResetEvent(false);

            public string Started;
            public bool Result;
            public Tuple<string, string> Error;
            public long Size;
            public TimeSpan Eta;
            public List<double> Percents = new List<double>();
            public Action OnProgress;

            public bool WaitFinished()
            {
                // Waits at most 60 seconds, returning false if the job never finished.
                return _finished.WaitOne(60000);
            }

            /// <summary>
            /// Clears only the finished event, Started and Error; Result, Percents and Size keep
            /// their values.
            /// </summary>
            public void Reset()
            {
                _finished.Reset();
                Started = null;
                Error = null;
            }

            public void OnProcessStarted(string tempLocation) { Started = tempLocation; }

            public void OnProgressChanged(double percent, TimeSpan eta)
            {
                Percents.Add(percent);
                Eta = eta;
                // Lets a test act from inside a progress callback while the job runs.
                if (OnProgress != null)
                    OnProgress();
            }

            public void OnProcessFinished(bool result)
            {
                Result = result;
                _finished.Set();
            }

            public void OnCalculatedSizeChanged(long size) { Size = size; }
            public void OnSpecialEvent(Tuple<string, string> args) { }
            public void OnErrorOccured(Tuple<string, string> args) { Error = args; }
        }
    }
}

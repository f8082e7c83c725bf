/*
 * Exercises EncryptedArchive end to end on a small file tree in a per-test temporary folder:
 * creating an archive, reading its plain header fields, listing and extracting with a password,
 * refusing wrong or empty passwords and altered data, cancelling from another thread, and
 * round-tripping the directory locator. MakeTree builds the tree and returns its three top-level
 * entries, and Create packs them into a.syr with a fixed password, hint and preview. A Recorder
 * delegate captures progress dictionaries and HMAC mismatch reports. Failures are checked through
 * LastError's domain and code, taken from StaticResources under the alias R; Dispose deletes the
 * whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Syretro.Core;
using Xunit;
using R = Syretro.Core.StaticResources;

namespace Syretro.Tests.Core
{
    public class EncryptedArchiveTests : IDisposable
    {
        /// <summary>
        /// One fixed UTC time set on every source entry, so extraction can be checked for restored
        /// write times.
        /// </summary>
        static readonly DateTime Stamp = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own freshly created folder.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        string Src { get { return Path.Combine(_dir, "src"); } }
        string Arc { get { return Path.Combine(_dir, "a.syr"); } }
        /// <summary>
        /// Each read makes sure the output folder exists before handing back its path.
        /// </summary>
        string Out { get { return Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName; } }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The `new` methods hide the base ones, and listing IEncryptedArchiveDelegate again
        /// re-implements the interface, so calls the archive makes through the interface reach
        /// these methods.
        /// </summary>
        class Recorder : EncryptedArchiveDelegate, IEncryptedArchiveDelegate
        {
            public Action<Dictionary<object, object>> Progress = i => { };
            public List<IEncryptedArchiveItem> Mismatched = new List<IEncryptedArchiveItem>();
            public new void OperationProgress(IEncryptedArchive a, Dictionary<object, object> info) { Progress(info); }
            public new void OperationHmacMismatch(IEncryptedArchive a, IEncryptedArchiveItem item) { Mismatched.Add(item); }
        }

        // ".cfg" is Hidden|Directory under Mono; big.bin spans several data chunks.
        string[] MakeTree()
        {
            // Seed 1 gives the same 50000 bytes on every run.
            var big = new byte[50000];
            new Random(1).NextBytes(big);
            // b.txt is an empty file inside the `.cfg` folder; c.txt sits two levels down.
            var files = new Dictionary<string, byte[]> { { "a.txt", Encoding.UTF8.GetBytes("secret 1") }, { "big.bin", big },
                { "tree/.cfg/b.txt", new byte[0] }, { "tree/sub/c.txt", Encoding.UTF8.GetBytes("secret 2") } };
            // An empty folder, which must also survive the round trip.
            Directory.CreateDirectory(Path.Combine(Src, "tree/empty"));
            foreach (var f in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Src, f.Key)));
                File.WriteAllBytes(Path.Combine(Src, f.Key), f.Value);
            }
            // Sets the fixed time on files and folders alike.
            foreach (string p in Directory.GetFileSystemEntries(Src, "*", SearchOption.AllDirectories))
                Directory.SetLastWriteTimeUtc(p, Stamp);
            // Only the three top-level entries are passed; the archive has to recurse into `tree`
            // itself.
            return new[] { "a.txt", "big.bin", "tree" }.Select(n => Path.Combine(Src, n)).ToArray();
        }

        bool Create(IEncryptedArchiveDelegate del = null)
        {
            // Arguments after the entries are the password, the password hint and the preview
            // bytes.
            return new EncryptedArchive(Arc) { Delegate = del }.Create(MakeTree(), "pw", "my hint", new byte[] { 1, 2, 3 });
        }

        static void AssertError(int code, EncryptedArchive a)
        {
            Assert.Equal(R.ENEncryptedArchiveErrorDomain, a.LastError.Domain);
            Assert.Equal(code, a.LastError.ErrorCode);
        }

        [Fact]
        public void CreateWritesAnEncryptedArchive()
        {
            var progress = new List<object>();
            // Collects the total-progress value from each progress dictionary; the last one must
            // be 100.0.
            Assert.True(Create(new Recorder { Progress = i => progress.Add(i[R.kEncryptedArchiveTotalProgress]) }));
            byte[] bytes = File.ReadAllBytes(Arc);
            // The archive opens with the header marker in its first four bytes.
            Assert.Equal(R.ENSyretroHeader, BitConverter.ToUInt32(bytes, 0));
            // Neither file contents nor a nested file name appear as plain text, so the item
            // directory is encrypted as well.
            Assert.DoesNotContain("secret", Encoding.UTF8.GetString(bytes));
            Assert.DoesNotContain("c.txt", Encoding.UTF8.GetString(bytes));
            Assert.Equal(100.0, progress.Last());
        }

        [Fact]
        public void HintPreviewAndDetectionNeedNoPassword()
        {
            Assert.True(Create());
            var a = new EncryptedArchive(Arc);
            // Open reads the hint and preview without a password.
            Assert.True(a.Open() && EncryptedArchive.IsEncryptedArchive(Arc));
            Assert.Equal("my hint", a.PasswordHint);
            Assert.Equal(new byte[] { 1, 2, 3 }, a.Preview);
            // The first 100 bytes of a real archive start like one but stop short; these, plain
            // files, an empty file and a folder must all be rejected.
            File.WriteAllBytes(_dir + "/fake", File.ReadAllBytes(Arc).Take(100).ToArray());
            foreach (string other in new[] { _dir + "/fake", Src + "/a.txt", Src + "/tree/.cfg/b.txt", Src })
                Assert.False(EncryptedArchive.IsEncryptedArchive(other));
        }

        [Fact]
        public void ExtractRestoresNamesFoldersContentsAndDates()
        {
            Assert.True(Create());
            var a = new EncryptedArchive(Arc);
            // ReadDirectory needs the password to decrypt the item list.
            Assert.True(a.ReadDirectory("pw"));
            string[] source = Directory.GetFileSystemEntries(Src, "*", SearchOption.AllDirectories);
            // TotalSize counts file lengths only; folders add nothing.
            Assert.Equal((ulong)source.Where(File.Exists).Sum(p => new FileInfo(p).Length), a.TotalSize);
            Assert.True(a.ExtractAll(Out));
            // Equal entry counts show empty and hidden folders come back too.
            Assert.Equal(source.Length, Directory.GetFileSystemEntries(Out, "*", SearchOption.AllDirectories).Length);
            foreach (string p in source)
            {
                string q = Out + p.Substring(Src.Length);
                // A file must match byte for byte; a folder must come back as a folder, leaving
                // null on both sides.
                Assert.Equal(File.Exists(p) ? File.ReadAllBytes(p) : null, Directory.Exists(q) ? null : File.ReadAllBytes(q));
                // Write times are restored on files and folders.
                Assert.Equal(Stamp, Directory.GetLastWriteTimeUtc(q));
            }
        }

        [Fact]
        public void WrongPasswordTamperedDataAndEmptyPasswordAreRefused()
        {
            Assert.True(Create());
            var a = new EncryptedArchive(Arc);
            // A wrong password fails with InvalidPassword, and a later ExtractAll on the same
            // object also fails without writing anything.
            Assert.False(a.ReadDirectory("wrong"));
            AssertError(R.ENEncryptedArchiveInvalidPassword, a);
            Assert.False(a.ExtractAll(Out));
            Assert.Empty(Directory.GetFileSystemEntries(Out));
            // An empty password, when reading or when creating with null, gives
            // NoPasswordSpecified.
            Assert.False(a.ReadDirectory(""));
            AssertError(R.ENEncryptedArchiveNoPasswordSpecified, a);
            Assert.False(a.Create(new[] { Src }, null, null, null));
            AssertError(R.ENEncryptedArchiveNoPasswordSpecified, a);

            // After the failures the same object can still read with the right password.
            Assert.True(a.ReadDirectory("pw"));
            var big = a.Items.Single(i => i.Path == "big.bin");
            byte[] bytes = File.ReadAllBytes(Arc);
            // Flips one bit 100 bytes into big.bin's stored data; FileDataPosition is an offset
            // into the archive file.
            bytes[big.FileDataPosition + 100] ^= 1;
            File.WriteAllBytes(Arc, bytes);
            var recorder = new Recorder();
            a.Delegate = recorder;
            // The altered file fails its HMAC and is reported once and not written, while the
            // other files still extract.
            Assert.False(a.ExtractAll(Out));
            AssertError(R.ENEncryptedArchiveHMACCheckFailed, a);
            Assert.Same(big, recorder.Mismatched.Single());
            Assert.False(File.Exists(Out + "/big.bin"));
            Assert.True(File.Exists(Out + "/tree/sub/c.txt"));
        }

        // Cancel comes from this thread while the operation runs on another.
        static void CancelWhileRunning(EncryptedArchive a, Func<bool> operation)
        {
            // The first progress callback signals that the operation runs, then blocks until
            // Cancel has been called, so the cancel always lands mid-operation; the operation must
            // then return false with the cancelled error.
            var running = new ManualResetEventSlim();
            var cancelled = new ManualResetEventSlim();
            a.Delegate = new Recorder { Progress = i => { running.Set(); cancelled.Wait(); } };
            bool result = true;
            // `result` starts true, so only a false from the operation passes the later check.
            var thread = new Thread(() => result = operation());
            thread.Start();
            Assert.True(running.Wait(30000));
            a.Cancel();
            cancelled.Set();
            thread.Join();
            Assert.False(result);
            AssertError(R.ENEncryptedArchiveErrorOperationCancelled, a);
        }

        [Fact]
        public void CancelEndsCreateAndExtract()
        {
            var creating = new EncryptedArchive(Arc);
            string[] tree = MakeTree();
            CancelWhileRunning(creating, () => creating.Create(tree, "pw", null, null));
            // A cancelled Create leaves no archive file.
            Assert.False(File.Exists(Arc));

            Assert.True(Create());
            var extracting = new EncryptedArchive(Arc);
            Assert.True(extracting.ReadDirectory("pw"));
            CancelWhileRunning(extracting, () => extracting.ExtractAll(Out));
            // A cancelled extract leaves no files; only folders are allowed to remain.
            Assert.Empty(Directory.GetFiles(Out, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void LocatorRoundTripsWithAndWithoutOptionalParts()
        {
            // Round-trips one locator with flags 0x1F and every optional part set, and one with
            // flags 0 and every optional part null.
            foreach (bool full in new[] { true, false })
            {
                var saved = new EncryptedArchiveDirectoryLocator { Version = 1, DirectoryPosition = 5, DirectorySize = 7, Reserved2 = 3,
                    Flags = full ? 0x1Fu : 0, PasswordHint = full ? "\u00fc" : null, Hmac = full ? new byte[32] : null,
                    Salt = full ? new byte[16] : null, Preview = full ? new byte[] { 9 } : null };
                byte[] data = saved.Save();
                // Save ends with four bytes holding the total length of the saved data.
                Assert.Equal((uint)data.Length, BitConverter.ToUInt32(data, data.Length - 4));
                var l = new EncryptedArchiveDirectoryLocator();
                Assert.True(l.Load(data));
                Func<IEncryptedArchiveDirectoryLocator, object[]> parts = x => new object[] { x.Version, x.DirectoryPosition,
                    x.DirectorySize, x.Reserved2, x.Flags, x.PasswordHint, x.Hmac, x.Salt, x.Preview };
                Assert.Equal(parts(saved), parts(l));
                // Dropping the first four bytes must make Load fail.
                Assert.False(l.Load(data.Skip(4).ToArray()));
            }
        }

        [Fact]
        public void MarkersAreDistinct()
        {
            // Every public uint field with Header in its name is a marker; all 29 must differ.
            var markers = typeof(R).GetFields().Where(f => f.FieldType == typeof(uint) && f.Name.Contains("Header")).Select(f => f.GetValue(null));
            Assert.Equal(29, markers.Distinct().Count());
        }
    }
}

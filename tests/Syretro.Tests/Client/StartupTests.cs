/*
 * Tests the startup pieces the client rests on: the single-instance program base with its WCF host
 * and shared lock, the settings file in the work directory, the plural rules and the embedded
 * texts, and the asynchronous GET helper. Settings and Texts each keep their loaded instance in a
 * private static `_current` field, and the tests clear it through reflection so the next `Current`
 * is built again. The settings tests point WorkDirHelper at a temporary folder and put the earlier
 * path back on Dispose. The HTTP test serves a loopback listener on a port found free just before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using Syretro.Common.Helpers;
using Syretro.Common.ManagedProgram;
using Syretro.Common.SingleInstance;
using Syretro.Common.WCFHelpers;
using Syretro.Localization;
using Xunit;

namespace Syretro.Tests.Client
{
    public class StartupSingleInstanceTests
    {
        /// <summary>
        /// A SingleInstanceProgramBase whose first-instance body is a delegate set per test, and
        /// which records every argument array handed over to it, so the test can act while the
        /// program runs as first instance.
        /// </summary>
        private class TestProgram : SingleInstanceProgramBase
        {
            /// <summary>
            /// Joined to the process id in the host address, so the several programs built inside
            /// one test process never ask for the same address.
            /// </summary>
            private readonly string _suffix = Guid.NewGuid().ToString("N");
            public Func<TestProgram, int> First;
            public readonly List<string[]> Arrived = new List<string[]>();

            public override string ProgramId { get; set; }
            /// <summary>
            /// Derived from ProgramId, so programs built with the same id share one lock;
            /// assignments are ignored.
            /// </summary>
            public override string OtherProcessesExecutionLockingSemaphoreName { get { return ProgramId + "-lock"; } set { } }
            /// <summary>
            /// Passing this argument makes a launch run as first instance even while another holds
            /// the lock, as the `/first` run inside the test shows.
            /// </summary>
            public override string ForceFirstInstanceCommandLineArgument { get { return "/first"; } }
            public override int RunFirstInstance(List<string> argsList) { return First(this); }
            public override void OnExternalArgumentsArrived(string[] args) { Arrived.Add(args); }
            /// <summary>
            /// Returning 2 lets the test tell a second-instance run apart from any value its First
            /// delegate would give.
            /// </summary>
            public override int RunSecondInstance(List<string> argsList) { return 2; }
            public override WCFUriBase GetSingleInstanceWcfUri(int processId) { return WCFUri.GetSingleInstanceServiceUri(processId + "-" + _suffix); }
            /// <summary>
            /// Exposes the base's host, so the test can check it while running and see it gone
            /// afterwards.
            /// </summary>
            public ServiceHost Host { get { return SingleInstanceHost; } }
        }

        // The client side (a later process calling the host over its named pipe) cannot run under
        // Mono; the first instance's host is called in-process, and later launches share its mutex.
        [Fact]
        public void FirstInstanceHostsHandOverAndLaterLaunchesDoNotRunTheProgram()
        {
            // A fresh id per run keeps the lock names apart from other runs of this test.
            var id = "SyretroTest" + Guid.NewGuid().ToString("N");
            var first = new TestProgram { ProgramId = id };
            // Runs inside `first.Run` while the host is open and the lock held; all checks on the
            // live host and on later launches must happen here.
            first.First = p =>
            {
                Assert.Equal(CommunicationState.Opened, p.Host.State);
                // The host has exactly one endpoint, at the address the program computes for the
                // current process id.
                Assert.Equal(p.GetSingleInstanceWcfUri(Process.GetCurrentProcess().Id).FullAddress,
                    p.Host.Description.Endpoints.Single().Address.Uri.ToString());
                // The host holds a singleton service; calling it in-process takes the place of a
                // later process calling over the pipe.
                var service = (ISingleInstanceService)p.Host.SingletonInstance;
                Assert.Equal(id, service.GetID());
                // Should reach OnExternalArgumentsArrived; checked once Run has returned.
                service.SendArguments(new[] { "a.txt" });

                // Same id while the first holds the lock: the launch takes the second-instance
                // path and returns 2, and its First delegate, which would give 1, never runs.
                Assert.Equal(2, new TestProgram { ProgramId = id, First = q => 1 }.Run(new[] { "b.txt" }));
                // The forcing argument sends this launch down the first-instance path despite the
                // held lock, so its delegate runs and gives 3.
                Assert.Equal(3, new TestProgram { ProgramId = id, First = q => 3 }.Run(new[] { "/first" }));
                return 0;
            };

            // Run returns what RunFirstInstance returned, here the delegate's 0.
            Assert.Equal(0, first.Run(new[] { "x.txt" }));
            Assert.Equal(new[] { "a.txt" }, first.Arrived.Single());
            // After Run the base no longer holds a host.
            Assert.Null(first.Host);
            // The mutex was released: the next launch is a first instance again.
            Assert.Equal(5, new TestProgram { ProgramId = id, First = q => 5 }.Run(new string[0]));
        }
    }

    /// <summary>
    /// The collection keeps this class from running in parallel with other classes that change
    /// WorkDirHelper's static path.
    /// </summary>
    [Collection("WorkDirHelper")]
    public class StartupSettingsTests : IDisposable
    {
        private readonly string _workDir = Path.Combine(Path.GetTempPath(), "SyretroStartup" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor changes it, so Dispose can put it back.
        /// </summary>
        private readonly string _oldWorkDir = WorkDirHelper.WorkDirectoryPath;

        public StartupSettingsTests()
        {
            WorkDirHelper.WorkDirectoryPath = _workDir;
            // Without this a Settings object cached by an earlier test, bound to another folder,
            // would be returned.
            ForgetCurrentSettings();
        }

        public void Dispose()
        {
            // Cleared again so later tests do not get settings tied to the folder deleted below.
            ForgetCurrentSettings();
            WorkDirHelper.WorkDirectoryPath = _oldWorkDir;
            if (Directory.Exists(_workDir))
                Directory.Delete(_workDir, true);
        }

        private static void ForgetCurrentSettings()
        {
            // The field is static, so SetValue takes a null target; setting it to null drops the
            // cached instance.
            typeof(Settings).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// No file at all (null) and a truncated XML file must both give the first-run defaults.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("<Settings><ShowWelcomeScreen>maybe")]
        public void MissingOrBrokenFileGivesFirstRunDefaultsAndWritesThem(string fileText)
        {
            var file = WorkDirHelper.GetFullPath(Settings.SettingFileName);
            // Only the broken-file case writes anything; in the null case the work folder may not
            // exist yet.
            if (fileText != null)
            {
                Directory.CreateDirectory(_workDir);
                File.WriteAllText(file, fileText);
            }

            var settings = Settings.Current;

            Assert.Equal("Bulgarian.", settings.Localization);
            Assert.True(settings.ShowWelcomeScreen);
            Assert.False(settings.ShowGdprWelcome);
            // Reading Current has written the defaults to the file, replacing the broken text.
            Assert.Contains("<ShowWelcomeScreen>true</ShowWelcomeScreen>", File.ReadAllText(file));
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            var settings = Settings.Current;
            settings.Localization = "Russian";
            settings.ShowWelcomeScreen = false;
            settings.ShowGdprWelcome = true;
            // Save reports success as a bool.
            Assert.True(settings.Save());

            ForgetCurrentSettings();
            var read = Settings.Current;

            // With the cache cleared, Current builds a new object from the file just saved.
            Assert.NotSame(settings, read);
            Assert.Equal("Russian", read.Localization);
            Assert.False(read.ShowWelcomeScreen);
            Assert.True(read.ShowGdprWelcome);
        }

        /// <summary>
        /// Each row gives a localization, counts and the expected form per count: Russian puts 1
        /// and 21 in form 0, 2 and 22 in form 1, and 11, 12, 25 and 0 in form 2; English puts 0
        /// with the plural; French puts 0 with 1; the last two names give form 0 for both 1 and 2.
        /// </summary>
        [Theory]
        [InlineData("English", new[] { 1, 0, 5 }, new[] { 0, 1, 1 })]
        [InlineData("French", new[] { 0, 1, 2 }, new[] { 0, 0, 1 })]
        [InlineData("Russian", new[] { 1, 21, 2, 22, 11, 12, 25, 0 }, new[] { 0, 0, 1, 1, 2, 2, 2, 2 })]
        [InlineData("Slovak", new[] { 1, 2, 4, 5, 0 }, new[] { 0, 1, 1, 2, 2 })]
        [InlineData("BrazilianPortuguese.", new[] { 1, 2 }, new[] { 0, 0 })]
        [InlineData("Klingon", new[] { 1, 2 }, new[] { 0, 0 })]
        public void PluralFormFollowsTheLanguagesRule(string localization, int[] counts, int[] forms)
        {
            // PluralRule takes the language from Settings.Current, so setting it here selects the
            // rule used below.
            Settings.Current.Localization = localization;

            Assert.Equal(forms, counts.Select(PluralRule.GetPluralForm).ToArray());
        }

        // The ETA texts: the unit flags choose between the minutes and the seconds texts.
        [Fact]
        public void PluralStringForDaysTakesTheUnitItsFlagsName()
        {
            // Filling the private static cache with the embedded English texts lets PluralRule
            // find its strings without any culture lookup.
            var current = typeof(Texts).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);
            using (var stream = typeof(Texts).Assembly.GetManifestResourceStream("Syretro.Localization.EngUS.xml"))
                current.SetValue(null, new XmlSerializer(typeof(Texts)).Deserialize(stream));
            try
            {
                Settings.Current.Localization = "English";

                // With default flags 2 gives the minutes text in plural form; the flags (false,
                // true) select seconds, and 1 takes the singular form.
                Assert.Equal("2 minutes left", PluralRule.GetPluralStringForDays(2));
                Assert.Equal("1 second left", PluralRule.GetPluralStringForDays(1, false, true));
            }
            finally
            {
                // Cleared in finally so later tests never see these texts, even when an assertion
                // fails.
                current.SetValue(null, null);
            }
        }
    }

    public class StartupTextsTests
    {
        // What LoadLocalization does after the culture lookup, on the shipped English texts.
        [Fact]
        public void EmbeddedTextsHoldEveryPropertyAndFormatAsLoaded()
        {
            var assembly = typeof(Texts).Assembly;
            Texts texts;
            using (var stream = assembly.GetManifestResourceStream("Syretro.Localization.EngUS.xml"))
                texts = (Texts)new XmlSerializer(typeof(Texts)).Deserialize(stream);

            // Every public instance property must be set after deserializing; string properties
            // without IgnoreAttribute also go through string.Format with one argument, which
            // throws on a malformed placeholder or any index above 0.
            foreach (var property in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = property.GetValue(texts, null);
                Assert.True(value != null, property.Name + " is missing");
                if (property.PropertyType == typeof(string) && !property.GetCustomAttributes(typeof(IgnoreAttribute), false).Any())
                    string.Format((string)value, "\"");
            }
            // A sample value showing the plural texts keep their placeholder.
            Assert.Equal("{0} files", texts.FilesDescription_PluralForm1);
        }
    }

    public class StartupInternetHelperTests
    {
        [Fact]
        public void RequestCompletedReportsWhetherTheServerAnsweredWithSuccess()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so
            // HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                var served = new Thread(() =>
                {
                    // Serves exactly the two requests made below; only the path `/news` gets 200,
                    // any other 404, and the query string plays no part.
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/news" ? 200 : 404;
                        context.Response.Close();
                    }
                }) { IsBackground = true };
                served.Start();

                Assert.True(Request("http://127.0.0.1:" + port + "/news?id=1&appname=Syretro"));
                Assert.False(Request("http://127.0.0.1:" + port + "/missing"));
            }
            finally
            {
                // Closed in finally, so the port is released even when an assertion fails.
                listener.Close();
            }
        }

        /// <summary>
        /// Turns the event-based GET into a bool: waits up to 10 seconds for RequestCompleted and
        /// returns its Successful flag; `successful` is set before `done`, so after a successful
        /// wait it always holds a value.
        /// </summary>
        private static bool Request(string url)
        {
            var done = new ManualResetEvent(false);
            bool? successful = null;
            var helper = new InternetHelper();
            helper.RequestCompleted += (sender, args) => { successful = args.Successful; done.Set(); };
            helper.SendGETRequestAsync(url);
            Assert.True(done.WaitOne(10000));
            return successful.Value;
        }
    }
}

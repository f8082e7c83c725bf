/*
 * Checks that UpdatesFramework.AutoCheckUpdate fetches the RSS feed named in UpdateArguments,
 * compares its release with the configured application version and calls back, on the given
 * dispatcher's thread, only for a newer release. A loopback HttpListener answers one request with
 * the Feed template, and a background thread running a WPF Dispatcher plays the UI thread. The
 * settings are static, so each case sets all of them first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AllaRo;
using TormeBex.API;
using TormeBex.RSS;
using Xunit;

namespace Syretro.Tests.Markers
{
    public class UpdateCheckTests
    {
        // The feed holds a release of the given version and a newer test build, which is skipped
        // while CheckForTestUpdates is off.
        private const string Feed = "<rss version=\"2.0\"><channel><title>Syretro</title>"
            + "<item><title>Syretro {0}</title><link>http://127.0.0.1/Syretro.exe</link><description>Notes</description><version>{0}</version></item>"
            + "<item><title>Beta</title><link>http://127.0.0.1/Beta.exe</link><category>test</category><version>9.9.9</version></item>"
            + "</channel></rss>";

        /// <summary>
        /// Serving 1.3.0 against version 1.2.0 must call back with it; serving the same 1.2.0 must
        /// not; serving nothing leaves the freed port unanswered and must not call back either.
        /// </summary>
        [Theory]
        [InlineData(true, "1.3.0", "1.3.0")]
        [InlineData(true, "1.2.0", null)]
        [InlineData(false, null, null)]
        public async Task AutoCheckUpdate_CallsBackOnlyForNewerRelease(bool serve, string served, string expected)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            AllaRoSettings.ApplicationVersion = "1.2.0";
            TormeBexFrameworkSettings.CheckForUpdatesAutomatically = true;
            TormeBexFrameworkSettings.CheckForTestUpdates = false;
            // The feed address the check reads is carried in these arguments.
            TormeBexFrameworkSettings.UpdateArguments = "--updates   http://127.0.0.1:" + port + "/version.xml";

            var listener = new HttpListener();
            if (serve)
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                listener.BeginGetContext(ar =>
                {
                    var response = listener.EndGetContext(ar).Response;
                    var body = Encoding.UTF8.GetBytes(string.Format(Feed, served));
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }, null);
            }

            // A dispatcher running on its own thread stands for the UI thread.
            Dispatcher dispatcher = null;
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
            ui.Start();
            ready.WaitOne();

            RssFeed feed = null;
            Thread callbackThread = null;
            // Awaited, so the check has finished before shutting the dispatcher down.
            await new UpdatesFramework().AutoCheckUpdate(dispatcher, rss => { feed = rss; callbackThread = Thread.CurrentThread; });
            // Queued behind any callback the check has posted; Mono's Dispatcher has no Invoke.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(dispatcher.InvokeShutdown));
            Assert.True(ui.Join(10000));
            listener.Close();

            Assert.Equal(expected, feed == null ? null : feed.Items[0].Version);
            if (feed != null)
            {
                // The test build's 9.9.9 item is left out while CheckForTestUpdates is off,
                // leaving one item.
                Assert.Single(feed.Items);
                // The callback ran on the dispatcher's thread, not on the thread that made the
                // check.
                Assert.Same(ui, callbackThread);
            }
        }
    }
}

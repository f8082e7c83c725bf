using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using AllaRo;
using TormeBex.RSS;

namespace TormeBex.API
{
    public class UpdatesFramework
    {
        /// <summary>
        /// Reads the feed off the UI thread. Only when it holds an item newer than
        /// AllaRoSettings.ApplicationVersion is the callback invoked, on the dispatcher, with the feed
        /// cut down to its newest item. No answer, a bad feed or no newer item calls nothing.
        /// The returned task ends when the check is done.
        /// </summary>
        public Task AutoCheckUpdate(Dispatcher dispatcher, Action<RssFeed> callback)
        {
            if (!TormeBexFrameworkSettings.CheckForUpdatesAutomatically)
                return Task.FromResult(0);

            return Task.Run(() =>
            {
                RssFeed feed = CheckUpdate();

                if (feed != null)
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, feed);
            });
        }

        private static RssFeed CheckUpdate()
        {
            try
            {
                string[] args = TormeBexFrameworkSettings.UpdateArguments.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string url = args[Array.IndexOf(args, "--updates") + 1];

                using (WebResponse response = WebRequest.Create(url).GetResponse())
                {
                    RssFeed feed = new RssFeed(response.GetResponseStream());
                    Version current = new Version(AllaRoSettings.ApplicationVersion);

                    feed.Items.RemoveAll(item => (item.IsTest && !TormeBexFrameworkSettings.CheckForTestUpdates)
                        || new Version(item.Version) <= current);

                    if (feed.Items.Count == 0)
                        return null;

                    // Newest first; of equal versions a release wins over a test build.
                    XMLItem newest = feed.Items.OrderByDescending(item => new Version(item.Version)).ThenBy(item => item.IsTest).First();
                    feed.Items.RemoveAll(item => item != newest);

                    return feed;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

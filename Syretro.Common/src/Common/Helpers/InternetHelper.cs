using System;
using System.Net;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// Sends a GET request and reports, on a thread-pool thread, whether the server answered with
    /// a success status. The answer's body is not read.
    /// </summary>
    public class InternetHelper
    {
        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

        public void SendGETRequestAsync(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.BeginGetResponse(OnResponse, request);
            }
            catch (Exception)
            {
                OnRequestCompleted(false);
            }
        }

        private void OnResponse(IAsyncResult result)
        {
            bool successful;
            try
            {
                using (var response = (HttpWebResponse)((HttpWebRequest)result.AsyncState).EndGetResponse(result))
                    successful = (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
            }
            catch (Exception)
            {
                // Error statuses arrive as a WebException.
                successful = false;
            }
            OnRequestCompleted(successful);
        }

        private void OnRequestCompleted(bool successful)
        {
            var handler = RequestCompleted;
            if (handler != null)
                handler(this, new RequestCompletedEventArgs(successful));
        }
    }
}

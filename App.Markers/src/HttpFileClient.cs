/*
 * Performs HTTP GET and POST transfers with HttpWebRequest and reports their outcome through
 * events. Each public transfer method builds its request with CreateRequest or
 * CreateUploadRequest, which resolve the address against BaseAddress and apply the user agent, the
 * configured headers and the timeout. Uploads write the body in BufferSize chunks, and response
 * bodies go through CopyResponse, either into a rewound MemoryStream or into a stream the caller
 * supplies. Each Async or DownloadFile wrapper runs the matching synchronous method on a
 * background thread or inline and passes its result to DownloadCompleted. One set of cancelled,
 * stopped and pause state is shared by whichever transfer is running: every new request clears
 * cancelled, and every upload also clears stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace App.Markers
{
    internal class HttpFileClient
    {
        #region Private Fields

        /// <summary>
        /// Process-wide starting value for userAgent, read by the field initializer below when an
        /// instance is built.
        /// </summary>
        private static string defaultUserAgent = "";

        /// <summary>
        /// When set, request addresses are resolved relative to this as a base URI; when null, each
        /// address must be absolute.
        /// </summary>
        private string baseAddress = null;
        /// <summary>
        /// Set by Cancel and checked by CopyResponse, so it only affects reading a response, never
        /// writing an upload body.
        /// </summary>
        private bool cancelled = false;
        /// <summary>
        /// Set by Stop and checked only on the upload path; download requests neither read it nor
        /// clear it.
        /// </summary>
        private bool stopped = false;

        /// <summary>
        /// The constructor replaces this with LogHolder.GetUserAgent(), so a DefaultUserAgent set
        /// before construction does not survive it.
        /// </summary>
        private string userAgent = defaultUserAgent;

        /// <summary>
        /// Sent only on upload requests; GET requests built by CreateRequest carry no content type.
        /// </summary>
        private string contentType = StringResources.DefaultContentType;

        /// <summary>
        /// Each entry is added to every request; the constructor replaces this empty dictionary
        /// with the loaded settings.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>();

        /// <summary>
        /// The configured value is read as milliseconds and later applied to both Timeout and
        /// ReadWriteTimeout of each request.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromMilliseconds(IntValues.GetDouble(660));
        /// <summary>
        /// Serves as the upload chunk size, the read buffer size in CopyResponse and the starting
        /// capacity of the MemoryStream in ReadResponse.
        /// </summary>
        private int bufferSize = IntValues.Get(668);

        /// <summary>
        /// Signaled means paused; CopyResponse calls WaitWhileSignaled on this before the first
        /// read and after each chunk is read.
        /// </summary>
        private SignalGate pauseGate = new SignalGate();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Headers come from the settings section named by StringResources.HeadersSection, so every
        /// request from this instance carries them.
        /// </summary>
        public HttpFileClient()
        {
            this.UserAgent = LogHolder.GetUserAgent();
            this.Headers = new SettingsLoader(StringResources.HeadersSection).Headers;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Opens a plain TCP connection to a fixed host on port 80 and, if that throws, to a second
        /// host on port 443; any success returns true, two failures return false. The connects
        /// block the calling thread until they succeed or fail.
        /// </summary>
        public static bool IsInternetAvailable
        {
            get
            {
                //code if you want to check internet connectivity no matter http/https
                try
                {
                    System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient(StringResources.ConnectivityHost, 80);
                    tcpClient.Close();
                    return true;
                }
                catch
                {
                    try
                    {
                        System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient(StringResources.SecureConnectivityHost, 443);
                        tcpClient.Close();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        public static string DefaultUserAgent
        {
            get
            {
                return defaultUserAgent;
            }
            set
            {
                defaultUserAgent = value;
            }
        }

        public string BaseAddress
        {
            get
            {
                return baseAddress;
            }
            set
            {
                baseAddress = value;
            }
        }

        public string UserAgent
        {
            get
            {
                return userAgent;
            }
            set
            {
                userAgent = value;
            }
        }

        public string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
            }
        }

        public Dictionary<string, string> Headers
        {
            get
            {
                return headers;
            }
            set
            {
                headers = value;
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        public int BufferSize
        {
            get
            {
                return bufferSize;
            }
            set
            {
                bufferSize = value;
            }
        }

        /// <summary>
        /// Setting true has the same effect as Pause and setting false the same as Resume; both
        /// only change the gate state.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return this.pauseGate.IsSignaled;
            }
            set
            {
                this.pauseGate.IsSignaled = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Clears the gate so a paused CopyResponse can continue with its next chunk.
        /// </summary>
        public void Resume()
        {
            this.pauseGate.IsSignaled = false;
        }

        /// <summary>
        /// Takes effect at the next WaitWhileSignaled in CopyResponse; a Read already in progress
        /// finishes first.
        /// </summary>
        public void Pause()
        {
            this.pauseGate.IsSignaled = true;
        }

        /// <summary>
        /// Reflects only the most recent transfer, because every CreateRequest and
        /// CreateUploadRequest resets the flag to false.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                return this.cancelled;
            }
        }

        public void Cancel()
        {
            // Cancel sets the cancelled flag and also releases the pause gate, so a copy loop
            // waiting on the pause can wake up and see the cancellation.
            this.cancelled = true;
            this.pauseGate.IsSignaled = false;
        }

        public bool IsStopped
        {
            get
            {
                return this.stopped;
            }
        }

        /// <summary>
        /// The upload chunk loop sees this before its next chunk and aborts the request instead of
        /// closing the body stream; downloads ignore it.
        /// </summary>
        public void Stop()
        {
            this.stopped = true;
        }

        /// <summary>
        /// The value is appended to a fixed prefix, and the combined string is what upload requests
        /// send as Content-Type.
        /// </summary>
        public void SetContentType(string value)
        {
            this.ContentType = StringResources.ContentTypePrefix + value;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds a GET request and does not send it; the caller's GetResponse performs the
        /// transfer. Any exception thrown here reaches the public method's catch and becomes a
        /// failed result.
        /// </summary>
        private HttpWebRequest CreateRequest(string address)
        {
            // Each transfer starts uncancelled, so a Cancel of an earlier one does not stop it.
            this.cancelled = false;

            // This is a static ServicePointManager setting, so it applies to the whole process and
            // not only to this client.
            ServicePointManager.Expect100Continue = false;

            Uri uri;

            // Standard relative resolution applies: an absolute address ignores the base, and a
            // base without a trailing slash loses its last path segment.
            if (this.baseAddress != null)
                uri = new Uri(new Uri(this.baseAddress), address);
            else
                uri = new Uri(address);

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.UserAgent = userAgent;
            httpWebRequest.Method = StringResources.GetMethod;

            foreach (KeyValuePair<string, string> header in this.Headers)
            {
                httpWebRequest.Headers.Add(header.Key, header.Value);
            }

            // Convert.ToInt32 rounds the milliseconds, and a TimeSpan beyond int.MaxValue
            // milliseconds throws OverflowException, which the caller reports as a failed result.
            httpWebRequest.ReadWriteTimeout = httpWebRequest.Timeout = Convert.ToInt32(this.timeout.TotalMilliseconds);

            return httpWebRequest;
        }

        /// <summary>
        /// Unlike CreateRequest, this sends the whole body before returning, so the caller only has
        /// to call GetResponse. It returns the request even when Stop aborted it, and callers check
        /// stopped before asking for a response.
        /// </summary>
        private HttpWebRequest CreateUploadRequest(string address, byte[] data)
        {
            // Each upload starts neither stopped nor cancelled by an earlier one.
            this.stopped = false;
            this.cancelled = false;

            ServicePointManager.Expect100Continue = false;

            Uri uri;

            if (this.baseAddress != null)
                uri = new Uri(new Uri(this.baseAddress), address);
            else
                uri = new Uri(address);

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.UserAgent = this.UserAgent;
            httpWebRequest.Method = StringResources.PostMethod;

            foreach (KeyValuePair<string, string> header in this.Headers)
            {
                httpWebRequest.Headers.Add(header.Key, header.Value);
            }

            httpWebRequest.ReadWriteTimeout = httpWebRequest.Timeout = Convert.ToInt32(this.timeout.TotalMilliseconds);
            httpWebRequest.ContentType = this.ContentType;
            // ContentLength must equal the bytes actually written before the stream is closed,
            // which the loop below ensures unless it is stopped.
            httpWebRequest.ContentLength = data.Length;

            Stream stream = httpWebRequest.GetRequestStream();

            int sent = 0;

            // Example: 10,000 bytes with a BufferSize of 4,096 go out as chunks of 4,096, 4,096
            // and 1,808, after which sent equals data.Length and the loop ends.
            while (this.stopped == false && sent != data.Length)
            {
                var chunk = Math.Min(data.Length - sent, this.BufferSize);
                var chunkBuffer = new byte[chunk];

                Buffer.BlockCopy(data, sent, chunkBuffer, 0, chunk);

                // Stop can arrive from another thread between the loop test and the write, so it
                // is checked again before each chunk goes out.
                if (this.stopped == false)
                {

                    try
                    {
                        stream.Write(chunkBuffer, 0, chunkBuffer.Length);
                    }
                    catch
                    {
                        // A failed write leaves the body partial: the request is aborted, which
                        // also releases its connection.
                        httpWebRequest.Abort();
                        throw;
                    }

                    sent += chunk;
                }
            }

            // Closing the request stream completes the body; a stopped upload has written only
            // part of it, so the request is aborted instead.
            if (this.stopped == false)
            {
                stream.Close();
            }
            else
                httpWebRequest.Abort();

            return httpWebRequest;
        }

        /// <summary>
        /// Buffers the whole response body in memory and rewinds it, so the caller can read it from
        /// the start.
        /// </summary>
        private Stream ReadResponse(HttpWebResponse response)
        {
            MemoryStream target = new MemoryStream(bufferSize);

            this.CopyResponse(response, target);

            target.Seek(0, SeekOrigin.Begin);

            return target;
        }

        /// <summary>
        /// Copies the body of response into target in bufferSize reads, raising ProgressChanged
        /// after each write. The response stream and the response are always closed by the finally
        /// blocks, even when a read or a write throws, while target is left open unless the copy is
        /// cancelled.
        /// </summary>
        private void CopyResponse(HttpWebResponse response, Stream target)
        {
            // HttpWebResponse reports -1 when the server sends no length, and that -1 is passed on
            // as the total in every progress event.
            long contentLength = response.ContentLength;

            try
            {
                Stream stream = response.GetResponseStream();

                try
                {
                    byte[] buffer = new byte[bufferSize];

                    int read = 0;
                    long total = 0;

                    this.pauseGate.WaitWhileSignaled();

                    // The first event reports zero received bytes before any data is read, so
                    // listeners see the transfer start.
                    this.OnProgressChanged(total, contentLength);

                    // Cancellation is checked before each Read, so after Cancel sets cancelled no
                    // further read starts; a chunk already read is dropped by the check below.
                    while ((this.cancelled == false) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // A chunk already read waits here while paused, and is written only if no
                        // Cancel arrived during the wait.
                        this.pauseGate.WaitWhileSignaled();

                        if (this.cancelled == false)
                        {
                            target.Write(buffer, 0, read);

                            total += read;

                            this.OnProgressChanged(total, contentLength);
                        }
                    }

                    // On cancellation the target is closed here, even when the caller supplied it,
                    // and DownloadCanceled is raised instead of reaching the end normally.
                    if (this.cancelled == true)
                    {
                        target.Close();

                        this.OnDownloadCanceled();
                    }
                }
                finally
                {
                    stream.Close();
                }
            }
            finally
            {
                response.Close();
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Runs Probe on a background thread when runAsync is true, or inline otherwise; in both
        /// cases the result arrives only through DownloadCompleted, raised on whichever thread ran
        /// Probe.
        /// </summary>
        public void ProbeAsync(string address, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(Probe(address));
                };

                // Background threads do not keep the process alive, so an unfinished transfer ends
                // when the application exits.
                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.Probe(address));
            }
        }

        /// <summary>
        /// Sends a GET and closes the response without reading its body. Success means a response
        /// arrived; a WebException for an error status, a timeout or any other exception gives a
        /// failed result carrying that exception.
        /// </summary>
        public DownloadCompletedArgs Probe(string address)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateRequest(address);

                httpWebRequest.GetResponse().Close();
                result = new DownloadCompletedArgs(null, true);
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(null, ex);
            }

            return result;
        }

        /// <summary>
        /// Downloads into a memory stream, on a background thread when runAsync is true, and
        /// reports through DownloadCompleted.
        /// </summary>
        public void DownloadFile(string address, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(this.Download(address));
                };

                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.Download(address));
            }
        }

        /// <summary>
        /// Returns the body in a MemoryStream positioned at zero, built by ReadResponse. On any
        /// exception the result holds no stream, only the exception.
        /// </summary>
        public DownloadCompletedArgs Download(string address)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateRequest(address);

                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                Stream target = this.ReadResponse(response);

                result = new DownloadCompletedArgs(target, true);
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(null, ex);
            }

            return result;
        }

        /// <summary>
        /// Same as the other DownloadFile, but the body is written into target, which the caller
        /// supplies and which the result hands back.
        /// </summary>
        public void DownloadFile(string address, Stream target, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(this.Download(address, target));
                };

                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.Download(address, target));
            }
        }

        /// <summary>
        /// The caller's target is returned both on success and on failure, so the caller keeps
        /// track of it; it is closed here only when the copy was cancelled.
        /// </summary>
        public DownloadCompletedArgs Download(string address, Stream target)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateRequest(address);

                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                this.CopyResponse(response, target);

                // A cancelled copy has closed the target part-way, so it is not a success.
                result = new DownloadCompletedArgs(target, this.cancelled == false);
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(target, ex);
            }

            return result;
        }

        /// <summary>
        /// Posts data without reading a response body and reports the result through
        /// DownloadCompleted.
        /// </summary>
        public void UploadDataAsync(string address, byte[] data, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(this.UploadData(address, data));
                };

                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.UploadData(address, data));
            }
        }

        /// <summary>
        /// A stopped upload returns a plain unsuccessful result with no exception, and no response
        /// is requested from the aborted request.
        /// </summary>
        public DownloadCompletedArgs UploadData(string address, byte[] data)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateUploadRequest(address, data);

                if (this.stopped == false)
                {
                    // The response is requested only to complete the exchange, then closed unread.
                    httpWebRequest.GetResponse().Close();
                    result = new DownloadCompletedArgs(null, true);
                }
                else
                {
                    result = new DownloadCompletedArgs(null, false);
                }
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(null, ex);
            }

            return result;
        }

        /// <summary>
        /// Posts data and reports the response body, held in a memory stream, through
        /// DownloadCompleted.
        /// </summary>
        public void UploadAndReceiveAsync(string address, byte[] data, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(this.UploadAndReceive(address, data));
                };

                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.UploadAndReceive(address, data));
            }
        }

        /// <summary>
        /// Combines CreateUploadRequest with ReadResponse: on success the result holds a rewound
        /// MemoryStream with the whole response body.
        /// </summary>
        public DownloadCompletedArgs UploadAndReceive(string address, byte[] data)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateUploadRequest(address, data);

                if (this.stopped == false)
                {
                    HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                    Stream target = this.ReadResponse(response);

                    result = new DownloadCompletedArgs(target, true);
                }
                else
                {
                    result = new DownloadCompletedArgs(null, false);
                }
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(null, ex);
            }

            return result;
        }

        /// <summary>
        /// Posts data and copies the response into the caller's target, reporting the outcome
        /// through DownloadCompleted.
        /// </summary>
        public void UploadAndReceiveAsync(string address, byte[] data, Stream target, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = delegate()
                {
                    OnDownloadCompleted(this.UploadAndReceive(address, data, target));
                };

                Thread thread = new Thread(start);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                OnDownloadCompleted(this.UploadAndReceive(address, data, target));
            }
        }

        /// <summary>
        /// On a stopped upload the result carries no stream, but on an exception it carries target,
        /// matching Download(address, target).
        /// </summary>
        public DownloadCompletedArgs UploadAndReceive(string address, byte[] data, Stream target)
        {
            DownloadCompletedArgs result;

            try
            {
                HttpWebRequest httpWebRequest = this.CreateUploadRequest(address, data);

                if (this.stopped == false)
                {
                    HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                    this.CopyResponse(response, target);

                    result = new DownloadCompletedArgs(target, this.cancelled == false);
                }
                else
                {
                    result = new DownloadCompletedArgs(null, false);
                }
            }
            catch (Exception ex)
            {
                result = new DownloadCompletedArgs(target, ex);
            }

            return result;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of value in form style and returns them as ASCII text; null
        /// input gives null.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (value == null)
                return null;

            byte[] bytes = Encoding.UTF8.GetBytes(value);

            return Encoding.ASCII.GetString(UrlEncodeBytes(bytes, 0, bytes.Length, true));
        }

        /// <summary>
        /// Same encoding as the string overload, applied directly to raw bytes; null gives null.
        /// </summary>
        public static string UrlEncode(byte[] bytes)
        {
            if (bytes == null)
                return null;

            return Encoding.ASCII.GetString(UrlEncodeBytes(bytes, 0, bytes.Length, true));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// UrlEncodeCore returns its input array untouched when nothing needs encoding; with
        /// alwaysCreateNewReturnValue the caller gets a copy, so changing the result cannot change
        /// the caller's input.
        /// </summary>
        private static byte[] UrlEncodeBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewReturnValue)
        {
            byte[] encoded = UrlEncodeCore(bytes, offset, count);

            if (alwaysCreateNewReturnValue && encoded != null && encoded == bytes)
                return (byte[])encoded.Clone();

            return encoded;
        }

        /// <summary>
        /// A first pass counts spaces and other unsafe bytes to size the output, and a second pass
        /// writes it. A space stays one byte as '+', while each other unsafe byte grows to three as
        /// % followed by two hex digits. Example: "a b/" has one space and one unsafe byte, so the
        /// output has 4 + 1 * 2 = 6 bytes, "a+b%2f".
        /// </summary>
        private static byte[] UrlEncodeCore(byte[] bytes, int offset, int count)
        {
            int spaces = 0;
            int unsafeChars = 0;

            for (int i = 0; i < count; i += 1)
            {
                // Each byte is tested as a char, so every byte above 127, such as each byte of a
                // multi-byte UTF-8 character, counts as unsafe and is percent-encoded.
                char ch = (char)bytes[offset + i];
                if (ch == ' ')
                    spaces += 1;
                else if (!IsUrlSafeChar(ch))
                    unsafeChars += 1;
            }

            if (spaces == 0 && unsafeChars == 0)
                return bytes;

            byte[] expanded = new byte[count + unsafeChars * 2];

            int position = 0;
            for (int i = 0; i < count; i += 1)
            {
                byte b = bytes[offset + i];
                char ch = (char)b;
                if (IsUrlSafeChar(ch))
                    expanded[position++] = b;
                else if (ch == ' ')
                {
                    expanded[position++] = (byte)'+';
                }
                else
                {
                    expanded[position++] = (byte)'%';
                    expanded[position++] = ((byte)IntToHex((b >> 4) & 15));
                    expanded[position++] = ((byte)IntToHex(b & 15));
                }
            }

            return expanded;
        }

        /// <summary>
        /// Only ASCII letters, digits and the seven listed punctuation marks pass through
        /// unencoded; everything else, the space included, is unsafe here.
        /// </summary>
        private static bool IsUrlSafeChar(char ch)
        {
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
                return true;

            switch (ch)
            {
                case '-':
                case '_':
                case '.':
                case '!':
                case '*':
                case '(':
                case ')':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Takes a value from 0 to 15 and returns lowercase hex, so byte 0xAF is written as %af.
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
                return (char)(n + '0');
            else
                return (char)(n - 10 + 'a');
        }

        #endregion Private Methods

        #region Public Events

        /// <summary>
        /// Raised once per transfer with its result, on the worker thread when run asynchronously,
        /// so handlers that update UI must switch threads themselves.
        /// </summary>
        public event EventHandler<DownloadCompletedArgs> DownloadCompleted;

        private void OnDownloadCompleted(DownloadCompletedArgs args)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list, even if the last handler unsubscribes from another thread in between.
            EventHandler<DownloadCompletedArgs> handler = this.DownloadCompleted;

            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Raised from CopyResponse on the transferring thread; uploads raise none while writing
        /// their body.
        /// </summary>
        public event EventHandler<DownloadProgressArgs> ProgressChanged;

        private void OnProgressChanged(long received, long total)
        {
            EventHandler<DownloadProgressArgs> handler = this.ProgressChanged;

            if (handler != null)
                handler(this, new DownloadProgressArgs(received, total));
        }

        /// <summary>
        /// Raised after CopyResponse has closed the target, and before DownloadCompleted reports
        /// the result.
        /// </summary>
        public event EventHandler<DownloadCanceledArgs> DownloadCanceled;

        private void OnDownloadCanceled()
        {
            EventHandler<DownloadCanceledArgs> handler = this.DownloadCanceled;

            if (handler != null)
                handler(this, new DownloadCanceledArgs());
        }

        #endregion Public Events
    }
}

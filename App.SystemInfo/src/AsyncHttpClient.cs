/*
 * Downloads and uploads data over HTTP with HttpWebRequest, either on the calling thread or on a
 * new thread per call. Each public operation builds a request through CreateGetRequest or
 * CreatePostRequest, which apply the shared base URL, user agent, headers and timeout. Response
 * bodies are copied by CopyResponse, which honours the pause gate and the cancelled flag and
 * raises ProgressChanged. Every operation catches its own exceptions and returns them inside a
 * StreamResultEventArgs, which the Async variants pass to the Completed event. A static group of
 * helpers turns text or bytes into an ASCII byte form, escaping characters that IsSafeChar
 * rejects.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;

namespace App.SystemInfo
{
    /// <summary>
    /// One instance keeps one cancelled flag, one aborted flag and one pause gate, so concurrent
    /// calls on the same instance share them: Cancel, Abort or Pause affect every transfer running
    /// on it.
    /// </summary>
    class AsyncHttpClient
    {
        #region Constant and Fields

        private const string DefaultCheckHost = "www.google.com";
        private string baseUrl;
        /// <summary>
        /// Set by Cancel and cleared each time a GET or POST request is built; CopyResponse checks
        /// it before every read and again before every write.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Set by Abort and cleared by CreatePostRequest; tested between upload chunks and before
        /// the response is requested.
        /// </summary>
        private bool aborted;

        #region Variables
        string userAgent = defaultUserAgent;
        string mimeType = StringTable.ReadString(546);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        /// <summary>
        /// Two minutes, applied as both the connect timeout and the read/write timeout of every
        /// request.
        /// </summary>
        TimeSpan timeout = TimeSpan.Parse("0:2:0");
        /// <summary>
        /// Used three ways: the upload chunk size, the download read buffer, and the initial
        /// capacity of the MemoryStream that ReadResponse fills.
        /// </summary>
        int bufferSize = 65536;
        /// <summary>
        /// Shared by every transfer on this instance; IsPaused, Pause and Resume all toggle it.
        /// </summary>
        PauseGate pauseGate = new PauseGate();
        #endregion

        #endregion

        #region Constructor
        public AsyncHttpClient()
        {
            // This sets userAgent, so requests carry the application's product name as User-Agent
            // unless UserAgent is set again.
            UserAgent = Application.ProductName;
            // This replaces the dictionary created by the field initializer, so anything a caller
            // adds to Headers goes into the RequestHeaders instance's collection.
            Headers = new RequestHeaders(StringTable.ReadString(613)).Headers;
        }

        #endregion

        #region News Methods
        private static string defaultUserAgent = "";
        /// <summary>
        /// Blocks the caller while it opens a TCP connection to a host and port taken from the
        /// string table and resource reader. Any exception there leads to a second host and port.
        /// It returns true if either connection opens and false only when both throw; no HTTP
        /// request is sent.
        /// </summary>
        public static Boolean IsOnline
        {
            get
            {
                try
                {
                    TcpClient clientSocket = new TcpClient(StringTable.ReadString(376), ResourceReader.ReadInt32(96));
                    clientSocket.Close();
                    return true;
                }
                catch
                {
                    // Catching every exception means a DNS failure, a refused connection or a
                    // timeout all fall through to the second host in the same way.
                    string host = StringTable.ReadString(405);
                    try
                    {
                        TcpClient clientSocket = new TcpClient(host, ResourceReader.ReadInt32(104));
                        clientSocket.Close();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }
        public static String DefaultUserAgent
        {
            get { return defaultUserAgent; }
            set
            {
                defaultUserAgent = value;
            }
        }
        public String BaseUrl
        {
            get { return baseUrl; }
            set
            {
                baseUrl = value;
            }
        }
        public String UserAgent
        {
            get { return userAgent; }
            set { userAgent = value; }
        }
        public String MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }
        /// <summary>
        /// The dictionary is used by reference, so changes made to it after construction reach
        /// every later request.
        /// </summary>
        public Dictionary<String, String> Headers
        {
            get { return headers; }
            set { headers = value; }
        }
        public TimeSpan Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }
        /// <summary>
        /// Only downloads are held by the gate: CopyResponse waits on it, while the upload loop in
        /// CreatePostRequest does not.
        /// </summary>
        public Boolean IsPaused
        {
            get { return pauseGate.IsPaused; }
            set { pauseGate.IsPaused = value; }
        }
        public void Resume()
        {
            pauseGate.IsPaused = false;
        }
        public void Pause()
        {
            pauseGate.IsPaused = true;
        }
        public Boolean IsCancelled
        {
            get { return cancelled; }
        }
        public void Cancel()
        {
            // Creating the next request clears cancelled, so only the transfer under way stops.
            cancelled = ResourceReader.ReadInt32(124) != 0;
            // Clearing the pause as well lets a transfer held in CopyResponse's WaitIfPaused calls
            // continue and reach its cancelled checks.
            pauseGate.IsPaused = false;
        }
        public Boolean IsAborted
        {
            get { return aborted; }
        }
        public void Abort()
        {
            // aborted is only checked on the POST paths, never while a GET response is read. The
            // next POST request clears it.
            aborted = true;
        }
        /// <summary>
        /// The value is placed into a format pattern from the string table, and the result becomes
        /// the Content-Type of later POST requests.
        /// </summary>
        public void SetMimeType(string value)
        {
            MimeType = string.Format(StringTable.ReadString(428), value);
        }
        /// <summary>
        /// Builds a GET request; building it resets cancelled, so a Cancel made before this point
        /// has no effect on the new transfer.
        /// </summary>
        private HttpWebRequest CreateGetRequest(string url)
        {
            cancelled = false;
            // Expect100Continue is a process-wide ServicePointManager setting, so assigning it
            // here also changes every other request the process makes afterwards.
            ServicePointManager.Expect100Continue = ResourceReader.ReadInt32(136) != 0;
            Uri requestUri = null;
            if (baseUrl != null)
            {
                requestUri = new Uri(new Uri(baseUrl), url);
            }
            else
            {
                requestUri = new Uri(url);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
            // The system proxy and the logged-on user's default credentials are used for every
            // request.
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Credentials = CredentialCache.DefaultCredentials;
            request.UserAgent = userAgent;
            request.Method = StringTable.ReadString(495);
            // WebHeaderCollection.Add throws for headers that HttpWebRequest reserves for its own
            // properties, such as Content-Type; that exception reaches the caller's catch and
            // becomes an error result.
            foreach (KeyValuePair<string, string> header in Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }
            // Convert.ToInt32 rounds TotalMilliseconds, so the default two minutes becomes 120000;
            // a TimeSpan beyond Int32.MaxValue milliseconds makes it throw OverflowException.
            int timeoutMilliseconds = Convert.ToInt32(timeout.TotalMilliseconds);
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;
            return request;
        }
        /// <summary>
        /// Builds a POST request and writes the whole body before returning, so by the time the
        /// request comes back only the response remains; the caller must check aborted before
        /// calling GetResponse.
        /// </summary>
        private HttpWebRequest CreatePostRequest(string url, byte[] data)
        {
            cancelled = false;
            aborted = false;
            ServicePointManager.Expect100Continue = ResourceReader.ReadInt32(140) != 0;
            Uri requestUri = null;
            if (baseUrl != null)
            {
                requestUri = new Uri(new Uri(baseUrl), url);
            }
            else
            {
                requestUri = new Uri(url);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Credentials = CredentialCache.DefaultCredentials;
            request.UserAgent = UserAgent;
            request.Method = StringTable.ReadString(502);
            int timeoutMilliseconds = Convert.ToInt32(timeout.TotalMilliseconds);
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;
            request.ContentType = MimeType;
            // ContentLength is fixed to the array length before writing, so the loop below has to
            // write exactly data.Length bytes for the request to complete.
            request.ContentLength = data.Length;
            foreach (KeyValuePair<string, string> header in Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }
            // GetRequestStream opens the connection, so connect failures and timeouts are thrown
            // here rather than later in GetResponse.
            Stream requestStream = request.GetRequestStream();
            int written = 0;
            // Writes in chunks of at most BufferSize: 150000 bytes with 65536 go out as 65536,
            // 65536 and 18928. An empty array skips the loop and the stream is closed straight
            // away.
            while ((!aborted) && (written != data.Length))
            {
                int count = Math.Min(data.Length - written, BufferSize);
                byte[] chunk = new byte[count];
                Buffer.BlockCopy(data, written, chunk, 0, count);
                // Abort may be called from another thread while the chunk is copied, so the flag
                // is checked again just before writing.
                if (!aborted)
                {
                    try
                    {
                        requestStream.Write(chunk, 0, chunk.Length);
                    }
                    catch
                    {
                        // A failed write leaves the body partial: the request is aborted, which
                        // also releases its connection.
                        request.Abort();
                        throw;
                    }
                    written += count;
                }
            }
            // Closing the request stream finishes the body; when aborted is set, the request is
            // aborted instead so the server never receives an incomplete body as complete.
            if (!aborted)
            {
                requestStream.Close();
            }
            else
            {
                request.Abort();
            }
            return request;
        }
        /// <summary>
        /// Buffers the whole body in memory and rewinds it so the caller reads from the first byte.
        /// </summary>
        private Stream ReadResponse(HttpWebResponse response)
        {
            MemoryStream stream = new MemoryStream(bufferSize);
            CopyResponse(response, stream);
            // If the transfer was cancelled, CopyResponse has closed the MemoryStream, so Seek
            // throws ObjectDisposedException and Fetch or UploadForStream reports that exception.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }
        /// <summary>
        /// Copies the body into destination in bufferSize pieces. The nested finally blocks close
        /// the response stream and then the response on every path, exceptions included.
        /// </summary>
        private void CopyResponse(HttpWebResponse response, Stream destination)
        {
            // HttpWebResponse.ContentLength is -1 when the server sends no length, and that -1 is
            // passed through as the total in every progress event.
            long total = response.ContentLength;
            try
            {
                Stream responseStream = response.GetResponseStream();
                try
                {
                    byte[] buffer = new byte[bufferSize];
                    int count = 0;
                    long received = 0;
                    // An initial wait and a zero-progress event come before the first read, so a
                    // paused client does not start reading and listeners see the total early.
                    pauseGate.WaitIfPaused();
                    OnProgressChanged(received, total);
                    // Read can return fewer bytes than the buffer holds, so received in each event
                    // is the running sum of the counts read, not a multiple of bufferSize.
                    while (!cancelled &&
                        (count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pauseGate.WaitIfPaused();
                        // The flag is checked again after the pause because Cancel may have been
                        // called while waiting; the chunk already read is then dropped.
                        if (!cancelled)
                        {
                            destination.Write(buffer, 0, count);
                            received += count;
                            OnProgressChanged(received, total);
                        }
                    }
                    // On cancellation the destination is closed, including a caller-supplied
                    // stream in FetchToStream and UploadToStream, before Cancelled is raised.
                    if (cancelled)
                    {
                        destination.Close();
                        OnCancelled();
                    }
                }
                finally
                {
                    responseStream.Close();
                }
            }
            finally
            {
                response.Close();
            }
        }
        /// <summary>
        /// With runAsync false, Probe runs and Completed is raised on the calling thread; otherwise
        /// both happen on a new thread.
        /// </summary>
        public void ProbeAsync(string url, bool runAsync = true)
        {
            if (runAsync)
            {
                // Completed is raised on this worker thread, so handlers that update Windows Forms
                // controls must marshal to the UI thread themselves.
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = Probe(url);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                // Whether the thread is a background thread comes from a resource value; a
                // background thread does not keep the process alive after the main thread ends.
                thread.IsBackground = ResourceReader.ReadInt32(184) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(Probe(url));
            }
        }

        /// <summary>
        /// Sends a GET and closes the response without reading the body, so success only shows that
        /// a response arrived; HTTP error statuses throw from GetResponse and are reported as an
        /// exception result.
        /// </summary>
        public StreamResultEventArgs Probe(string url)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreateGetRequest(url);
                // Closing the response at once releases the connection without downloading the
                // body.
                request.GetResponse().Close();
                result = new StreamResultEventArgs(null, false);
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(null, exception);
            }
            return result;
        }
        public void FetchAsync(string url, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = Fetch(url);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                thread.IsBackground = ResourceReader.ReadInt32(192) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(Fetch(url));
            }
        }

        /// <summary>
        /// Reads the whole response into a MemoryStream; the returned stream belongs to the caller,
        /// who should dispose it.
        /// </summary>
        public StreamResultEventArgs Fetch(string url)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreateGetRequest(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = ReadResponse(response);
                result = new StreamResultEventArgs(stream, false);
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(null, exception);
            }
            return result;
        }
        public void FetchToStreamAsync(string url, Stream destination, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = FetchToStream(url, destination);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                thread.IsBackground = ResourceReader.ReadInt32(200) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(FetchToStream(url, destination));
            }
        }

        /// <summary>
        /// Writes the body into a stream the caller owns and passes that same stream back, even
        /// when an exception is reported.
        /// </summary>
        public StreamResultEventArgs FetchToStream(string url, Stream destination)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreateGetRequest(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                CopyResponse(response, destination);
                result = new StreamResultEventArgs(destination, ResourceReader.ReadInt32(204) != 0);
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(destination, exception);
            }
            return result;
        }
        public void UploadAsync(string url, byte[] data, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = Upload(url, data);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                thread.IsBackground = ResourceReader.ReadInt32(208) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(Upload(url, data));
            }
        }

        /// <summary>
        /// Returns no body; the response is closed as soon as it arrives.
        /// </summary>
        public StreamResultEventArgs Upload(string url, byte[] data)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                // aborted is set by CreatePostRequest's loop or by Abort on another thread, and
                // here it chooses between requesting the response and returning an empty result.
                if (!aborted)
                {
                    request.GetResponse().Close();
                    result = new StreamResultEventArgs(null, ResourceReader.ReadInt32(212) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ResourceReader.ReadInt32(216) != 0);
                }
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(null, exception);
            }
            return result;
        }
        public void UploadForStreamAsync(string url, byte[] data, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = UploadForStream(url, data);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                thread.IsBackground = ResourceReader.ReadInt32(220) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(UploadForStream(url, data));
            }
        }

        /// <summary>
        /// Like Upload but buffers the response body with ReadResponse, the same way Fetch does for
        /// GET.
        /// </summary>
        public StreamResultEventArgs UploadForStream(string url, byte[] data)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                if (!aborted)
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = ReadResponse(response);
                    result = new StreamResultEventArgs(stream, ResourceReader.ReadInt32(224) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ResourceReader.ReadInt32(228) != 0);
                }
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(null, exception);
            }
            return result;
        }
        public void UploadToStreamAsync(string url, byte[] data, Stream destination, bool runAsync = true)
        {
            if (runAsync)
            {
                ThreadStart start = new ThreadStart(delegate
                {
                    StreamResultEventArgs result = UploadToStream(url, data, destination);
                    OnCompleted(result);
                });
                Thread thread = new Thread(start);
                thread.IsBackground = ResourceReader.ReadInt32(232) != 0;
                thread.Start();
            }
            else
            {
                OnCompleted(UploadToStream(url, data, destination));
            }
        }

        /// <summary>
        /// Like UploadForStream but copies the response into the caller's destination, which is
        /// passed back on success and on exception, but not when the upload was aborted.
        /// </summary>
        public StreamResultEventArgs UploadToStream(string url, byte[] data, Stream destination)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                if (!aborted)
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    CopyResponse(response, destination);
                    result = new StreamResultEventArgs(destination, ResourceReader.ReadInt32(236) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ResourceReader.ReadInt32(240) != 0);
                }
            }
            catch (Exception exception)
            {
                result = new StreamResultEventArgs(destination, exception);
            }
            return result;
        }
        /// <summary>
        /// Turns the text into UTF-8 bytes, encodes them, then reads the result as ASCII; a null
        /// string gives null and no exception.
        /// </summary>
        public static string EncodeString(string text)
        {
            if (text == null)
            {
                return null;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return Encoding.ASCII.GetString(EncodeBytesInternal(bytes, ResourceReader.ReadInt32(244), bytes.Length, ResourceReader.ReadInt32(248) != 0));
        }
        public static string EncodeBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }
            return Encoding.ASCII.GetString(EncodeBytesInternal(bytes, ResourceReader.ReadInt32(252), bytes.Length, ResourceReader.ReadInt32(256) != 0));
        }
        /// <summary>
        /// Clones only when alwaysCreateNew is set and EncodeToBytes returned the input array
        /// itself, so a caller asking for a new array never receives the one it passed in.
        /// </summary>
        private static byte[] EncodeBytesInternal(byte[] bytes, int offset, int count, bool alwaysCreateNew)
        {
            byte[] encoded = EncodeToBytes(bytes, offset, count);
            if (!alwaysCreateNew || (encoded == null || encoded != bytes))
            {
                return encoded;
            }
            return (byte[])encoded.Clone();
        }
        /// <summary>
        /// Works in two passes: the first counts matching and unsafe characters, the second writes
        /// them into an array sized from those counts. When nothing needs changing, the input array
        /// is returned as it is, not a copy.
        /// </summary>
        private static byte[] EncodeToBytes(byte[] bytes, int offset, int count)
        {
            int spaceCount = ResourceReader.ReadInt32(260);
            int unsafeCount = ResourceReader.ReadInt32(264);
            // The counts decide both whether the input can be returned unchanged and how large the
            // output array must be.
            for (int index = ResourceReader.ReadInt32(268); index < count; index += ResourceReader.ReadInt32(284))
            {
                char ch = (char)bytes[offset + index];
                if (ch == ResourceReader.ReadInt32(272))
                {
                    spaceCount += ResourceReader.ReadInt32(276);
                }
                else if (!IsSafeChar(ch))
                {
                    unsafeCount += ResourceReader.ReadInt32(280);
                }
            }
            if (spaceCount == 0 && unsafeCount == 0)
            {
                return bytes;
            }
            // Only unsafe characters add extra bytes; the other special character is replaced one
            // byte for one, so it does not change the length.
            byte[] encoded = new byte[count + unsafeCount * ResourceReader.ReadInt32(288)];
            int position = ResourceReader.ReadInt32(292);
            for (int index = ResourceReader.ReadInt32(296); index < count; index += ResourceReader.ReadInt32(344))
            {
                byte value = bytes[offset + index];
                char ch = (char)value;
                // Each input byte is copied as it is, replaced with a single byte, or written as
                // three bytes: a marker byte followed by two bytes from ToHexChar for the high and
                // low parts of the value.
                if (IsSafeChar(ch))
                {
                    encoded[position] = value;
                    position += ResourceReader.ReadInt32(300);
                }
                else if (ch == ResourceReader.ReadInt32(304))
                {
                    encoded[position] = (byte)ResourceReader.ReadInt32(312);
                    position += ResourceReader.ReadInt32(308);
                }
                else
                {
                    encoded[position] = (byte)ResourceReader.ReadInt32(320);
                    position += ResourceReader.ReadInt32(316);
                    encoded[position] = (byte)ToHexChar(value >> ResourceReader.ReadInt32(328) & ResourceReader.ReadInt32(332));
                    position += ResourceReader.ReadInt32(324);
                    encoded[position] = (byte)ToHexChar(value & ResourceReader.ReadInt32(340));
                    position += ResourceReader.ReadInt32(336);
                }
            }
            return encoded;
        }
        /// <summary>
        /// Tests three character ranges first, then a small switch on the distance from a base
        /// character, with one more single-character test for values outside the switch; every
        /// branch returns a flag read from the resource reader.
        /// </summary>
        private static bool IsSafeChar(char ch)
        {
            if (ch >= ResourceReader.ReadInt32(348) && ch <= ResourceReader.ReadInt32(352) || (ch >= ResourceReader.ReadInt32(356) && ch <= ResourceReader.ReadInt32(360) || ch >= ResourceReader.ReadInt32(364) && ch <= ResourceReader.ReadInt32(368)))
            {
                return ResourceReader.ReadInt32(372) != 0;
            }
            if (ch != ResourceReader.ReadInt32(376))
            {
                // Cases 0, 1, 2, 5 and 6 share one result, cases 3 and 4 share another, and any
                // other distance falls to the single-character test below.
                switch (ch - ResourceReader.ReadInt32(380))
                {
                    case 0:
                    case 1:
                    case 2:
                    case 5:
                    case 6:
                        return ResourceReader.ReadInt32(384) != 0;
                    case 3:
                    case 4:
                        return ResourceReader.ReadInt32(396) != 0;
                    default:
                        if (ch != ResourceReader.ReadInt32(388))
                        {
                            return ResourceReader.ReadInt32(396) != 0;
                        }
                        return ResourceReader.ReadInt32(392) != 0;
                }
            }
            return ResourceReader.ReadInt32(400) != 0;
        }
        /// <summary>
        /// Maps a value to a character with two offsets: values up to a threshold take one offset,
        /// higher values are shifted down and take another.
        /// </summary>
        private static char ToHexChar(int value)
        {
            if (value <= ResourceReader.ReadInt32(404))
            {
                return (char)(value + ResourceReader.ReadInt32(408));
            }
            return (char)(value - ResourceReader.ReadInt32(412) + ResourceReader.ReadInt32(416));
        }
        /// <summary>
        /// Checks arguments before encoding part of an array: a null array with count 0 returns
        /// null, a null array otherwise throws ArgumentNullException, and offset and count must
        /// stay inside the array.
        /// </summary>
        private static byte[] EncodeRange(byte[] bytes, int offset, int count)
        {
            if (bytes == null)
            {
                if (count == 0)
                {
                    return null;
                }
            }
            if (bytes == null)
            {
                throw new ArgumentNullException(StringTable.ReadString(511));
            }
            if (offset < ResourceReader.ReadInt32(420) || offset > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(StringTable.ReadString(522));
            }
            if (count < ResourceReader.ReadInt32(424) || offset + count > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(StringTable.ReadString(535));
            }
            return EncodeBytesInternal(bytes, offset, count, ResourceReader.ReadInt32(428) != 0);
        }
        #endregion

        #region Events
        public event EventHandler<StreamResultEventArgs> Completed;
        /// <summary>
        /// The handler is copied to a local first so a subscriber removed on another thread between
        /// the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void OnCompleted(StreamResultEventArgs result)
        {
            EventHandler<StreamResultEventArgs> handler = Completed;
            if (handler != null)
            {
                handler(this, result);
            }
        }
        public event EventHandler<ProgressEventArgs> ProgressChanged;
        /// <summary>
        /// Creates a new ProgressEventArgs for every event; it is called from CopyResponse on
        /// whichever thread runs the transfer.
        /// </summary>
        private void OnProgressChanged(long received, long total)
        {
            EventHandler<ProgressEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(received, total));
            }
        }
        public event EventHandler<SignalEventArgs> Cancelled;
        /// <summary>
        /// Raised from CopyResponse after the destination is closed; Completed still follows with
        /// whatever result the operation produces.
        /// </summary>
        private void OnCancelled()
        {
            EventHandler<SignalEventArgs> handler = Cancelled;
            if (handler != null)
            {
                handler(this, new SignalEventArgs());
            }
        }
        #endregion
    }
}

// Stands in for the engine's UnityWebRequest: real HTTP over one shared HttpClient, run off the frame thread; a
// coroutine that yields the operation resumes in the first frame after the request is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal Stream target;

        /// <summary>The body received so far (buffer handler only).</summary>
        public byte[] data => (target as MemoryStream)?.ToArray();

        public string text => data is { } d ? Encoding.UTF8.GetString(d) : null;

        public void Dispose() => Close(false);

        internal virtual void Close(bool aborted) => target?.Dispose();
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() => target = new MemoryStream();
    }

    /// <summary>Streams the body into the file (appending in append mode); the file is closed when the request ends.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;

        public DownloadHandlerFile(string path, bool append = false)
        {
            this.path = path;
            target = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        }

        public bool removeFileOnAbort { get; set; } = true;

        internal override void Close(bool aborted)
        {
            base.Close(aborted);
            if (aborted && removeFileOnAbort) File.Delete(path);
        }
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    /// <summary>
    /// Unlike Unity's, which derives from AsyncOperation with isDone, progress and a completed
    /// event, this operation only holds its request. A coroutine that yields it checks
    /// request.isDone each time it steps.
    /// </summary>
    public class UnityWebRequestAsyncOperation
    {
        internal readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => this.request = request;
    }

    public class UnityWebRequest : IDisposable
    {
        internal static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };
        readonly string url, method;
        readonly Dictionary<string, string> headers = new();
        readonly Dictionary<string, string> responseHeaders = new(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cts = new();
        volatile bool done, aborted;
        long received;

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public UnityWebRequest(string url, string method) => (this.url, this.method) = (url, method);

        public static UnityWebRequest Get(string uri) => new(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new(uri, "HEAD");

        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone => done;
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetResponseHeader(string name) => responseHeaders.GetValueOrDefault(name);
        public Dictionary<string, string> GetResponseHeaders() => responseCode == 0 ? null : new(responseHeaders);

        /// <summary>
        /// Each call here starts another Run on the same request, unlike Unity, which allows one
        /// send per request and throws InvalidOperationException on a second call.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _ = Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            try
            {
                if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                }

                foreach (var (name, value) in headers)
                    if (!message.Headers.TryAddWithoutValidation(name, value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(name);
                        message.Content.Headers.TryAddWithoutValidation(name, value);
                    }

                using var response = await Http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                responseCode = (long)response.StatusCode;
                foreach (var h in response.Headers.Concat(response.Content.Headers)) responseHeaders[h.Key] = string.Join(", ", h.Value);
                if (downloadHandler?.target is { } target)
                {
                    await using var body = await response.Content.ReadAsStreamAsync(cts.Token);
                    var buffer = new byte[81920];
                    for (int n; (n = await body.ReadAsync(buffer, cts.Token)) > 0;)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, n), cts.Token);
                        await target.FlushAsync(cts.Token);
                        Interlocked.Add(ref received, n);
                    }
                }

                (result, error) = responseCode >= 400 ? (Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}") : (Result.Success, null);
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = aborted ? "Request aborted" : cts.IsCancellationRequested ? "Request timeout" : e.GetBaseException().Message;
            }
            finally
            {
                if (downloadHandler is DownloadHandlerFile file) file.Close(aborted);
                done = true;
            }
        }

        /// <summary>Stops a request in progress: the result is a connection error "Request aborted".</summary>
        public void Abort()
        {
            if (done) return;
            aborted = true;
            cts.Cancel();
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
        }
    }
}

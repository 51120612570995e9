// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest sends real HTTP through HttpClient;
// SendWebRequest returns an AsyncOperation that the frame loop (Host.RunFrame) completes once the
// response has arrived, so coroutines can wait on it as in Unity.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Bundle;
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAssetBundle h) || h.m_Data == null) return null;
            return h.m_Bundle ??= AssetBundle.LoadFromMemory(h.m_Data);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// The hash and crc are ignored here, so nothing is cached and the bundle is not checked,
        /// whereas Unity uses them to cache the download and verify it.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle() };
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, default, 0);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> s_InFlight = new List<UnityWebRequest>();

        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        CancellationTokenSource m_Cancel;
        Task<(long code, byte[] body, string error, Dictionary<string, string> headers)> m_Task;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => result != Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// This is set only when the request finishes, and the progress values below jump from 0 to
        /// 1 at that point, whereas Unity updates them as bytes move.
        /// </summary>
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        // As in Unity: the string is sent URL-encoded as application/x-www-form-urlencoded.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }
        public static UnityWebRequest Put(string uri, string bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => new Dictionary<string, string>(m_ResponseHeaders);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var message = BuildMessage();
            m_Task = Send(message, m_Cancel.Token);
            s_InFlight.Add(this);
            return m_Operation;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            string contentType = null;
            foreach (var h in m_Headers)
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                var ct = contentType ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            return message;
        }

        static async Task<(long, byte[], string, Dictionary<string, string>)> Send(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (var response = await s_Client.SendAsync(message, token).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    var headers = new Dictionary<string, string>();
                    foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    return ((long)response.StatusCode, body, null, headers);
                }
            }
            catch (OperationCanceledException) { return (0, null, "Request timeout", null); }
            catch (Exception e) { return (0, null, e.InnerException?.Message ?? e.Message, null); }
        }

        // Completes the requests whose responses have arrived (called once a frame by the frame loop).
        internal static void PollAll()
        {
            foreach (var r in s_InFlight.ToArray())
                if (r.m_Task.IsCompleted) r.Finish();
        }

        void Finish()
        {
            s_InFlight.Remove(this);
            var (code, body, err, headers) = m_Task.Result;
            responseCode = code;
            if (headers != null) foreach (var h in headers) m_ResponseHeaders[h.Key] = h.Value;
            if (err != null) { error = err; result = Result.ConnectionError; }
            else
            {
                if (downloadHandler != null) { downloadHandler.m_Data = body; downloadHandler.isDone = true; }
                downloadedBytes = (ulong)(body?.Length ?? 0);
                uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                // The message holds only the status code, such as "HTTP/1.1 404", whereas Unity's
                // also adds the reason phrase, as in "HTTP/1.1 404 Not Found".
                if (code >= 400) { error = $"HTTP/1.1 {code}"; result = Result.ProtocolError; }
                else result = Result.Success;
            }
            m_Operation.Complete();
        }

        public void Abort()
        {
            if (m_Task == null || isDone) return;
            m_Cancel.Cancel();
            s_InFlight.Remove(this);
            error = "Request aborted";
            result = Result.ConnectionError;
            m_Operation.Complete();
        }

        public void Dispose()
        {
            if (m_Task != null && !isDone) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            m_Cancel?.Dispose();
        }
    }
}

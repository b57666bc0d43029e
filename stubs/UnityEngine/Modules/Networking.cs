// Stand-in for Unity: web requests and forms over real HTTP through System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    // application/x-www-form-urlencoded, or multipart/form-data once binary data is added.
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "form-" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
            multipart = true;
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (!multipart)
                {
                    var parts = new List<string>();
                    foreach (var f in fields) parts.Add(WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var ms = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    Write(f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType : "\r\nContent-Type: text/plain; charset=utf-8");
                    Write("\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        /// <summary>
        /// An empty body here; Unity's Dispose releases the handler's native buffer.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    // Completes, on the thread that looks (the frame loop's coroutine poll), once the request has finished.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { if (!base.isDone && webRequest.isDone) Complete(); return base.isDone; } }
    }

    // The request runs on the thread pool; callers see its results once isDone turns true.
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static CookieContainer cookies = new CookieContainer();

        public string url;
        public string method;
        public int timeout;
        public DownloadHandler downloadHandler;
        byte[] body;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cancel;
        volatile bool done, aborted;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => done;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), body = formData.data };
            foreach (var h in formData.headers) r.requestHeaders[h.Key] = h.Value;
            return r;
        }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out string v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        async Task Send()
        {
            try
            {
                var uri = new Uri(url);
                var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                string contentType = null;
                foreach (var h in requestHeaders)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                string cookie = cookies.GetCookieHeader(uri);
                if (cookie.Length > 0) msg.Headers.TryAddWithoutValidation("Cookie", cookie);

                using HttpResponseMessage response = await client.SendAsync(msg, cancel.Token);
                byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    foreach (string c in setCookies) try { cookies.SetCookies(uri, c); } catch (CookieException) { }
                responseHeaders = headers;
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) downloadHandler.data = bytes;
                if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; }
                else result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = timeout > 0 && !aborted ? "Request timeout" : "Request aborted";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            done = true;
        }

        public void Abort() { aborted = true; cancel?.Cancel(); }
        /// <summary>
        /// This stub only aborts the request; Unity's Dispose also disposes the download handler by
        /// default.
        /// </summary>
        public void Dispose() => Abort();

        public static void ClearCookieCache() => cookies = new CookieContainer();
    }
}

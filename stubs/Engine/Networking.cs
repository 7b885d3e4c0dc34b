// Stand-in for UnityEngine.Networking: UnityWebRequest does real HTTP through HttpClient; its operation finishes
// (isDone, result, completed) on the loop's thread. AsyncOperation is the base a coroutine can wait on.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation
    {
        Action<AsyncOperation> done;
        public bool isDone { get; private set; }

        // Like Unity, a handler added after the end is called at once.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else done += value; }
            remove { done -= value; }
        }

        internal void Finish() { isDone = true; done?.Invoke(this); }
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UploadHandler { internal byte[] data; }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] data;
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D made;
        public Texture2D texture => data == null ? null : made ??= new Texture2D(data);
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient http = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        readonly string url, method;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;

        /// <summary>
        /// Calling this a second time starts another send here, whereas Unity throws because the
        /// request has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            var loop = Engine.ctx;
            Task.Run(Send).ContinueWith(t => loop.Post(_ => { t.Result(); op.Finish(); }, null));
            return op;
        }

        // Returns what to set once back on the loop's thread.
        async Task<Action> Send()
        {
            try
            {
                var m = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) m.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in headers)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); // set with a body only
                    else m.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var r = await http.SendAsync(m);
                var body = await r.Content.ReadAsByteArrayAsync();
                int code = (int)r.StatusCode;
                string reason = r.ReasonPhrase;
                return () =>
                {
                    if (downloadHandler != null) downloadHandler.data = body;
                    result = code >= 400 ? Result.ProtocolError : Result.Success;
                    if (code >= 400) error = $"HTTP/1.1 {code} {reason}";
                };
            }
            catch (Exception e)
            {
                return () => { result = Result.ConnectionError; error = e.Message; };
            }
        }

        /// <summary>
        /// Does nothing in this stub; in Unity, Dispose aborts a request still in flight and
        /// releases the request together with its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }
}

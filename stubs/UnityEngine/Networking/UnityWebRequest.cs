// Stand-in for the Unity engine: UnityWebRequest sends real HTTP requests through HttpClient; a coroutine yields on SendWebRequest until the reply is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
        public MultipartFormDataSection(string name, byte[] data, string contentType = null) { sectionName = name; sectionData = data; this.contentType = contentType; }
        public MultipartFormDataSection(string name, string data) : this(name, Encoding.UTF8.GetBytes(data ?? ""), "text/plain; encoding=utf-8") { }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name ?? "file"; sectionData = data; this.fileName = fileName ?? "file.dat"; this.contentType = contentType ?? "application/octet-stream";
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; }
        public string contentType { get; set; }
        protected UploadHandler(byte[] data) { this.data = data; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) : base(data) { } }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success = 1, ConnectionError = 2, ProtocolError = 3 }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient s_client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        Task m_Task;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            byte[] boundary = GenerateBoundary();
            var upload = new UploadHandlerRaw(SerializeFormSections(multipartFormSections, boundary));
            upload.contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var rng = new System.Random();
            var b = new byte[40];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rng.Next(chars.Length)];
            return b;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string dashes = "--" + Encoding.UTF8.GetString(boundary);
            var ms = new MemoryStream();
            void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
            foreach (IMultipartFormSection s in multipartFormSections)
            {
                Write(dashes + "\r\nContent-Disposition: form-data");
                if (s.sectionName != null) Write("; name=\"" + s.sectionName + "\"");
                if (s.fileName != null) Write("; filename=\"" + s.fileName + "\"");
                Write("\r\n");
                if (s.contentType != null) Write("Content-Type: " + s.contentType + "\r\n");
                Write("\r\n");
                ms.Write(s.sectionData, 0, s.sectionData.Length);
                Write("\r\n");
            }
            Write(dashes + "--\r\n");
            return ms.ToArray();
        }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // As in Unity, a second send throws; unlike Unity, SetRequestHeader, url and method
            // are not locked once sent and raise no error.
            if (m_Task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            if (uploadHandler != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in m_Headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                {
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            int seconds = timeout;
            var send = Task.Run(async () =>
            {
                using var cts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource();
                try
                {
                    using HttpResponseMessage resp = await s_client.SendAsync(msg, cts.Token);
                    byte[] body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                    return ((long)resp.StatusCode, body, (string)null);
                }
                catch (OperationCanceledException) { return (0L, new byte[0], "Request timeout"); }
                catch (Exception e) { return (0L, new byte[0], "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")"); }
            });
            var op = new UnityWebRequestAsyncOperation();
            // The reply is filled in and isDone set on a thread-pool thread, not on the main
            // thread as in Unity, and progress goes straight to 1 at the end, where Unity raises
            // it as data arrives.
            m_Task = send.ContinueWith(t => { Finish(t.Result); op.progress = 1f; op.isDone = true; });
            return op;
        }

        // Fills in the reply before the operation is done.
        void Finish((long code, byte[] body, string failure) r)
        {
            if (downloadHandler != null) downloadHandler.data = r.body;
            if (r.failure != null) { error = r.failure; result = Result.ConnectionError; }
            else if (r.code >= 400) { error = "HTTP/1.1 " + r.code + " " + ReasonPhrase(r.code); result = Result.ProtocolError; }
            else result = Result.Success;
        }

        static string ReasonPhrase(long code) => new HttpResponseMessage((System.Net.HttpStatusCode)code).ReasonPhrase;

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}

// Stand-in for the Unity engine's networking (not Unity's code): UnityWebRequest and WWW do real
// HTTP with HttpClient; completion and progress are seen on the main thread, a frame at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal readonly MemoryStream buffer = new MemoryStream();
        public byte[] data => buffer.ToArray();
        public string text => Encoding.UTF8.GetString(buffer.ToArray());
        internal virtual Stream Open() => buffer;
        internal virtual void Close(Stream stream) { }
        public void Dispose() => buffer.Dispose();
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Streams the body to the file as it comes, whatever the status; an abort leaves what came.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override Stream Open() => new FileStream(path, FileMode.Create, FileAccess.Write);
        internal override void Close(Stream stream) => stream.Dispose();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress => isDone ? 1f : webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> running = new List<UnityWebRequest>();
        static bool serviceAdded;

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        Task work;
        long received, expected = -1;

        public UnityWebRequest(string url) { this.url = url; }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool chunkedTransfer { get; set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public float downloadProgress => expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / expected) : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri) { method = "DELETE" };

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri)
            {
                method = "PUT",
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)) { contentType = "application/octet-stream" },
                downloadHandler = new DownloadHandlerBuffer(),
            };
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>The transfer starts on the next frame, as the engine's network update picks it up.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            lock (running) running.Add(this);
            if (!serviceAdded)
            {
                serviceAdded = true;
                Engine.AddFrameService(CompleteFinished);
            }
            return operation;
        }

        public void Abort() => abort.Cancel();

        public void Dispose() => abort.Dispose();

        async Task Transfer()
        {
            Stream target = null;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, abort.Token);
                responseCode = (long)response.StatusCode;
                expected = response.Content.Headers.ContentLength ?? -1;
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                if (downloadHandler != null)
                {
                    target = downloadHandler.Open();
                    using Stream body = await response.Content.ReadAsStreamAsync(abort.Token);
                    byte[] chunk = new byte[64 * 1024];
                    int read;
                    while ((read = await body.ReadAsync(chunk, 0, chunk.Length, abort.Token)) > 0)
                    {
                        await target.WriteAsync(chunk, 0, read);
                        Interlocked.Add(ref received, read);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = "Request aborted";
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            finally
            {
                if (target != null) downloadHandler.Close(target);
            }
        }

        static void CompleteFinished()
        {
            List<UnityWebRequest> finished;
            lock (running)
            {
                foreach (UnityWebRequest request in running.Where(r => r.work == null)) request.work = Task.Run(request.Transfer);
                finished = running.FindAll(r => r.work.IsCompleted);
                running.RemoveAll(r => r.work.IsCompleted);
            }
            foreach (UnityWebRequest request in finished)
            {
                request.isDone = true;
                request.operation.Complete();
            }
        }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public string text => request.downloadHandler.text;
        public override bool keepWaiting => !request.isDone;
    }
}

// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) and UnityEngine.AssetBundle: real HTTP through HttpClient;
// asset bundles kept by name and version in the data folder, as Unity's cache does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A downloaded bundle; its contents are not read, only its name (the last part of its URL) is known.</summary>
    public class AssetBundle : Object
    {
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal UnityWebRequest request;
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The image's size is read from a PNG header; pixels are not decoded. Null after a failed request.</summary>
        public Texture2D texture
        {
            get
            {
                if (request.error != null || data == null) return null;
                bool png = data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
                int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
                return new Texture2D(png ? Int(16) : 8, png ? Int(20) : 8) { name = request.url };
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle bundle;

        /// <summary>Unity's cache: the file in the data folder that keeps the bundle of this name and version once downloaded.</summary>
        internal string keptFile;

        internal static string Name(string url) => url.Split('?')[0].TrimEnd('/').Split('/').Last();

        /// <summary>The bundle named after the last part of the URL; null after a failed request.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && request.error == null && data != null)
                    bundle = new AssetBundle { name = Name(request.url) };
                return bundle;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>Sending starts a real HTTP request; the frame after, the frame loop waits for its answer
    /// (at most 30 seconds) and completes it, so runs take the same frames whatever the network speed.</summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        static readonly List<UnityWebRequest> pending = new List<UnityWebRequest>();

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task<(byte[] body, string error)> task;
        UnityWebRequestAsyncOperation operation;

        public string url { get; }
        public string method { get; }
        public UploadHandler uploadHandler { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public float downloadProgress => isDone ? 1 : 0;

        public DownloadHandler downloadHandler { get; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler = null)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
            downloadHandler.request = this;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", headers.TryGetValue("Content-Type", out string type) ? type : "application/octet-stream");
            }
            foreach (var h in headers)
                if (h.Key != "Content-Type") message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            string kept = (downloadHandler as DownloadHandlerAssetBundle)?.keptFile;
            task = File.Exists(kept) ? Task.FromResult((File.ReadAllBytes(kept), (string)null)) : Send(message);
            pending.Add(this);
            return operation;
        }

        static async Task<(byte[], string)> Send(HttpRequestMessage message)
        {
            try
            {
                using (var response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    string error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    return (body, error);
                }
            }
            catch (Exception e) { return (null, e.InnerException?.Message ?? e.Message); }
        }

        /// <summary>Called by the frame loop at the start of each frame: completes the requests sent before it.</summary>
        internal static void PollAll()
        {
            foreach (var r in pending.ToArray())
            {
                pending.Remove(r);
                r.Finish(r.task.Wait(TimeSpan.FromSeconds(30)) ? r.task.Result : (null, "Request timeout"));
            }
        }

        void Finish((byte[] body, string error) answer)
        {
            error = answer.error;
            downloadHandler.data = answer.body;
            if (error == null && downloadHandler is DownloadHandlerAssetBundle bundle && !File.Exists(bundle.keptFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(bundle.keptFile));
                File.WriteAllBytes(bundle.keptFile, answer.body);
            }
            isDone = true;
            operation.Complete();
        }

        public void Dispose() { pending.Remove(this); }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>A bundle kept by its name (the last part of the uri) and version completes from the data folder, without the network.</summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle
        {
            keptFile = Path.Combine(Application.persistentDataPath, "UnityCache", DownloadHandlerAssetBundle.Name(uri), version.ToString())
        });
    }
}

// Stand-in for the Unity engine's web requests and asset bundles (UnityEngine.Networking, UnityEngine.AssetBundle).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>A real HTTP GET (HttpClient, so http_proxy applies), started by Send.
    /// It completes at the start of the first frame after Send: that frame waits for the transfer to end,
    /// so runs are repeatable. `error` is set for network failures and HTTP status 400 and up.</summary>
    public class UnityWebRequest : IDisposable
    {
        Task<(byte[], string)> _task;
        Operation _op;

        public UnityWebRequest(string url, DownloadHandler handler) { this.url = url; downloadHandler = handler; }
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isError => error != null;

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, new DownloadHandlerBuffer());
        public static UnityWebRequest GetTexture(string url) => new UnityWebRequest(url, new DownloadHandlerTexture());
        public static UnityWebRequest GetAssetBundle(string url, uint version, uint crc) => new UnityWebRequest(url, new DownloadHandlerAssetBundle());

        public AsyncOperation Send()
        {
            if (_op != null) return _op;
            _task = Fetch(url);
            return _op = new Operation(this);
        }
        public void Dispose() { }

        static bool Loopback(string host) => host == "localhost" || IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip);

        static async Task<(byte[], string)> Fetch(string url)
        {
            try
            {
                var uri = new Uri(url);
                // http_proxy is read at each request, so a server started later still receives it.
                // Nothing but this machine is reached: through a proxy on it, or to a loopback host.
                string proxy = Environment.GetEnvironmentVariable("http_proxy");
                if (!(Uri.TryCreate(proxy, UriKind.Absolute, out var proxyUri) && Loopback(proxyUri.Host)) && !Loopback(uri.Host))
                    return (null, "Cannot resolve destination host");
                using var http = new HttpClient(new HttpClientHandler { UseProxy = !string.IsNullOrEmpty(proxy), Proxy = string.IsNullOrEmpty(proxy) ? null : new WebProxy(proxy) })
                    { Timeout = TimeSpan.FromSeconds(20) };
                using var resp = await http.GetAsync(uri).ConfigureAwait(false);
                var data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                int code = (int)resp.StatusCode;
                return (data, code >= 400 ? "HTTP/1.1 " + code + " " + resp.ReasonPhrase : null);
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            { return (null, "Cannot resolve destination host"); }
            catch (HttpRequestException) { return (null, "Cannot connect to destination host"); }
            catch (TaskCanceledException) { return (null, "Request timeout"); }
            catch (Exception e) { return (null, e.Message); }
        }

        void Complete()
        {
            var (data, err) = _task.Wait(TimeSpan.FromSeconds(30)) ? _task.Result : (null, "Request timeout");
            error = err;
            if (downloadHandler != null) downloadHandler.data = data;
            isDone = true;
        }

        sealed class Operation : AsyncOperation
        {
            readonly UnityWebRequest _req;
            readonly int _frame = Time.frameCount;
            public Operation(UnityWebRequest req) { _req = req; }
            protected internal override void Step()
            {
                if (Time.frameCount <= _frame) return;
                _req.Complete();
                Finish();
            }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D _tex;
        /// <summary>The downloaded image as a texture (null when nothing was downloaded).</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerTexture;
            if (h?.data == null) return null;
            if (h._tex == null) { h._tex = new Texture2D(8, 8) { name = Path.GetFileName(new Uri(www.url).AbsolutePath) }; h._tex.LoadImage(h.data); }
            return h._tex;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle _bundle;
        /// <summary>The downloaded bundle (null when nothing was downloaded).</summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerAssetBundle;
            if (h?.data == null || www.isError) return null;
            return h._bundle ??= new AssetBundle(Path.GetFileName(new Uri(www.url).AbsolutePath), h.text);
        }
    }
}

namespace UnityEngine
{
    /// <summary>A stand-in bundle is a text file: one asset path a line; the ".unity" ones are its scenes.</summary>
    public class AssetBundle : Object
    {
        string[] _scenes;
        internal AssetBundle(string name, string text)
        {
            this.name = name;
            _scenes = text.Split('\n').Select(l => l.Trim()).Where(l => l.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();
        }
        public bool isStreamedSceneAssetBundle => _scenes.Length > 0;
        public string[] GetAllScenePaths() => (string[])_scenes.Clone();
        public void Unload(bool unloadAllLoadedObjects) => _scenes = new string[0];
    }
}

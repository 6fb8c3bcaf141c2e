// Stand-in for the studio's in-house promotion server (http://promotion.studio.example): a local HTTP server answering from a folder, reached as a proxy.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Listens on 127.0.0.1 (a free port). Clients reach it through `http_proxy=ProxyUrl`, so requests
/// arrive with absolute URIs ("GET http://promotion.studio.example/com.game HTTP/1.1"); plain
/// paths are served the same way. A path answers the file &lt;folder&gt;/&lt;path&gt;, else
/// &lt;folder&gt;/&lt;path&gt;.json (the promotions of game id &lt;path&gt;), else 404.
/// </summary>
public sealed class InHouseAdServer : IDisposable
{
    readonly TcpListener _listener;
    readonly string _folder;

    public int Port { get; }
    public string ProxyUrl => "http://127.0.0.1:" + Port;

    public static InHouseAdServer Start(string folder) => new InHouseAdServer(folder);

    InHouseAdServer(string folder)
    {
        _folder = Path.GetFullPath(folder);
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        Task.Run(AcceptLoop);
    }

    public void Dispose() => _listener.Stop();

    async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // stopped
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = reader.ReadLine();
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine())) { } // headers
                var parts = (requestLine ?? "").Split(' ');
                if (parts.Length < 3) { Answer(stream, 400, "Bad Request", "text/plain", Encoding.ASCII.GetBytes("bad request")); return; }
                var path = Uri.TryCreate(parts[1], UriKind.Absolute, out var uri) ? uri.AbsolutePath : parts[1].Split('?')[0];
                var file = Find(Uri.UnescapeDataString(path));
                if (file == null) Answer(stream, 404, "Not Found", "text/plain", Encoding.ASCII.GetBytes("not found"));
                else Answer(stream, 200, "OK", ContentType(file), File.ReadAllBytes(file));
            }
            catch (IOException) { }
            catch (SocketException) { }
        }
    }

    string Find(string path)
    {
        var relative = path.TrimStart('/');
        if (relative.Length == 0) return null;
        var full = Path.GetFullPath(Path.Combine(_folder, relative));
        if (File.Exists(full)) return full;
        return File.Exists(full + ".json") ? full + ".json" : null;
    }

    static string ContentType(string file)
    {
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".json": return "application/json";
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".gif": return "image/gif";
            default: return "application/octet-stream";
        }
    }

    static void Answer(Stream stream, int status, string reason, string contentType, byte[] body)
    {
        var head = $"HTTP/1.1 {status} {reason}\r\nContent-Type: {contentType}\r\nContent-Length: {body?.Length ?? 0}\r\nConnection: close\r\n\r\n";
        var bytes = Encoding.ASCII.GetBytes(head);
        stream.Write(bytes, 0, bytes.Length);
        if (body != null) stream.Write(body, 0, body.Length);
        stream.Flush();
    }
}

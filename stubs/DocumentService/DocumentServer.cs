// Stand-in for the outside web services (the hub's content service and the store's configuration
// service): on 127.0.0.1, GET /a/b returns the document a/b.json of the data folder, POST or PUT
// stores the request body there. Query strings are ignored.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DocumentService
{
    public sealed class DocumentServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public DocumentServer(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            Uri = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Uri { get; }

        public static void Main(string[] args)
        {
            using var server = new DocumentServer(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving {0} at {1}", server._folder, server.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                await HandleAsync(context.Request, context.Response);
            }
        }

        private async Task HandleAsync(HttpListenerRequest request, HttpListenerResponse response)
        {
            var file = Path.Combine(_folder, System.Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/') + ".json");
            if (request.HttpMethod == "GET" && File.Exists(file))
            {
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
            }
            else if (request.HttpMethod is "POST" or "PUT")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using var body = File.Create(file);
                await request.InputStream.CopyToAsync(body);
                response.StatusCode = (int)HttpStatusCode.NoContent;
            }
            else
            {
                response.StatusCode = request.HttpMethod == "GET" ? (int)HttpStatusCode.NotFound : (int)HttpStatusCode.MethodNotAllowed;
            }
            response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}

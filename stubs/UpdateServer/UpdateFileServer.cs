// Stand-in for the update server that CBClient.BaseHandler asks (plain HTTP GET/HEAD of files such as
// <BasePath><SubPath>licensegroups/<group>/element_list.txt and .../elements/<element>/versions/versions.txt).
// It serves the files of one folder, laid out as those URL paths, over HTTP on loopback. Not the vendor's server.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UpdateServer
{
    public sealed class UpdateFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _rootFolder;

        public string BaseUrl { get; }

        public UpdateFileServer(string rootFolder, int port)
        {
            _rootFolder = Path.GetFullPath(rootFolder);
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                try
                {
                    await Answer(context);
                }
                catch (Exception)
                {
                    // a client that went away ends only its own request
                    context.Response.Abort();
                }
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            var file = Path.GetFullPath(Path.Combine(_rootFolder, relative));
            var response = context.Response;

            if (file.StartsWith(Path.TrimEndingDirectorySeparator(_rootFolder) + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
            {
                var data = File.ReadAllBytes(file);
                response.StatusCode = 200;
                response.ContentLength64 = data.Length;
                if (context.Request.HttpMethod != "HEAD")
                    await response.OutputStream.WriteAsync(data);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("UpdateServer <folder> [port]");
                return;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            using var server = new UpdateFileServer(args[0], port);
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " at " + server.BaseUrl + " (Ctrl+C ends)");
            var exit = new System.Threading.ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; exit.Set(); };
            exit.Wait();
        }
    }
}

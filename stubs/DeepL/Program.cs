// Stand-in for the DeepL translation API server (the host the DeepL.net client asks, POST /v2/translate), for the
// localization editor of openAnalyzerX (LocalizationTableDialog). It runs on this machine only (HttpListener on
// 127.0.0.1) and does not translate: each text comes back as "[<target_lang>] <text>", the source language as sent
// (or "DE" when the request leaves it to detection, which this stand-in cannot do). Not DeepL's server.
// Run: dotnet run --project stubs/DeepL -- [port]   (default 8086; for tries set SystemSettings.DeepLServerUrl to http://127.0.0.1:8086)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DeepLServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 8086;
            string prefix = "http://127.0.0.1:" + port + "/";
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("DeepL stand-in listening on " + prefix + " (POST /v2/translate)");
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string path = request.Url?.AbsolutePath.TrimEnd('/') ?? string.Empty;
                // Any header value that starts with "DeepL-Auth-Key " is accepted, whatever key
                // follows. The DeepL service checks the key and answers an unknown one with 403.
                if (!(request.Headers["Authorization"] ?? string.Empty).StartsWith("DeepL-Auth-Key ", StringComparison.Ordinal))
                {
                    Write(context, 403, new { message = "Authorization failed: no DeepL-Auth-Key header" });
                    return;
                }
                // Only POST /v2/translate is served. Other DeepL endpoints, such as /v2/usage or
                // /v2/languages, get 404 here.
                if (request.HttpMethod != "POST" || path != "/v2/translate")
                {
                    Write(context, 404, new { message = "Not found: " + request.HttpMethod + " " + path });
                    return;
                }

                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                    body = reader.ReadToEnd();
                (List<string> texts, string? source, string? target) = ParseRequest(body, request.ContentType);
                if (texts.Count == 0 || string.IsNullOrWhiteSpace(target))
                {
                    Write(context, 400, new { message = "Bad request: text and target_lang are required" });
                    return;
                }

                string detected = string.IsNullOrWhiteSpace(source) ? "DE" : source.ToUpperInvariant();
                var translations = texts.Select(text => new Dictionary<string, string>
                {
                    ["detected_source_language"] = detected,
                    ["text"] = "[" + target.ToUpperInvariant() + "] " + text,
                }).ToList();
                Write(context, 200, new { translations });
                Console.WriteLine($"translate {texts.Count} text(s) {detected} -> {target}");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Write(context, 500, new { message = ex.Message }); } catch { }
            }
        }

        /// <summary>
        /// The client sends the request as a form (text=..&amp;text=..&amp;target_lang=..) or as JSON
        /// ({"text":[..],"target_lang":..}); both are read.
        /// </summary>
        private static (List<string> texts, string? source, string? target) ParseRequest(string body, string? contentType)
        {
            List<string> texts = new List<string>();
            string? source = null, target = null;
            if (contentType != null && contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                using JsonDocument json = JsonDocument.Parse(body);
                JsonElement root = json.RootElement;
                if (root.TryGetProperty("text", out JsonElement text))
                {
                    if (text.ValueKind == JsonValueKind.Array) texts.AddRange(text.EnumerateArray().Select(t => t.GetString() ?? string.Empty));
                    else texts.Add(text.GetString() ?? string.Empty);
                }
                if (root.TryGetProperty("source_lang", out JsonElement s)) source = s.GetString();
                if (root.TryGetProperty("target_lang", out JsonElement t2)) target = t2.GetString();
                return (texts, source, target);
            }
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                if (key == "text") texts.Add(value);
                else if (key == "source_lang") source = value;
                else if (key == "target_lang") target = value;
            }
            return (texts, source, target);
        }

        private static void Write(HttpListenerContext context, int status, object answer)
        {
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}

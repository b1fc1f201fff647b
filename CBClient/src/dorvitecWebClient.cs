/*
 * Posts psQueryString as a UTF-8 form-urlencoded body, unchanged, through one shared HttpClient
 * with a fixed browser-style User-Agent, and returns the response body as text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace CBClient
{
    public class dorvitecWebClient
    {
        private static readonly HttpClient _http = new HttpClient();

        public static string SendRequest(string psUri,string psQueryString)
        {
            using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(psQueryString));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            using var request = new HttpRequestMessage(HttpMethod.Post, psUri) { Content = content };
            request.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 6.3; WOW64; rv:49.0) Gecko/20100101 Firefox/49.0");

            // The 10-second token covers both the send and the body read, and expiry throws an
            // OperationCanceledException. A non-2xx status throws HttpRequestException.
            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(10000));
            using var response = _http.Send(request, cts.Token);
            response.EnsureSuccessStatusCode();

            using var stream = response.Content.ReadAsStream(cts.Token);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}

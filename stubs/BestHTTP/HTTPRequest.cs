// Stand-in for BestHTTP's HTTPRequest: sent through System.Net.Http; progress and the finished callback come on the main thread in a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public sealed class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly HTTPMethods method;
        private List<KeyValuePair<string, string>> fields;

        public Uri Uri { get; set; }
        /// <summary>
        /// There is no local cache here, so every request goes to the server.
        /// </summary>
        public bool DisableCache { get; set; }
        /// <summary>
        /// This stub stores the flag but never reads it; in BestHTTP it switches the request to the
        /// library's own TLS implementation.
        /// </summary>
        public bool UseAlternateSSL { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public object Tag { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress;
        public HTTPResponse Response { get; set; }
        public Exception Exception { get; set; }

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType)
        {
            Uri = uri;
            method = methodType;
        }

        /// <summary>
        /// A form field; a request with fields sends them form-encoded.
        /// </summary>
        public void AddField(string fieldName, string value, Encoding encoding)
        {
            if (fields == null)
                fields = new List<KeyValuePair<string, string>>();
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public HTTPRequest Send()
        {
            LibraryDriver.Ensure();
            Task.Run(Run);
            return this;
        }

        private async Task Run()
        {
            try
            {
                // Only Head and Post map to their own verbs here, and every other HTTPMethods
                // value is sent as GET. BestHTTP sends the method that was asked for.
                using (var cancel = new CancellationTokenSource(Timeout))
                using (var message = new HttpRequestMessage(method == HTTPMethods.Head ? HttpMethod.Head : method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri))
                {
                    if (fields != null)
                        message.Content = new FormUrlEncodedContent(fields);
                    using (var reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        var response = new HTTPResponse { StatusCode = (int)reply.StatusCode };
                        foreach (var header in reply.Headers)
                            response.AddHeader(header.Key, header.Value);
                        foreach (var header in reply.Content.Headers)
                            response.AddHeader(header.Key, header.Value);
                        response.Data = await ReadBody(reply.Content, reply.Content.Headers.ContentLength ?? -1, cancel.Token);
                        Response = response;
                    }
                }
            }
            catch (Exception e)
            {
                Exception = e is OperationCanceledException ? new TimeoutException("Request timed out: " + Uri, e) : e;
                Response = null;
            }
            LibraryDriver.Post(() => Callback?.Invoke(this, Response));
        }

        private async Task<byte[]> ReadBody(HttpContent content, long length, CancellationToken cancel)
        {
            var body = new MemoryStream();
            var buffer = new byte[81920];
            using (var stream = await content.ReadAsStreamAsync(cancel))
            {
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0)
                {
                    body.Write(buffer, 0, read);
                    long downloaded = body.Length;
                    if (OnProgress != null)
                        LibraryDriver.Post(() => OnProgress?.Invoke(this, downloaded, length));
                }
            }
            return body.ToArray();
        }
    }
}

// Stand-in for BestHTTP's HTTPResponse: status, headers and body of a finished request.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    /// <summary>
    /// Status, body and case-insensitive headers of a finished request; a header lookup gives its
    /// first value or null.
    /// </summary>
    public class HTTPResponse
    {
        private readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public int StatusCode { get; internal set; }
        public byte[] Data { get; internal set; }

        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);

        public string GetFirstHeaderValue(string name)
        {
            return headers.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
        }

        internal void AddHeader(string name, IEnumerable<string> values)
        {
            if (!headers.TryGetValue(name, out var list))
                headers[name] = list = new List<string>();
            list.AddRange(values);
        }
    }
}

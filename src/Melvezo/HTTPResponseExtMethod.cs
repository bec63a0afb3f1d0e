/*
 * Null-tolerant helpers that read the Last-Modified and Content-Length headers of a BestHTTP
 * response and judge its status code.
 */
using System;
using BestHTTP;

namespace Melvezo
{
    public static class HTTPResponseExtMethod
    {
        public static DateTime GetLastModifiedUtc(this HTTPResponse response)
        {
            // A missing response, like a missing header below, yields DateTime.MinValue as the
            // fallback.
            if (response == null) return DateTime.MinValue.ToUniversalTime();

            string value = response.GetFirstHeaderValue("last-modified");
            if (value == null) return DateTime.MinValue.ToUniversalTime();

            // A date without a zone is taken as UTC, and the result is UTC; a malformed header
            // makes Parse throw FormatException.
            return DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal |
                                          System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        public static long GetContentLength(this HTTPResponse response)
        {
            if (response == null) return -1;

            string value = response.GetFirstHeaderValue("content-length");
            // A null response returns -1 directly, and -1 is also the default passed to the
            // conversion.
            return StringExtMethod.ToLong(value, -1L);
        }

        public static bool StatusCodeOK(this HTTPResponse response)
        {
            if (response == null) return false;

            int code = response.StatusCode;
            // 304 Not Modified counts as success alongside 200.
            return code == 200 || code == 304;
        }

        public static void SetDisableCache(this HTTPRequest request, bool value)
        {
            request.DisableCache = value;
        }
    }
}

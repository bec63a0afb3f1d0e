// Stand-in for BestHTTP's OnDownloadProgressDelegate.
namespace BestHTTP
{
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);
}

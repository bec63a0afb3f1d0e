// Stand-in for BestHTTP's OnRequestFinishedDelegate.
namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}

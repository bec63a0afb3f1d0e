/*
 * Wraps BestHTTP requests as module requests for HEAD probes, file downloads and in-memory loads.
 * When a local copy exists, downloads and loads first send a HEAD request. They reuse the copy
 * when the server's Content-Length matches its length and Last-Modified is no later than its write
 * time plus MARGIN_SECOND. Otherwise they GET the file, write it locally and stamp it with the
 * server's Last-Modified, so the next HEAD comparison can match. LoadSource in the reply records
 * where the data came from, with None meaning failure. OnProgress forwards byte counts to
 * per-request callbacks and a broadcast DownloadProgress message.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using BestHTTP;
using Debug = UnityEngine.Debug;

namespace Melvezo
{
    public class HttpModule : Module
    {
        public class HeadRequest : SuccessRequestBase
        {
            public string WebPath;

            [Reply]
            public long Size;
            [Reply]
            public DateTime LastModifiedUtc;
            [Reply]
            public int StatusCode;
        }

        /// <summary>
        /// LocalAsCache lets an existing file at LocalPath stand in for the download when it is
        /// current. Success and FromCache are derived from LoadSource.
        /// </summary>
        public class DownloadRequest : RequestBase
        {
            public string WebPath;
            public string LocalPath;
            public Action<DownloadRequest, long, long> OnProgress;
            public bool LocalAsCache = true;
            public int TimeoutSecond = 60;

            [Reply]
            public LoadSource LoadSource;
            [Reply]
            public long Size;

            public bool Success => LoadSource != LoadSource.None;
            public bool FromCache => LoadSource == LoadSource.LatestCache || LoadSource == LoadSource.OfflineCache;
        }

        /// <summary>
        /// FallbackToCache lets a failed request reply with the cached bytes as OfflineCache.
        /// WriteCache controls whether a fresh download is saved to LocalCachePath.
        /// </summary>
        public class LoadRequest : RequestBase
        {
            public string WebPath;
            public string LocalCachePath;
            public bool FallbackToCache;
            public bool WriteCache = true;
            public Action<LoadRequest, long, long> OnProgress;

            [Reply]
            public LoadSource LoadSource;
            [Reply]
            public DateTime TimestampUtc;
            [Reply]
            public byte[] Data;

            public bool Success => LoadSource != LoadSource.None;
            public bool FromCache => LoadSource == LoadSource.LatestCache || LoadSource == LoadSource.OfflineCache;

            public string UTF8StringData => System.Text.Encoding.UTF8.GetString(this.Data);
            public string ASCIIStringData => System.Text.Encoding.ASCII.GetString(this.Data);
        }

        public class DownloadProgress : MessageBase
        {
            public string WebPath;
            public long TotalSize;
            public long DownloadedSize;
        }


        // 초크 내에서 Progress() 호출이 필요할 때 사용할 구조체. 무한 루프 내에서 호출하므로 GC 를 막기 위해 상시 갖고 있도록 한다.
        private static DownloadProgress progressMsg = new DownloadProgress();
        /// <summary>
        /// Seconds of allowed clock skew. A server time of 12:00:01 still accepts a local file
        /// written at 11:59:59, since 11:59:59 plus 2 seconds is not earlier.
        /// </summary>
        const int MARGIN_SECOND = 2;

        public HttpModule() { }
        public override void OnRegistered() { }
        public override void OnUnregistering() { }


        #region Request Handler
        /// <summary>
        /// Unlike the LoadRequest handler, a failed HEAD here replies None even though a local file
        /// exists; there is no cache fallback.
        /// </summary>
        [RequestHandler]
        IEnumerator RequestHandler(DownloadRequest req)
        {
            if (req.WebPath.IsNullOrEmpty() || req.LocalPath.IsNullOrEmpty())
            {
                Debug.LogError($"{nameof(HttpModule)}.Handler(DownloadRequest): " +
                    $"Path Invalid! {nameof(req.WebPath)}: {req.WebPath} / {nameof(req.LocalPath)}:{req.LocalPath}");
                FinishDownloadRequest(req, LoadSource.None);
                yield break;
            }

            var uri = new Uri(req.WebPath);

            // If the local file is OK to be a cache, check it.
            var cacheFileInfo = (req.LocalAsCache == true) ? FileInfoEx.Create(req.LocalPath) : null;
            if (cacheFileInfo != null)
            {
                var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
                headRequest.SetDisableCache(true);
                var headWait = WaitFor.Http(headRequest);
                yield return headWait; // Not in try-catch...

                if (headWait.Response.StatusCodeOK() == false || headRequest.Exception != null)
                {
                    FinishDownloadRequest(req, LoadSource.None);
                    yield break;
                }

                // Compare the latest with local cache file. If the local cache is the latest version, use it.
                var webTime = headWait.Response.GetLastModifiedUtc();
                // Size comes from the HEAD response when the cache is used, and from the
                // downloaded data otherwise.
                req.Size = headWait.Response.GetContentLength();
                if (req.Size == cacheFileInfo.Length &&
                    webTime <= cacheFileInfo.LastWriteTimeUtc + TimeSpan.FromSeconds(MARGIN_SECOND))
                {
                    FinishDownloadRequest(req, LoadSource.LatestCache);
                    yield break;
                }
            }

            // Try downloading.
            var getRequest = new HTTPRequest(uri, HTTPMethods.Get);
            // The timeout comes from TimeoutSecond on each request, which defaults to 60 seconds.
            getRequest.Timeout = TimeSpan.FromSeconds(req.TimeoutSecond);
            getRequest.SetDisableCache(true);
            getRequest.Tag = req; // Saves request, for OnProgress
            getRequest.OnProgress = OnProgress;
            var getWait = WaitFor.Http(getRequest);
            yield return getWait; // Not in try-catch...

            if (getWait.Response.StatusCodeOK() == false || getRequest.Exception != null)
            {
                FinishDownloadRequest(req, LoadSource.None);
                yield break;
            }

            FileEx.WriteAllBytes(req.LocalPath, getWait.Response.Data);
            req.Size = getWait.Response.Data.Length;

            // Change local cached file's timestamp
            var webTime2 = getWait.Response.GetLastModifiedUtc();
            // Stamping the server time onto the file is what lets the HEAD check above accept this
            // file next time.
            FileEx.SetLastWriteTimeUtc(req.LocalPath, webTime2);

            FinishDownloadRequest(req, LoadSource.Web);
        }

        /// <summary>
        /// Returns data in memory. It reads the cache when it is current and downloads otherwise,
        /// saving the download back to LocalCachePath when WriteCache is set and a path is given.
        /// </summary>
        [RequestHandler]
        IEnumerator RequestHandler(LoadRequest req)
        {
            var uri = new Uri(req.WebPath);

            // 캐시 파일 정보를 참고한다.
            var cacheFileInfo = FileInfoEx.Create(req.LocalCachePath);
            if (cacheFileInfo != null)
            {
                // 캐시가 존재하니 마지막 날짜만 알아낸다.
                var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
                headRequest.SetDisableCache(true);
                var headWait = WaitFor.Http(headRequest);
                yield return headWait;

                if (headWait.IsResultOK() == false)
                {
                    // A failed HEAD goes through FinishLoadRequest, which can still serve the
                    // cache if FallbackToCache is set.
                    FinishLoadRequest(req, LoadSource.None, cacheFileInfo);
                    yield break;
                }

                // 서버와 사이즈, 마지막 변경 시간이 같으면 캐시 파일을 이용한다.
                var webSize = headWait.Response.GetContentLength();
                var webTime = headWait.Response.GetLastModifiedUtc();
                if (webSize == cacheFileInfo.Length &&
                    webTime <= cacheFileInfo.LastWriteTimeUtc + TimeSpan.FromSeconds(MARGIN_SECOND))
                {
                    req.Data = File.ReadAllBytes(req.LocalCachePath);
                    req.TimestampUtc = cacheFileInfo.LastWriteTimeUtc;
                    FinishLoadRequest(req, LoadSource.LatestCache, cacheFileInfo);
                    yield break;
                }
            }

            // 여기 왔으면, 캐시가 없거나, 서버의 최신 내역이거나, 둘 중 하나다.
            // 캐시가 최신 내역은 아니니까 다운로드를 한다.
            var getRequest = new HTTPRequest(uri, HTTPMethods.Get);
            // Unlike the download path, this GET leaves BestHTTP's own cache enabled.
            getRequest.SetDisableCache(false);
            getRequest.Tag = req; // OnProgress 용. (리스트 파일은 별도로 진척 시그널을 받아보진 않는다.)
            getRequest.OnProgress = OnProgress;
            var getWait = WaitFor.Http(getRequest);
            yield return getWait;

            if (getWait.IsResultOK() == false)
            {
                FinishLoadRequest(req, LoadSource.None, cacheFileInfo);
                yield break;
            }

            req.Data = getWait.Response.Data;
            req.TimestampUtc = getWait.Response.GetLastModifiedUtc();

            if (req.WriteCache && !req.LocalCachePath.IsNullOrEmpty())
            {
                // 캐시 파일로 저장.
                FileEx.WriteAllBytes(req.LocalCachePath, req.Data);

                // 저장된 캐시 파일의 시간을 웹에 있던 파일시간과 일치시킨다.
                FileEx.SetLastWriteTimeUtc(req.LocalCachePath, req.TimestampUtc);
            }

            FinishLoadRequest(req, LoadSource.Web, cacheFileInfo);
        }

        /// <summary>
        /// Replies Size, LastModifiedUtc and StatusCode from a single HEAD. An empty WebPath fails
        /// before any request is made.
        /// </summary>
        [RequestHandler]
        IEnumerator RequestHandler(HeadRequest req)
        {
            if (req.WebPath.IsNullOrEmpty())
            {
                Debug.LogError($"{nameof(HttpModule)}.Handler(): Path Invalid! {nameof(req.WebPath)}: {req.WebPath}");
                req.Success = false;
                req.Reply();
                yield break;
            }

            var uri = new Uri(req.WebPath);
            var headRequest = new HTTPRequest(uri, HTTPMethods.Head);
            headRequest.SetDisableCache(true);
            var w = WaitFor.Http(headRequest);
            yield return w;

            if (w.Response.StatusCodeOK() == false || w.Request.Exception != null)
            {
                req.Success = false;
                req.Reply();
                yield break;
            }

            req.Success = true;
            req.Size = w.Response.GetContentLength();
            req.LastModifiedUtc = w.Response.GetLastModifiedUtc();
            if (w.Response != null)
                req.StatusCode = w.Response.StatusCode;
            req.Reply();
        }

        #endregion // Request Handler


        /// <summary>
        /// Tag decides which request type gets the callback. In every case the shared static
        /// message is refilled and broadcast, so a listener that keeps the message will see later
        /// values.
        /// </summary>
        private void OnProgress(HTTPRequest originalRequest, long downloaded, long fileSize)
        {
            var downloadReq = originalRequest.Tag as DownloadRequest;
            if (downloadReq != null && downloadReq.OnProgress != null)
                downloadReq.OnProgress.Invoke(downloadReq, downloaded, fileSize);

            var loadReq = originalRequest.Tag as LoadRequest;
            if (loadReq != null && loadReq.OnProgress != null)
                loadReq.OnProgress.Invoke(loadReq, downloaded, fileSize);

            progressMsg.WebPath = originalRequest.Uri.AbsoluteUri;
            progressMsg.TotalSize = fileSize;
            progressMsg.DownloadedSize = downloaded;

            progressMsg.Dispatch();
        }

        #region Utility
        /// <summary>
        /// Catches any failure to set the time and reports it only in builds that define SUF_DEBUG,
        /// because the logging method is conditional.
        /// </summary>
        private void SetLastWriteTimeUtc(string path, DateTime time)
        {
            try
            {
                File.SetLastWriteTimeUtc(path, time);
            }
            catch (Exception e)
            {
                PrintErrorAtInvalidParameter(e, path, time);
            }
        }

        [Conditional("SUF_DEBUG")]
        private void PrintErrorAtInvalidParameter(Exception e, string localPath, DateTime webTime)
        {
            Debug.LogError($"{nameof(HttpModule)}.{nameof(SetLastWriteTimeUtc)}(): " +
                $"{localPath} / Time: {webTime} / Exist: {File.Exists(localPath)}");
            Debug.LogError($"{nameof(HttpModule)}.{nameof(SetLastWriteTimeUtc)}(): {e.Message}");
        }
        #endregion // Utility


        #region Request Finishers
        private void FinishDownloadRequest(DownloadRequest req, LoadSource loadSource)
        {
            req.LoadSource = loadSource;
            req.Reply();
        }

        /// <summary>
        /// Falls back to the cached file as OfflineCache only for a failed request that has
        /// FallbackToCache set and an existing cache. Data is cleared after Reply, so the request
        /// stops holding the buffer.
        /// </summary>
        private void FinishLoadRequest(LoadRequest req, LoadSource loadSource, FileInfo cacheFileInfo)
        {
            req.LoadSource = loadSource;

            // 다양한 이유로 Request가 실패 했는데, 이전 파일이 있다면 그걸 쓰게 해준다.
            if (req.LoadSource == LoadSource.None && req.FallbackToCache == true && cacheFileInfo != null)
            {
                req.Data = File.ReadAllBytes(req.LocalCachePath);
                req.TimestampUtc = cacheFileInfo.LastWriteTimeUtc;
                req.LoadSource = LoadSource.OfflineCache;
            }

            req.Reply();
            req.Data = null;
        }
        #endregion // Request Finishers
    }
}

/*
 * Manages downloadable content folders under BasePath: loading a named DLC from a web source,
 * probing which files the server has changed, and verifying local copies. A LoadRequest either
 * joins a LoadingChore already running for that name, returns an entry already in DLCs, or creates
 * a Loading entry and starts a new chore. The chore fetches List.txt, reusing the cached copy when
 * a HEAD check matches or falling back to it when offline. It parses the list into DLC.Meta,
 * downloads each listed file through HttpModule, then replies to every queued request and
 * dispatches Loaded. The Download.done marker file records that a full download finished, and
 * LoadingFinished drops failed entries from DLCs and the chore from loadings.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using BestHTTP;

namespace Melvezo
{
    public partial class DLCModule : Module
    {
        #region Query Handler
        /// <summary>
        /// Answers only from DLCs. Because LoadRequest adds an entry before its chore finishes, a
        /// true result can carry a DLC whose State is still Loading.
        /// </summary>
        [Handler]
        bool Handler(IsLoadedQuery query)
        {
            var dlc = DLCs.GetOrDefault(query.DLCName);
            if (dlc != null)
            {
                query.DLC = dlc;
                return true;
            }
            return false;
        }

        #endregion // Query Handler


        #region Request Handler

        /// <summary>
        /// Builds an update plan without downloading anything. UpdatedFiles gets every server file
        /// whose path is absent locally or whose size or hash in the local list differs, and
        /// UpToDateFiles gets the rest. For example, a server list of a.bin (10 bytes) and b.bin
        /// (20 bytes) where only a.bin matches gives UpdatedFiles [b.bin] and UpdatedFilesTotalSize
        /// 20.
        /// </summary>
        [RequestHandler]
        IEnumerator RequestHandler(ProbeRequest req)
        {
            // Reply fields are set to zero and empty lists first, so every later reply carries
            // lists rather than nulls.
            req.UpdatedFilesTotalSize = 0;
            req.UpdatedFiles = new List<DLCMetaFile.ContentFile>();
            req.UpToDateFiles = new List<DLCMetaFile.ContentFile>();

            var def = new DLCDef();
            def.Name = req.DLCName;
            def.Path = UnityPath.PlatformCombine(BasePath, req.DLCName);

            // 서버에 최신 리스트 파일이 있는지 질의한다.
            var listReq = new HttpModule.LoadRequest();
            listReq.WebPath = UnityPath.WebCombine(req.SourceWebPath, "List.txt");
            yield return WaitFor.Reply(listReq);

            // A failure to fetch the server list, or to parse it below, ends the probe with a
            // failed reply.
            if (listReq.Success == false)
                yield return Exit.ReplyResult(req, false);

            var serverMeta = DLCMetaFile.FromContent(def, listReq.UTF8StringData);
            if (serverMeta == null)
                yield return Exit.ReplyResult(req, false);

            // 로컬 파일들을 확보하고 있는지 확인한다.
            // 이 때 해시 값을 이용해서 완전히 동일함까지 검사하지는 않는다.
            var verifyReq = new VerifyRequest();
            verifyReq.DLCName = req.DLCName;
            verifyReq.CheckHash = false;
            // With CheckHash false, verification only checks existence and size, so the Hash
            // compared below is the one recorded in the local list, not one computed from the
            // file.
            yield return WaitFor.Reply(verifyReq);

            // 로컬 파일이 없으면 전부 다운로드해야 한다.
            if (verifyReq.Success == false)
            {
                foreach (var f in serverMeta.Files)
                {
                    req.UpdatedFilesTotalSize += f.Size;
                    req.UpdatedFiles.Add(f);
                }
                yield return Exit.ReplyResult(req, true);
            }

            // 목록을 검토해서 갱신할 파일을 찾는다.
            foreach (var serverFile in serverMeta.Files)
            {
                // Files are matched by Path. A server file with no valid local entry, including
                // one whose local file is missing or has the wrong size, is treated as updated.
                var found = verifyReq.ValidFiles.FindByKey((e, k) => e.Path == k, serverFile.Path);
                if (found == null || found.Size != serverFile.Size || found.Hash != serverFile.Hash)
                {
                    req.UpdatedFiles.Add(serverFile);
                    req.UpdatedFilesTotalSize += serverFile.Size;
                    continue;
                }
                req.UpToDateFiles.Add(serverFile);
            }
            req.ReplyResult(true);
        }

        /// <summary>
        /// Reads the local list for the DLC and sorts its entries into ValidFiles and InvalidFiles.
        /// A file is valid when it exists with the listed size and, if CheckHash is set, its MD5
        /// hex string equals the listed Hash. Without a local list the reply is a failure.
        /// </summary>
        [RequestHandler]
        IEnumerator RequestHandler(VerifyRequest req)
        {
            var meta = DLCMetaFile.FromLocal(new DLCDef
            {
                Name = req.DLCName,
                Path = UnityPath.PlatformCombine(BasePath, req.DLCName),
            });
            if (meta == null)
                yield return Exit.ReplyResult(req, false);

            var md5 = MD5.Create();

            req.ValidFiles = new List<DLCMetaFile.ContentFile>();
            req.InvalidFiles = new List<DLCMetaFile.ContentFile>();

            foreach (var f in meta.Files)
            {
                var isValid = false;
                // Size is checked before hashing, so a file of the wrong length is rejected
                // without being read.
                if (File.Exists(f.FullPath))
                {
                    var fInfo = new FileInfo(f.FullPath);
                    if (f.Size == fInfo.Length)
                    {
                        if (req.CheckHash)
                        {
                            var bytes = File.ReadAllBytes(f.FullPath);
                            var hashStr = md5.ComputeHash(bytes).ToHexString();
                            isValid = (f.Hash == hashStr);
                        }
                        else
                        {
                            isValid = true;
                        }
                    }
                }

                if (isValid)
                    req.ValidFiles.Add(f);
                else
                    req.InvalidFiles.Add(f);

                // Waits one update per file, so verifying many files, especially with hashing, is
                // spread over frames.
                yield return WaitFor.Update();
            }

            yield return Exit.ReplyResult(req, true);
        }

        /// <summary>
        /// Resolves a load in one of four ways. A conflicting in-flight load is refused, a matching
        /// one queues this request, and a finished entry replies at once; otherwise a new chore is
        /// started. In the queued and new-chore cases nothing replies here; the chore's Finish
        /// replies later.
        /// </summary>
        [RequestHandler]
        void RequestHandler(LoadRequest req)
        {
            // 이 시스템은 처음 상태에서 Ready가 아닌 Loading으로 시작합니다.
            // 서버에서 리스트를 받아와야 로딩 결과를 판단할 수 있기 때문입니다.

            // 이미 로딩중인가? 그렇다면 그걸 이용한다.
            var ing = loadings.GetOrDefault(req.DLCName);
            if (ing != null)
            {
                // Two loads of the same name from different web sources would share one folder, so
                // the second is rejected rather than merged.
                if (ing.DLC.SourceWebPath != req.SourceWebPath)
                {
                    Debug.LogError($"{nameof(DLCModule)}.{nameof(RequestHandler)}(LoadRequest): " +
                        $"SourcePath is different: {req.DLCName} / {req.SourceWebPath} / {ing.DLC.SourceWebPath}");
                    req.Success = false;
                    req.Reply();
                }
                else
                {
                    ing.AddRequest(req);
                }
                return;
            }

            // 이미 로딩이 끝났는가? 그렇다면 그걸 이용한다.
            var done = DLCs.GetOrDefault(req.DLCName);
            // An entry in DLCs with no chore in loadings has finished loading, because
            // LoadingFinished removes failed entries from DLCs.
            if (done != null)
            {
                req.Success = true;
                req.DLC = done;
                req.Reply();
                return;
            }

            // 로딩이 필요한 DLC. 먼저 필요한 정보를 생성한다.
            var def = new DLCDef();
            def.Name = req.DLCName;
            def.Path = UnityPath.PlatformCombine(BasePath, req.DLCName);

            var dlc = new LoadedDLC();
            dlc.Def = def;
            dlc.Meta = new DLCMetaFile(def);
            dlc.SourceWebPath = req.SourceWebPath;
            dlc.State = LoadedDLC.LoadState.Loading;
            // Added to DLCs before loading starts, so IsLoadedQuery can see the DLC while it is
            // Loading. LoadingFinished removes it again if the load fails, so a later request
            // retries.
            DLCs.Add(dlc.Def.Name, dlc);

            // 로딩 초크를 생성해서 실행한다.
            ing = new LoadingChore(dlc, req);
            ing.OnFinished += LoadingFinished;
            // Registered in loadings before Execute, so further requests for the same name join
            // this chore instead of starting another.
            loadings.Add(dlc.Def.Name, ing);
            ing.Execute();
        }
        #endregion // Request Handler


        #region Loading Chores
        Dictionary<string, LoadingChore> loadings = new Dictionary<string, LoadingChore>();

        /// <summary>
        /// Runs when a chore ends. Removing failed entries from DLCs lets a later LoadRequest start
        /// over, while loaded entries stay for reuse.
        /// </summary>
        private void LoadingFinished(Chore chore)
        {
            var ldr = chore as LoadingChore;
            if (ldr.DLC.IsLoaded == false)
                DLCs.Remove(ldr.DLC.Def.Name);
            loadings.Remove(ldr.DLC.Def.Name);
        }

        /// <summary>
        /// Coroutine chore that owns one DLC load and the queue of requests waiting on it. Its
        /// fields carry results between its steps.
        /// </summary>
        class LoadingChore : ChoreBase
        {
            public LoadedDLC DLC;
            /// <summary>
            /// Every request that asked for this DLC while the chore ran; Finish replies to all of
            /// them together.
            /// </summary>
            private List<LoadRequest> requests = new List<LoadRequest>();

            /// <summary>
            /// The source FetchListFile settled on and the list text it produced; Start reads both
            /// after the fetch yields.
            /// </summary>
            LoadSource listFileSource;
            string listFileContent;

            /// <summary>
            /// Reused progress message for this chore, filled and dispatched once per file and on
            /// each progress callback.
            /// </summary>
            DownloadProgress progressMsg = new DownloadProgress();

            /// <summary>
            /// Bytes of files fully downloaded so far, used as the base that progress callbacks add
            /// to.
            /// </summary>
            long downloadedFileSize;
            bool downloadContentsSuccess;

            public LoadingChore(LoadedDLC dlc, LoadRequest req)
            {
                DLC = dlc;
                requests.Add(req);
            }

            /// <summary>
            /// Chooses how to finish from the list source. Web deletes the done marker, parses,
            /// downloads everything and ends LoadedUpToDate. LatestCache downloads again only when
            /// the marker is missing. OfflineCache cannot download, so it needs the marker and ends
            /// Loaded rather than LoadedUpToDate. None fails.
            /// </summary>
            public override IEnumerator Start()
            {
                yield return FetchListFile();

                switch (listFileSource)
                {
                    case LoadSource.Web:
                        // Clearing the marker before downloading means an interrupted download
                        // leaves no marker, so the next cached start downloads again.
                        SetDownloadedMark(false);
                        if (ParseList(listFileContent) == false)
                        {
                            Finish(LoadedDLC.LoadState.Failed);
                            yield break;
                        }
                        yield return DownloadContents();
                        if (downloadContentsSuccess == false)
                        {
                            Finish(LoadedDLC.LoadState.Failed);
                            yield break;
                        }
                        Finish(LoadedDLC.LoadState.LoadedUpToDate);
                        break;

                    case LoadSource.LatestCache:
                        if (ParseList(listFileContent) == false)
                        {
                            Finish(LoadedDLC.LoadState.Failed);
                            yield break;
                        }

                        if (GetDownloadedMark() == false)
                        {
                            yield return DownloadContents();
                            if (downloadContentsSuccess == false)
                            {
                                Finish(LoadedDLC.LoadState.Failed);
                                yield break;
                            }
                        }
                        Finish(LoadedDLC.LoadState.LoadedUpToDate);
                        break;

                    case LoadSource.OfflineCache:
                        if (ParseList(listFileContent) == false)
                        {
                            Finish(LoadedDLC.LoadState.Failed);
                            yield break;
                        }

                        if (GetDownloadedMark() == false)
                        {
                            Finish(LoadedDLC.LoadState.Failed);
                            yield break;
                        }
                        Finish(LoadedDLC.LoadState.Loaded);
                        break;

                    case LoadSource.None:
                        Finish(LoadedDLC.LoadState.Failed);
                        break;
                }
            }

            /// <summary>
            /// Picks the list source in order. When both the cached list and its timestamp file
            /// exist, a HEAD request decides: OfflineCache if the HEAD fails, LatestCache if the
            /// size equals the cached file length and Last-Modified equals the stored timestamp
            /// exactly. Otherwise a GET fetches and caches the list, and a failed GET falls back to
            /// OfflineCache if a cache exists, else None.
            /// </summary>
            IEnumerator FetchListFile()
            {
                // List.txt 캐시 여부 확인을 위해 Http Head 요청을 한다.
                var listWebPath = UnityPath.WebCombine(DLC.SourceWebPath, "List.txt");
                var listWebUri = new Uri(listWebPath);

                var listFileInfo = FileInfoEx.Create(DLC.Meta.Path);
                var listTsPath = GetListTimestampFilePath();
                // Both files are required because the timestamp file holds the server time the
                // list was saved with; the cached file's own write time is not used here.
                var isCacheReady = listFileInfo != null && File.Exists(listTsPath);

                // 리스트 파일이 캐시돼어 있다면 타임스탬프 체크를 한다.
                if (isCacheReady)
                {
                    var headRequest = new HTTPRequest(listWebUri, HTTPMethods.Head);
                    headRequest.SetDisableCache(true);
                    var headWait = WaitFor.Http(headRequest);
                    yield return headWait;

                    if (headWait.IsResultOK() == false)
                    {
                        FinishFetchListFile(LoadSource.OfflineCache);
                        yield break;
                    }

                    var webSize = headWait.Response.GetContentLength();
                    var webTime = headWait.Response.GetLastModifiedUtc();

                    // Only the first line is parsed. It holds the DateTime.ToBinary value written
                    // after a successful GET; the UTC and local lines are for reading by hand.
                    var listTsStr = File.ReadAllLines(listTsPath).SafeAccess(0);
                    var listTsLong = listTsStr.ToLong(0);
                    var listTs = DateTime.FromBinary(listTsLong);

                    if (webSize == listFileInfo.Length && webTime == listTs)
                    {
                        FinishFetchListFile(LoadSource.LatestCache);
                        yield break;
                    }
                }

                // 리스트 파일 요청.
                var getRequest = new HTTPRequest(listWebUri, HTTPMethods.Get);
                getRequest.SetDisableCache(false);
                var getWait = WaitFor.Http(getRequest);
                yield return getWait;

                if (getWait.IsResultOK() == false)
                {
                    FinishFetchListFile(isCacheReady ? LoadSource.OfflineCache : LoadSource.None);
                    yield break;
                }

                var content = getWait.Response.DataAsText;
                // The list and timestamp are written only after a successful GET, so a failed
                // fetch keeps the previous cache as it was.
                FileEx.WriteAllText(DLC.Meta.Path, content);
                IOSDeviceEx.SetNoBackupFlag(DLC.Meta.Path);

                var ts = getWait.Response.GetLastModifiedUtc();
                var tsStr = string.Format(
                    "{0}\n" +
                    "UTC: {1}\n" +
                    "Local: {2}",
                    ts.ToBinary(), ts, ts.ToLocalTime());
                FileEx.WriteAllText(listTsPath, tsStr);
                IOSDeviceEx.SetNoBackupFlag(listTsPath);

                FinishFetchListFile(LoadSource.Web, content);
            }


            /// <summary>
            /// For both cache sources the list text is read back from DLC.Meta.Path, where
            /// FetchListFile saves each downloaded list. For Web the downloaded content is used
            /// directly.
            /// </summary>
            private void FinishFetchListFile(LoadSource source, string content = null)
            {
                listFileSource = source;
                if (source == LoadSource.LatestCache || source == LoadSource.OfflineCache)
                {
                    listFileContent = File.ReadAllText(DLC.Meta.Path);
                }
                else
                {
                    listFileContent = content;
                }
            }

            public void AddRequest(LoadRequest req)
            {
                requests.Add(req);
            }

            /// <summary>
            /// Downloads every listed file in order and stops at the first problem, leaving
            /// downloadContentsSuccess false. The done marker is written only after all files
            /// succeed.
            /// </summary>
            IEnumerator DownloadContents()
            {
                downloadContentsSuccess = false;
                downloadedFileSize = 0;

                progressMsg.DLC = DLC;
                progressMsg.TotalFileCount = DLC.Meta.Files.Count;
                progressMsg.TotalSize = DLC.TotalSize;

                var files = DLC.Meta.Files;
                for (int i = 0; i < files.Count; i++)
                {
                    progressMsg.CurrentFileSequence = i + 1;
                    progressMsg.DownloadedSize = downloadedFileSize;
                    progressMsg.Dispatch(DLC.Def.Name);

                    var f = files[i];
                    // Rejects any list entry whose resolved path leaves the DLC folder, so a path
                    // such as ../x in the list cannot write outside it.
                    if (IsInsideFolder(f.FullPath, DLC.Def.Path) == false)
                    {
                        Debug.LogError($"{nameof(LoadingChore)}.{nameof(DownloadContents)}(): Path Outside DLC Folder: {f.Path}");
                        yield break;
                    }

                    var req = new HttpModule.DownloadRequest();
                    req.LocalPath = f.FullPath;
                    req.WebPath = UnityPath.WebCombine(DLC.SourceWebPath, f.Path);
                    req.OnProgress = OnProgress;
                    // Allows about 10 KB per second, with a 60 second floor. A 2,048,000 byte file
                    // gives 2,048,000 / 1024 / 10 = 200 seconds, while a 100 KB file gives 10 and
                    // is raised to 60.
                    req.TimeoutSecond = (int)Math.Max(60, (f.Size / 1024 / 10));

                    yield return WaitFor.Reply(req);

                    if (req.Success == false)
                    {
                        Debug.LogError($"{nameof(LoadingChore)}.{nameof(DownloadContents)}(): Connection Failed: {f.FullPath}");
                        yield break;
                    }

                    // A size that differs from the list deletes the written file, so a wrong file
                    // is not left in the DLC folder.
                    if (req.Size != f.Size)
                    {
                        Debug.LogError($"{nameof(LoadingChore)}.{nameof(DownloadContents)}(): Size Mismatch: {f.FullPath} / {req.Size} / {f.Size}");
                        FileEx.Delete(req.LocalPath);
                        yield break;
                    }
                    IOSDeviceEx.SetNoBackupFlag(req.LocalPath);
                    // The file's bytes are counted only after it is accepted, so progress for the
                    // next file starts from this total.
                    downloadedFileSize += req.Size;
                }

                SetDownloadedMark(true);
                downloadContentsSuccess = true;
            }

            /// <summary>
            /// Adds the current file's received bytes to the completed total. After files of 100
            /// and 200 bytes, 50 bytes into the third file reports 350.
            /// </summary>
            void OnProgress(HttpModule.DownloadRequest downloadRequest, long downloaded, long fileSize)
            {
                progressMsg.DownloadedSize = downloadedFileSize + downloaded;
                progressMsg.Dispatch(DLC.Def.Name);
            }

            /// <summary>
            /// Parses into DLC.Meta and sums the file sizes into DLC.TotalSize. A list that parses
            /// but names no files still counts as a failure.
            /// </summary>
            bool ParseList(string listContent)
            {
                if (DLC.Meta.Parse(listContent) == false)
                    return false;

                DLC.TotalSize = 0;
                var files = DLC.Meta.Files;
                for (int i = 0; i < files.Count; i++)
                    DLC.TotalSize += files[i].Size;

                return (files.Count > 0);
            }

            /// <summary>
            /// Sets the final state, then replies to every queued request with success taken from
            /// DLC.IsLoaded for that state. It then clears the queue and dispatches Loaded for the
            /// DLC name. Each path through Start calls it exactly once.
            /// </summary>
            void Finish(LoadedDLC.LoadState state)
            {
                DLC.State = state;
                var success = (DLC.IsLoaded == true);
                for (int i = 0; i < requests.Count; i++)
                {
                    var req = requests[i];
                    req.Success = success;
                    req.DLC = DLC;
                    req.Reply();
                }
                requests.Clear();

                var msg = new Loaded();
                msg.Success = success;
                msg.DLC = DLC;
                msg.Dispatch(DLC.Def.Name);
            }

            /// <summary>
            /// The marker is a small file in the DLC folder; only its presence is checked, as the
            /// sign that a full download completed.
            /// </summary>
            void SetDownloadedMark(bool set)
            {
                var path = GetDownloadedFilePath();
                if (set == true)
                {
                    FileEx.WriteAllText(path, "Done.");
                    IOSDeviceEx.SetNoBackupFlag(path);
                }
                else
                {
                    FileEx.Delete(path);
                }
            }
            bool GetDownloadedMark()
            {
                return File.Exists(GetDownloadedFilePath());
            }
            string GetDownloadedFilePath()
            {
                return UnityPath.PlatformCombine(DLC.Def.Path, DOWNLOADED_FILENAME);
            }

            string GetListTimestampFilePath()
            {
                return UnityPath.PlatformCombine(DLC.Def.Path, LIST_TIMESTAMP_FILENAME);
            }

            /// <summary>
            /// Normalizes both paths and appends one separator to the folder, so DLC/AB/x is not
            /// taken as inside DLC/A, because DLC/A/ is not its prefix. Any path error counts as
            /// outside.
            /// </summary>
            static bool IsInsideFolder(string path, string folder)
            {
                try
                {
                    var fullPath = Path.GetFullPath(path);
                    var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                        + Path.DirectorySeparatorChar;
                    return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion // Loading Chores
    }
}

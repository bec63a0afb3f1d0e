/*
 * Drives ToyModule login and server opening, records their results from messages, and shows
 * dialogs when a connection fails. Open runs ConnectChore: a one-time server-name lookup, a
 * ToyModule login with one retry in player builds, then opening the server. WaitForLoginReturn
 * runs TryLoginChore, which blocks input, calls AssureLogin and yields true or false after any
 * failure, block or update dialog. Message handlers update the login and block flags and dispatch
 * Updated. Download and ToyModule handlers send each funnel event only when both of its flags are
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DateTime = System.DateTime;

namespace MT
{
    public class ConnectionModule : Module
    {
        /// <summary>
        /// Values are shown to the player as the dialog CODE: NotReachable is 1000, so
        /// ToyLoginFailed to IsMaintenance are 1001 to 1004.
        /// </summary>
        public enum FailReason
        {
            None = -1,
            NotReachable = 1000,
            ToyLoginFailed,
            ServerLoginFailed,
            ToyModuleNotFound,
            IsMaintenance,
        }

        public class Updated : MessageBase
        {
            public bool IsUpdateRequired;
            public bool IsMaybeMaintenance;
        }

        /// <summary>
        /// Set after a failed ToyModule login or any server open or close, and never cleared here;
        /// together with IsUpdateRequired or IsMaybeMaintenance it makes AssureLogin skip all
        /// further attempts.
        /// </summary>
        public bool IsLoginTried;
        /// <summary>
        /// Cleared on logout or account change, unlike IsLoginTried.
        /// </summary>
        public bool IsLoginTriedCurrentAccount;
        public bool IsUpdateRequired;
        public bool IsUpdateRecommended;
        public bool IsMaybeMaintenance;
        /// <summary>
        /// Appended to the ToyLoginFailed code: "[-1]" after a login timeout, or "[error|step]"
        /// after a reported failure.
        /// </summary>
        public static string LastToyCode = string.Empty;

        [Injection]
        ToyModule toyModule;
        [Injection]
        ServerModule serverModule;

        /// <summary>
        /// These four flags gate the funnel events, which may arrive in any order.
        /// </summary>
        bool isDownloadCompleted;
        bool isToyEntered;
        bool isToyAuthFinished;
        bool isToyLogined;

        /// <summary>
        /// Set after the first lookup whatever its result, so the lookup runs only once per module.
        /// </summary>
        bool isServerResolved;

        /// <summary>
        /// Filled from a Closed message that reports a block; Opened clears only the flag.
        /// </summary>
        bool isBlocked;
        DateTime blockEndDateUtc;
        string blockReason;

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        public void Open()
        {
            Chore.Execute(ConnectChore);
        }

        System.Collections.IEnumerator ConnectChore()
        {
            if (!isServerResolved)
            {
                yield return ResolveServerChore();
                isServerResolved = true;
            }

            // Editor builds skip the ToyModule login and go straight to opening the server.
            if (UnityPlatform.IsPlayer && !toyModule.IsLogined)
            {
                toyModule.AddCsInfo("Version", GameSystem.Config["Variant"] + '-' + GameSystem.Config["Version"]);
                toyModule.Login();
                var waitLogin = WaitFor.Messages<ToyModule.LoginFinished, ToyModule.OnLoadingLoginFailed>();
                yield return waitLogin;
                // A loading-time login failure triggers one more login, which waits only for
                // LoginFinished; if that also fails, the server is not opened.
                if (waitLogin.Message2 != null)
                {
                    toyModule.Login();
                    var waitAfterError = WaitFor.Message<ToyModule.LoginFinished>();
                    yield return waitAfterError;
                    if (!waitAfterError.Message.Success)
                        yield break;
                }
                else
                {
                    // A reported login failure stops here without opening the server.
                    if (waitLogin.Message1 != null && !waitLogin.Message1.Success)
                        yield break;
                }
            }
            
            serverModule.Open();
        }

        public static ChoreReturnEnumerator<bool> WaitForLoginReturn(bool allowInputIfSuccess = false)
        {
            return ChoreReturn.Call<bool>(TryLoginChore(allowInputIfSuccess));
        }

        static IEnumerator<ChoreReturn<bool>> TryLoginChore(bool allowInputIfSuccess)
        {
            // With no network, the failure dialog is shown and false is yielded before input is
            // blocked.
            if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
            {
                var notReachableDlg = ShowNetworkFailedDialog(FailReason.NotReachable);
                yield return ChoreReturn.Control(notReachableDlg.WaitForClose());
                yield return ChoreReturn.Return(false);
            }

            var serverModule = GameSystem.FindModule<ServerModule>();
            // Input stays blocked until Allow is called; every failure path allows it before its
            // dialog, but on success it is released only when allowInputIfSuccess is set.
            InputBlockModule.Block(serverModule.IsOpened ? string.Empty : Model.I18N.GetText("desc_failConnectServer"), InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            yield return ChoreReturn.Control(AssureLogin());

            var toyModule = GameSystem.FindModule<ToyModule>();
            if (UnityPlatform.IsPlayer)
            {
                Dialog bd = null;
                // A missing login takes priority over maintenance; either one ends with false.
                if (!toyModule.IsLogined)
                    bd = ShowNetworkFailedDialog(FailReason.ToyLoginFailed);
                else if (toyModule.IsMaintenance)
                    bd = ShowNetworkFailedDialog(FailReason.IsMaintenance);

                if (bd != null)
                {
                    InputBlockModule.Allow(false);
                    yield return ChoreReturn.Control(bd.WaitForClose());
                    yield return ChoreReturn.Return(false);
                }
            }

            // With the server closed, a block is reported first, then a required update, then a
            // general connection failure.
            if (!serverModule.IsOpened)
            {
                InputBlockModule.Allow(false);
                var connectionModule = GameSystem.FindModule<ConnectionModule>();
                if (connectionModule != null && connectionModule.isBlocked)
                {
                    string restrictTimeString;
                    // A block ending in the year 2050 is shown with the permanent text.
                    if (connectionModule.blockEndDateUtc.Year == 2050)
                    {
                        restrictTimeString = Model.I18N.GetText("dialog_restrict_forever");
                    }
                    else
                    {
                        var timespan = connectionModule.blockEndDateUtc - TimeModule.UtcNow();
                        // Remaining days are truncated after adding one, e.g. 2.3 days left shows
                        // 3.
                        restrictTimeString = string.Format(Model.I18N.GetText("dialog_restrict"), (int)(timespan.TotalDays + 1d));
                    }

                    // Only reasons 1 to 6 add a reason line; any other value adds nothing.
                    int res = connectionModule.blockReason.ToInt();
                    var resDesc = string.Empty;
                    if (0 < res && res < 7)
                    {
                        resDesc = '\n' + Model.I18N.GetText(string.Format("desc_restrictReason{0}", res));
                    }
                    var blockDlg = BasicDialog.Show(restrictTimeString + resDesc, Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                    yield return ChoreReturn.Control(blockDlg.WaitForClose());

                    var appStateMod = GameSystem.FindModule<AppStateModule>();
                    // After the block dialog, the app is sent back to the title unless it is
                    // already there.
                    if (appStateMod != null && appStateMod.CurrentState != AppStateModule.State.Title)
                    {
                        new AppStateModule.ExitCall() { ForceToReturnTitle = true }.Dispatch();
                    }
                    yield return ChoreReturn.Return(false);
                }
                else if (connectionModule != null && connectionModule.IsUpdateRequired)
                {
                    var updateDlg = BasicDialog.Show(string.Empty, Model.I18N.GetText("desc_needUpdateClient"), Model.I18N.GetText("btn_yes"), Model.I18N.GetText("btn_later"), DialogOptions.AutoClose);
                    yield return ChoreReturn.Control(updateDlg.WaitForClose());
                    // Confirming opens the store page only on Android or iOS; the chore yields
                    // false either way.
                    if (updateDlg.IsConfirmed)
                    {
                        if (UnityPlatform.IsAndroid)
                        {
                            UnityEngine.Application.OpenURL("market://details?id=com.example.game");
                        }
                        else if (UnityPlatform.IsIOS)
                        {
                            UnityEngine.Application.OpenURL("itms-apps://apps.apple.com/app/idYOUR_APP_ID");
                        }
                    }
                    yield return ChoreReturn.Return(false);
                }
                else
                {
                    // The reason is chosen in order: ToyModule missing, then ToyModule not logged
                    // in outside the editor, then server closed.
                    var failReason = FailReason.None;

                    if (toyModule == null)
                        failReason = FailReason.ToyModuleNotFound;
                    else if (!toyModule.IsLogined && !UnityPlatform.IsEditor)
                        failReason = FailReason.ToyLoginFailed;
                    else if (!serverModule.IsOpened)
                        failReason = FailReason.ServerLoginFailed;

                    var failDlg = ShowNetworkFailedDialog(failReason);
                    yield return ChoreReturn.Control(failDlg.WaitForClose());
                    yield return ChoreReturn.Return(false);
                }
            }

            if (allowInputIfSuccess)
                InputBlockModule.Allow(false);
            yield return ChoreReturn.Return(true);
        }

        /// <summary>
        /// Checks the same conditions as TryLoginChore, but without dialogs or waiting.
        /// </summary>
        public static bool IsConnectable ()
        {
            if (UnityPlatform.IsPlayer)
            {
                var toyModule = GameSystem.FindModule<ToyModule>();
                if (toyModule == null)
                    return false;
                if (!toyModule.IsLogined || toyModule.IsMaintenance)
                    return false;
            }


            var serverModule = GameSystem.FindModule<ServerModule>();
            if (serverModule == null)
                return false;
            if (!serverModule.IsOpened)
                return false;

            return true;
        }

        /// <summary>
        /// Gives up early once an earlier attempt ended with a required update or possible
        /// maintenance. In player builds, a new ToyModule login waits at most 5 seconds; a timeout
        /// records "[-1]" and still continues to the server, while a reported failure stops. An
        /// existing login instead waits for a maintenance reply before TryOpen.
        /// </summary>
        public static System.Collections.IEnumerator AssureLogin()
        {
            var conModule = GameSystem.FindModule<ConnectionModule>();
            if (conModule == null) yield break;

            if (conModule.IsLoginTried &&
               (conModule.IsUpdateRequired || conModule.IsMaybeMaintenance))
            {
                yield break;
            }

            bool toyLogined = false;
            if (UnityPlatform.IsPlayer)
            {
                var toyModule = GameSystem.FindModule<ToyModule>();
                if (toyModule == null) yield break;
                if (!toyModule.IsLogined)
                {
                    toyModule.AddCsInfo("Version", GameSystem.Config["Variant"] + '-' + GameSystem.Config["Version"]);
                    toyModule.Login();
                    var waitLogin = WaitFor.Message<ToyModule.LoginFinished>();
                    waitLogin.Expire(5f);
                    yield return waitLogin;
                    if (waitLogin.IsExpired)
                    {
                        LastToyCode = "[-1]";
                    }
                    else
                    {
                        if (waitLogin.Message != null && waitLogin.Message.Success == false)
                        {
                            // For example, error code 12 at step 3 gives "[12|3]".
                            LastToyCode = $"[{(int)waitLogin.Message.ErrorCode}|{(int)waitLogin.Message.Step}]";
                            yield break;
                        }
                    }
                    toyLogined = true;
                }

                if (!toyLogined)
                {
                    var isMaintenanceReq = new ToyModule.IsMaintenanceReq();
                    yield return WaitFor.Reply<ToyModule.IsMaintenanceReq>(isMaintenanceReq);
                }
            }

            yield return ServerModule.TryOpen();
        }

        /// <summary>
        /// If the server is still closed afterwards, the request is answered with false and the
        /// whole chore chain is exited.
        /// </summary>
        public static System.Collections.IEnumerator AssureLoginOrExit(SuccessRequestBase effReq)
        {
            yield return AssureLogin();

            var serverModule = GameSystem.FindModule<ServerModule>();
            if (!serverModule.IsOpened)
            {
                effReq.ReplyResult(false);
                yield return Exit.AllChoreChain();
            }
        }

        [Handler]
        void Handler(ToyModule.LoginFinished msg)
        {
            // Only failures mark a try here; a successful login is marked once the server opens or
            // closes.
            if (!msg.Success)
            {
                IsLoginTried = true;
                IsLoginTriedCurrentAccount = true;
            }
            isToyLogined = msg.Success;
            new Updated().Dispatch();
            SendNpsnFunnel();
        }

        [Handler]
        void Handler(ToyModule.LogoutFinished msg)
        {
            IsLoginTriedCurrentAccount = false;
            serverModule.Close();
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ToyModule.AccountChanged msg)
        {
            IsLoginTriedCurrentAccount = false;
            serverModule.Close();
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ServerModule.Opened msg)
        {
            IsLoginTried = true;
            IsLoginTriedCurrentAccount = true;
            IsUpdateRecommended = msg.IsUpdatedRecommended;
            // A successful open clears any earlier block.
            isBlocked = false;
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ServerModule.Closed msg)
        {
            IsLoginTried = true;
            IsLoginTriedCurrentAccount = true;
            // IsUpdateRequired is only ever set here, never reset, while IsMaybeMaintenance
            // follows each Closed message.
            if (msg.IsVersionLow)
                IsUpdateRequired = true;

            IsMaybeMaintenance = msg.IsVersionHigh;
            isBlocked = msg.IsBlocked;
            // Block details are kept only when blocked; isBlocked guards their use.
            if(isBlocked)
            {
                blockEndDateUtc = msg.BlockEndDateUtc;
                blockReason = msg.BlockReason;
            }
            
            // Only this Updated carries the update and maintenance flags; the others leave them
            // false.
            new Updated
            {
                IsUpdateRequired = IsUpdateRequired, IsMaybeMaintenance = IsMaybeMaintenance
            }.Dispatch();
        }

        [Handler]
        void Handler(LoadingController.DLCReady msg)
        {
            if(msg.Success)
            {
                Funnel.Send("Download2_Complete");
                NxAdsModule.TrackingEvent("03_DL COMPLETE");
                isDownloadCompleted = true;
            }
            // All three funnel checks are repeated here, as the download may finish after the
            // ToyModule events.
            SendEnterToyFunnel();
            SendAuthFinishedFunnel();
            SendNpsnFunnel();
        }

        [Handler]
        void Handler(ToyModule.EnterToyFinished msg)
        {
            isToyEntered = true;
            SendEnterToyFunnel();
        }

        [Handler]
        void Handler(ToyModule.AuthFinished msg)
        {
            // AuthFinished also counts as entering, so EnterToyComplete can be sent from either
            // message.
            isToyEntered = true;
            SendEnterToyFunnel();

            isToyAuthFinished = true;
            SendAuthFinishedFunnel();
        }

        /// <summary>
        /// Only runs for iOS Live builds: it fetches a text file named after the version from the
        /// sign-post URL, retrying once after one second. A non-empty body replaces the ServerName
        /// config; otherwise the config is left as it was.
        /// </summary>
        System.Collections.IEnumerator ResolveServerChore()
        {
            if (!UnityPlatform.IsIOS || !GameSystem.IsConfigCase("Variant", "Live"))
                yield break;

            var version = GameSystem.Config["Version"];
            string signPostPath = UnityPath.WebCombine(Model.AppKey.ServerSignPostUrl, version + ".txt");
            var httpReq = new BestHTTP.HTTPRequest(new System.Uri(signPostPath));
            yield return WaitFor.Http(httpReq);
            var res = httpReq.Response;
            //retry
            if (res == null || res.IsSuccess == false)
            {
                yield return WaitFor.Seconds(1);
                httpReq = new BestHTTP.HTTPRequest(new System.Uri(signPostPath));
                yield return WaitFor.Http(httpReq);
                res = httpReq.Response;
            }

            if (res != null && res.IsSuccess)
            {
                var resolvedServerName = res.DataAsText;
                if (!resolvedServerName.IsNullOrEmpty())
                {
                    GameSystem.Config["ServerName"] = resolvedServerName;
                }
            }
        }

        /// <summary>
        /// Sends each time it is called with both flags set.
        /// </summary>
        void SendEnterToyFunnel()
        {
            if (isDownloadCompleted && isToyEntered)
                Funnel.Send("EnterToyComplete");
        }

        void SendAuthFinishedFunnel()
        {
            if (isDownloadCompleted && isToyAuthFinished)
                Funnel.Send("ToyAuthComplete");
        }

        void SendNpsnFunnel()
        {
            if (isDownloadCompleted && isToyLogined)
                Funnel.Send("NPSNComplete");
        }

        static Dialog ShowNetworkFailedDialog(FailReason r)
        {
            // The dialog is exclusive when another dialog is already open.
            var dlg = PrefabDialog.Show("UI/DisconnectDialog", DialogModule.CurrentDialog != null ? DialogOptions.Exclusive : DialogOptions.Default);
            dlg.Tr.anchoredPosition =
                dlg.Tr.anchoredPosition.OverrideY(50f);
            var txt_desc = dlg.Tr.FindChildByPath<UnityEngine.UI.Text>("DescText");
            if (r == FailReason.IsMaintenance)
            {
                txt_desc.SetText(Model.I18N.GetText("desc_maintenance"));
            }
            else
            {
                // For example, a ToyModule login that timed out shows "(CODE:1001[-1])".
                var code = $"{(int)r}" + (r == FailReason.ToyLoginFailed ? LastToyCode : string.Empty);
                txt_desc.SetText(Model.I18N.GetText("desc_checkNetwork3") + string.Format(" (CODE:{0})", code));
            }
            return dlg;
        }
    }
}

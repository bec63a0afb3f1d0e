/*
 * Clears local account data when the account changes and runs the logout or unregister sequence as
 * a coroutine. Logout waits for the login outcome, saves all storages, reopens the server
 * connection, asks ToyModule to log out or unregister, and waits for a matching success before
 * resetting storages and dispatching AccountCleared. Two counters pair each attempt with its
 * result: Logout bumps toyLogoutTryIndex, and the LogoutFinished handler copies it into
 * currentToyLogoutIndex on success, so equal values mean the current attempt finished. A step that
 * expires or is refused unblocks input and shows a failure dialog.
 */
using Melvezo;
using MT.Model;
using System.Collections;

namespace MT
{
    public class LogoutModule : Module
    {
        public class AccountCleared : MessageBase { }

        #region Fields
        [Injection]
        private ToyModule toyModule = null;

        [Injection]
        private ServerModule serverModule = null;

        [Injection]
        private ConnectionModule connectionModule = null;

        /// <summary>
        /// Set in OnRegistered: true unless the config case "Variant" is "Live".
        /// </summary>
        private bool isLogEnabled = false;
        private int toyLogoutTryIndex = 0;
        private int currentToyLogoutIndex = 0;
        #endregion

        #region Lifecycle
        public override void OnRegistered()
        {
            isLogEnabled = (GameSystem.IsConfigCase("Variant", "Live") == false);
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        private void Handler(ToyModule.AccountChanged msg)
        {
            // Wipes local data and announces the clear directly, without the Logout sequence.
            DataMakeDefault();
            new AccountCleared().Dispatch();
        }

        [Handler]
        private void Handler(ToyModule.LogoutFinished msg)
        {
            // Only a successful result counts; any success arriving after the latest increment
            // marks that attempt as done.
            if (msg.ErrorCode == NPA.NPErrorCode.SUCCESS)
            {
                currentToyLogoutIndex = toyLogoutTryIndex;
            }
        }
        #endregion

        #region Methods
        public IEnumerator Logout(bool unregister = false)
        {
            var chore = ConnectionModule.WaitForLoginReturn();
            yield return chore;
            // If the login wait yields false, Logout ends here with nothing saved or closed.
            if (chore.Value == false)
            {
                yield break;
            }

            // 로그아웃중에 마지막 데이터 저장이 되기 전에 게임이 종료될 수도 있다
            // 접속을 끊고 마지막 데이터를 저장하기 위함
            // 반드시 계정을 갱신해야하기 때문에 로그인 대기시 접속했던 것과 달리 타임아웃으로 넘어가지 않음
            InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            // Saving before Close keeps the final data from being lost when the connection drops.
            StorageModule.SaveAllNow();

            serverModule.Close();
            Log("SERVER CLOSED");
            // One frame passes between closing and reopening the server.
            yield return WaitFor.Update();

            serverModule.Open();
            Log("SERVER OPEN");
            var serverOpenWaiter = WaitFor.Message<ServerModule.Opened>();
            serverOpenWaiter.Expire(5.0f);
            yield return serverOpenWaiter;
            // No Opened message arrived before the wait expired.
            if (serverOpenWaiter.IsExpired == true)
            {
                Log("SERVER OPEN EXPIRED");
                InputBlockModule.Allow();
                yield return LogoutFailedDialog();
                yield break;
            }
            Log("SERVER OPENED");
            // 이전의 토이로그아웃 시도는 취소 된것
            // 이후에 들어오는 토이로그아웃 로그아웃 성공은 이번 토이에서 보낸 토이로그아웃 로그아웃 성공
            toyLogoutTryIndex++;

            if (unregister == true)
            {
                MT.Protocol.CancelMembershipReq req = new MT.Protocol.CancelMembershipReq();
                yield return WaitFor.Reply(req);

                // While the server still reports the account as existing, unregistering stops
                // before ToyModule is asked.
                if (req.AccountState == Protocol.AccountState.Exist)
                {
                    InputBlockModule.Allow();
                    yield return LogoutFailedDialog();
                    yield break;
                }

                toyModule.UnregisterService();
            }
            else
            {
                toyModule.Logout();
            }

            Log("TOY LOGOUT");
            // The budget drops by each frame's deltaTime, so the wait lasts about 5 seconds of
            // frames, e.g. about 300 frames at 60 fps, and ends early once the counters match.
            var expire = 5.0f;
            while (0.0f < expire && toyLogoutTryIndex != currentToyLogoutIndex)
            {
                expire -= UnityEngine.Time.deltaTime;
                yield return WaitFor.Update();
            }
            // Checking again after the loop tells a timeout from a success.
            if (toyLogoutTryIndex != currentToyLogoutIndex)
            {
                Log("TOY LOGOUT FAILED");
                InputBlockModule.Allow();
                yield return LogoutFailedDialog();
                yield break;
            }
            Log("TOY LOGOUTED");

            // Data is reset only after the toy logout is confirmed, and the connection is reopened
            // last.
            DataMakeDefault();
            Log("DATA CLEAR");
            InputBlockModule.Allow();
            new AccountCleared().Dispatch();
            Log("FINISHED");
            connectionModule.Open();
            Log("CONNECTION OPEN");
        }

        /// <summary>
        /// Closes the server, resets each of the five storages to defaults and then deletes them;
        /// LangCode is written afterwards so the reset storage carries the current I18N code.
        /// </summary>
        private void DataMakeDefault()
        {
            serverModule.Close();
            StorageModule.MakeDefault<BasicStorage>();
            StorageModule.MakeDefault<CostumeStorage>();
            StorageModule.MakeDefault<StoryStorage>();
            StorageModule.MakeDefault<StashStorage>();
            StorageModule.MakeDefault<SyncStorage>();
            StorageModule.Delete<BasicStorage>();
            StorageModule.Delete<CostumeStorage>();
            StorageModule.Delete<StoryStorage>();
            StorageModule.Delete<StashStorage>();
            StorageModule.Delete<SyncStorage>();

            BasicStorage.LangCode = I18N.Code.ToString();
        }

        private void Log(string str)
        {
            if (isLogEnabled == false) return;
            UnityEngine.Debug.Log("LOGOUT : " + str);
        }
        #endregion

        #region Dev
        [DevCommand("INAPP & TOY", "로그아웃")]
        private void DevLogout()
        {
            // The dev commands do nothing outside a player build.
            if (UnityPlatform.IsPlayer == false) return;
            toyModule.Logout();
        }

        [DevCommand("INAPP & TOY", "계정 탈퇴")]
        private void DevUnregisterService()
        {
            if (UnityPlatform.IsPlayer == false) return;
            toyModule.UnregisterService();
        }

        [DevCommand("INAPP & TOY", "점검 여부 확인")]
        private IEnumerator DevCheckMaintenance()
        {
            var reply = new ToyModule.IsMaintenanceReq();
            yield return WaitFor.Reply(reply);

            // IsMaintenance is read only after the reply has arrived.
            BasicDialog.Show("점검 여부", toyModule.IsMaintenance ? "점검 중" : "점검 아님", "확인", DialogOptions.AutoClose);
        }
        #endregion

        private IEnumerator LogoutFailedDialog()
        {
            // Waits until the dialog closes, so each failure branch in Logout finishes only after
            // the player dismisses it.
            yield return BasicDialog.Wait(string.Empty, MT.Model.I18N.GetText("dialog_logoutFailed"), MT.Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
        }
    }
}

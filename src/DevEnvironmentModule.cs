/*
 * Adds developer tooling on top of the server and toy modules. On registration it can start a
 * local server, but only when config names the server "local", LaunchLocalServer is on and no
 * local server is detected. It can also turn on remote logging. Message handlers show connect and
 * disconnect notices, but only in the Dev variant. The DevCommand methods cover GIF capture, built
 * from the static AniGifOptions, plus connection toggling, account printing and server console
 * requests, which are coroutines that wait for a reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Melvezo;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DevEnvironmentModule : Module {
    [Injection] ToyModule toyModule = null;
    [Injection] MT.ServerModule serverModule = null;
    [Injection] MT.SyncReportModule syncModule = null;

    public DevEnvironmentModule() { }

    public override void OnRegistered() {
        // 로컬서버 켜기
        if (GameSystem.Config["ServerName"].ToLower() == "local" &&
            GameSystem.IsConfigOn("LaunchLocalServer")) {

            // 이미 켜져있으면 킬 필요 없음
            if (!MT.ServerModule.DetectLocalServer()) {
                // 서버 켬. (정상적으로 켜지면 2초 기다림)
                if (MT.ServerModule.LaunchLocalServer()) {
                    // Blocks registration for two seconds, but only after a launch that reports
                    // success; it is skipped when a server is already running.
                    Thread.Sleep(2000);
                }
            }
        }

        // 슬랙 로그 켬
        if (GameSystem.IsConfigOn("EnableSlackLog", false)) {
            // EnableSlackRemoteLog returns early if an output exists, so running it again later as
            // a dev command cannot register a second one.
            EnableSlackRemoteLog();
        }
    }


    [Handler]
    void Handler(Melvezo.Execution.Quitting msg) {

    }

    [Handler]
    void Handler(MT.ServerModule.Opened msg) {

        if (GameSystem.IsConfigCase("Variant", "Dev")) {
            // The localized text gets the current server name appended in parentheses and is shown
            // for 2 seconds.
            NotificationModule.ShowMessage(string.Format(MT.Model.I18N.GetText("desc_connected") + " ({0})", serverModule.ServerName), 2.0f, false);
        }
    }

    [Handler]
    void Handler(MT.ServerModule.Closed msg) {

        if (GameSystem.IsConfigCase("Variant", "Dev")) {
            NotificationModule.ShowMessage(MT.Model.I18N.GetText("desc_disconnected"), 2.0f, false);
        }
    }

    [DevCommand("AniGif", "AniGif 녹화")]
    [KeyBind(KeyCode.F8)]
    void ToggleRecord() {
        // A null result means no AniGifModule is registered, so the command only logs an error.
        var aniGif = GameSystem.FindModule<AniGifModule>();
        if (aniGif == null) {
            Debug.LogError("에디터에서만 녹화가 가능합니다.");
            return;
        }

        var camera = GameObjectEx.Find<Camera>("UIRoot/Camera");
        if (camera == null) {
            Debug.LogError("No camera exists.");
            return;
        }

        // Works as a toggle: a running recording is stopped, passing
        // AniGifOptions.OpenWhenCompleted, and the method returns without starting a new one.
        bool isRecording = aniGif.IsRecording;
        if (isRecording) {
            aniGif.StopRecording(AniGifOptions.OpenWhenCompleted);
            Debug.LogFormat("AniGif: Stop Recording. {0:F1}s", aniGif.RecordedTime);
            return;
        }

        var options = new AniGifModule.Options();
        options.Quality = AniGifOptions.Quality;
        options.FrameRate = AniGifOptions.FrameRate;
        options.Repeat = AniGifOptions.Repeat;
        options.LogEncodingProgress = true;

        var screenSize = GetScreenSize();
        // In Proportional mode the margins are fractions of the screen. On a 1280-pixel-wide
        // screen with 0.1 left and right margins, the area spans 0.1 to 0.9 and Size.x is
        // (int)(1280 × 0.8) = 1024.
        if (AniGifOptions.CaptureMode == GifCaptureMode.Proportional) {
            options.Area = new RectF(AniGifOptions.MarginLeft, AniGifOptions.MarginTop, 1 - AniGifOptions.MarginRight, 1 - AniGifOptions.MarginBottom);

            float areaWidth = 1 - AniGifOptions.MarginLeft - AniGifOptions.MarginRight;
            float areaHeight = 1 - AniGifOptions.MarginTop - AniGifOptions.MarginBottom;
            options.Size.x = (int)(screenSize.x * areaWidth);
            options.Size.y = (int)(screenSize.y * areaHeight);
        } else {
            // In any other mode the margins are pixels, converted to fractions for Area. A
            // 128-pixel left margin on a 1280-wide screen gives 0.1, and the pixel margins are
            // subtracted directly from the screen size for Size.
            float left = AniGifOptions.MarginLeft / UnityEngine.Screen.width;
            float top = AniGifOptions.MarginTop / UnityEngine.Screen.height;
            float right = AniGifOptions.MarginRight / UnityEngine.Screen.width;
            float bottom = AniGifOptions.MarginBottom / UnityEngine.Screen.height;

            options.Area = new RectF(left, top, 1 - right, 1 - bottom);
            options.Size.x = (int)(screenSize.x - AniGifOptions.MarginLeft - AniGifOptions.MarginRight);
            options.Size.y = (int)(screenSize.y - AniGifOptions.MarginTop - AniGifOptions.MarginBottom);
        }

        // When both image dimensions are 0, the capture-area size computed above is kept. When
        // exactly one is 0, the other is derived with Number.Proportion from the captured area's
        // pixel width and height. The defaults (width 320, height 0) take the ImageHeight == 0
        // branch.
        if (AniGifOptions.ImageWidth == 0 && AniGifOptions.ImageHeight == 0) {
            // 원래 크기를 유지하도록 처리
        } else if (AniGifOptions.ImageWidth == 0) {
            options.Size.y = AniGifOptions.ImageHeight;
            options.Size.x = (int)Number.Proportion(0, options.Size.y, screenSize.y * options.Area.Height, 0, screenSize.x * options.Area.Width);
        } else if (AniGifOptions.ImageHeight == 0) {
            options.Size.x = AniGifOptions.ImageWidth;
            options.Size.y = (int)Number.Proportion(0, options.Size.x, screenSize.x * options.Area.Width, 0, screenSize.y * options.Area.Height);
        } else {
            options.Size.x = AniGifOptions.ImageWidth;
            options.Size.y = AniGifOptions.ImageHeight;
        }

        // The camera is the one found at "UIRoot/Camera"; if it is missing, the method has already
        // returned without starting.
        aniGif.StartRecording(camera, options);
        Debug.Log(string.Format("AniGif: Start Recording. {0} x {1}", options.Size.x, options.Size.y));
    }

    [DevCommand("MT", "슬랙 원격로그")]
    void EnableSlackRemoteLog() {
        // The check keeps remote logging to at most one SlackLogOutput.
        if (GameSystem.Logger.FindOutput<SlackLogOutput>() != null) {
            // 이미 등록됨
            return;
        }
        var token = "https://hooks.slack.com/services/YOUR_WEBHOOK_PATH";
        var channel = "#프로젝트_mt_remotelog";
        string deviceName = Application.isEditor ? SystemInfo.deviceName : SystemInfo.deviceModel; // 에디터는 deviceModel이 항상 UnityEditor이다
        SlackLogOutput.Register(token, channel, deviceName);
    }

    [DevCommand("MT", "페이스북 연동 상태 출력")]
    void PrintFacebookAppIdStatus() {
        var log = string.Format("FacebookAppId = {0}", GameSystem.Config["FBAppId"]);

        Debug.Log(log);
        NotificationModule.ShowMessage(log, 2f, false);
    }

    [DevCommand("Server", "서버 연결토글")]
    void ToggleServerConnection() {
        // The command flips the connection based on IsClosed, so the same command both opens and
        // closes it.
        if (serverModule.IsClosed) {
            serverModule.Open();

            Debug.Log("서버 연결 열림");
        } else {
            serverModule.Close();

            Debug.Log("서버 연결 닫힘");
        }
    }

    [DevCommand("Server", "계정 확인")]
    void PrintUserId() {
        // Combines the server module's UserId with the toy module's Npsn, then both logs and
        // displays the result.
        var log = string.Format("UserId: {0}, Npsn: {1}", serverModule.UserId, toyModule.Npsn);
         
        Debug.Log(log);
        NotificationModule.ShowMessage(log, 2f, false);
    }

    [DevCommand("Server", "서버데이터 리로드(!!위험!!)")]
    IEnumerator ReloadServerData() {
        // Without an open connection the coroutine ends at once and sends nothing.
        if (!serverModule.IsOpened) {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        // The request carries a console command line, and Output is read only after WaitFor.Reply
        // resumes the coroutine.
        var req = new ConsoleCommandReq();
        req.CommandLine = "reloadserverdata";

        // 서버에서 데이터 파일 냅두고 가겠지만, 요청 중간에 실패할 가능성도 있기 때문에
        // 그냥 기다려주자
        yield return WaitFor.Reply(req, null);

        Debug.Log(req.Output);
    }

    [DevCommand("Server", "서버 유저수")]
    IEnumerator UserCount() {
        if (!serverModule.IsOpened) {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        // Follows the same request, wait and log-Output pattern as ReloadServerData, with a
        // different command line.
        var req = new ConsoleCommandReq();
        req.CommandLine = "usercount";

        yield return WaitFor.Reply(req, null);

        Debug.Log(req.Output);
    }

    [DevCommand("Server", "CheckOfferwal")]
    IEnumerator CheckOfferwall() {
        Debug.Log("DevEnvironmentModule.CheckOfferwall(): ");
        if (!serverModule.IsOpened) {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        // This request has no command line; only its Success value is logged once the reply
        // arrives.
        var req = new CheckOfferwallReq();
        yield return WaitFor.Reply(req, null);
        Debug.Log(req.Success);
    }

    /// <summary>
    /// Returns the current screen size in pixels; ToggleRecord uses it to turn capture fractions
    /// and margins into output sizes.
    /// </summary>
    PointI GetScreenSize() {
        return new PointI(UnityEngine.Screen.width, UnityEngine.Screen.height);
    }
}

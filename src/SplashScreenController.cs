/*
 * Shows the logo video on start-up and signals when it is done. Registration activates the canvas
 * and starts preparing the video from streaming assets into a white-cleared temporary render
 * texture. Playback starts once preparation completes. Completion happens either when the video
 * reaches its end or after a 5 second timeout, and it fades out, hides the canvas and dispatches
 * Completed. Unregistering detaches the events and releases the texture.
 */
using Melvezo;
using MT;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class SplashScreenController : Module
{

  #region Context

  public SplashScreenController()
  { }

  /// <summary>
  /// The render texture and the logo image are both 300 by 300 pixels.
  /// </summary>
  static readonly PointI LOGO_SIZE = new PointI(300, 300);

  const string LOGO_PATH = "SplashScreen/melveZo_logo_360x360.mp4";

  [Prefab("UI/SplashScreenCanvas", "UIRoot", null)]
  RectTransform canvasTr = null;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "LogoVideoPlayer")]
  VideoPlayer logoVideoPlayer = null;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "Logo")]
  RawImage logoImage = null;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "Logo")]
  AudioSource logoAudio = null;

  RenderTexture rt;
  Timer timer;

  #endregion Context

  #region Public Properties

  public bool IsCompleted { get; private set; } = false;

  #endregion Public Properties

  #region Module Implements

  public override void OnRegistered()
  {
    canvasTr.SetActive(true);

    logoVideoPlayer.prepareCompleted += OnPrepareCompleted;
    logoVideoPlayer.loopPointReached += OnLoopPointReached;

    logoVideoPlayer.url = PathEx.Combine(Application.streamingAssetsPath, LOGO_PATH);
    logoVideoPlayer.Prepare();

    // The temporary texture is cleared to white while briefly made active, then the previous
    // active texture is restored. The image shows white rather than leftover pixels until the
    // first video frame arrives.
    rt = RenderTexture.GetTemporary(LOGO_SIZE.x, LOGO_SIZE.y, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
    var src = RenderTexture.active;
    RenderTexture.active = rt;
    GL.Clear(false, true, Color.white);
    RenderTexture.active = src;
    logoImage.texture = rt;

    logoImage.rectTransform.sizeDelta = new Vector2(LOGO_SIZE.x, LOGO_SIZE.y);
    // The logo audio follows the player's stored mute setting.
    logoAudio.mute = BasicStorage.SoundMute;

    timer = new Timer();
  }

  public override void OnUnregistering()
  {
    canvasTr.SetActive(false);

    logoVideoPlayer.prepareCompleted -= OnPrepareCompleted;
    logoVideoPlayer.loopPointReached -= OnLoopPointReached;

    // Releases the texture taken in OnRegistered, so each registration must be paired with this
    // call.
    RenderTexture.ReleaseTemporary(rt);
  }

  public override void Update()
  {
    const float TIMEOUT = 5;
    // Counted from registration, so a video that never prepares or never ends still completes
    // after 5 seconds.
    if (TIMEOUT < timer.Elapsed)
      OnLoopPointReached(null);
  }

  #endregion Module Implements

  #region Messages

  public class Completed : MessageBase { public Completed() { } }
  #endregion Messages

  #region Internal Methods

  void OnPrepareCompleted(VideoPlayer source)
  {
    // The handler detaches only after the player reports it is prepared, and playback then renders
    // into the white-cleared texture.
    if (logoVideoPlayer.isPrepared)
    {
      logoVideoPlayer.prepareCompleted -= OnPrepareCompleted;

      logoVideoPlayer.targetTexture = rt;
      logoVideoPlayer.Play();
    }
  }

  void OnLoopPointReached(VideoPlayer source)
  {
    // The IsCompleted guard makes completion run once, whether the video end, the timeout or both
    // trigger it.
    if (IsCompleted)
      return;
    IsCompleted = true;

    logoVideoPlayer.loopPointReached -= OnLoopPointReached;
    logoVideoPlayer.targetTexture = null;
    logoVideoPlayer.Stop();

    // The canvas is hidden and Completed dispatched 0.3 seconds later, matching the 0.3 second
    // transition. The check on canvasTr covers the canvas having been destroyed in the meantime.
    TransitionModule.Point(TransitionDirection.In, 0.3f, Vector2.zero);
    DPCModule.Reserve(
      0.3f,
      () =>
      {
        if (canvasTr) canvasTr.SetActive(false);
        new Completed().Dispatch();
      }
    );
  }
  #endregion Internal Methods
}

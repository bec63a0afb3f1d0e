/*
 * Wraps the SDK's shared reward-based video Instance. RequestVideo starts a load for a unit id,
 * ShowVideo plays the loaded video, and SDK events become queued messages: LoadFinished with its
 * load time, VideoOpening, VideoFinished and VideoClosed. OnSetup refuses a second entity, since
 * each one would attach to the same Instance and its events. A stopwatch times each load from the
 * request to the loaded or failed callback.
 */
using System;
using System.Diagnostics;
using GoogleMobileAds.Api;

namespace Melvezo
{
    public class RewardBasedVideoAd : ResettableEntity
    {
        public class LoadFinished : MessageBase
        {
            public string UnitId;
            public bool Success;
            public string Message;
            public TimeSpan Elapsed;
        }

        public class VideoOpening : MessageBase
        {
        }

        public class VideoFinished : MessageBase
        {
            public bool Rewarded;
            public Reward Reward;
        }

        public class VideoClosed : MessageBase
        {
        }

        public string UnitId { get; private set; }
        public bool IsLoadingRewardBasedVideo { get; private set; }
        /// <summary>
        /// Reset only by RequestVideo, so it tracks whether a reward event arrived since the last
        /// load request.
        /// </summary>
        public bool IsRewarded { get; private set; }

        public bool IsLoaded
        {
            get { return rewardBasedVideo != null && rewardBasedVideo.IsLoaded(); }
        }

        /// <summary>
        /// Times the current load; Elapsed is read after the stopwatch is stopped in a load
        /// callback or when a load is superseded.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        [Injection]
        private AdMobModule adMobModule;

        private global::GoogleMobileAds.Api.RewardBasedVideoAd rewardBasedVideo;

        protected override bool OnSetup()
        {
            // If EntitySystem.Get finds an existing instance, setup fails, so only one entity
            // subscribes to the shared SDK events.
            if (EntitySystem.Get<RewardBasedVideoAd>() != null)
            {
                UnityEngine.Debug.LogError("Another RewardBasedVideoAd instance already exists.");
                return false;
            }

            UnitId = null;
            IsLoadingRewardBasedVideo = false;
            IsRewarded = false;

            rewardBasedVideo = global::GoogleMobileAds.Api.RewardBasedVideoAd.Instance;
            rewardBasedVideo.OnAdLoaded += OnRewardBasedVideoLoaded;
            rewardBasedVideo.OnAdFailedToLoad += OnRewardBasedVideoFailedToLoad;
            rewardBasedVideo.OnAdOpening += OnRewardBasedVideoOpening;
            rewardBasedVideo.OnAdRewarded += OnRewardBasedVideoRewarded;
            rewardBasedVideo.OnAdClosed += OnRewardBasedVideoClosed;
            return true;
        }

        protected override void OnCleanup()
        {
            // Only the handlers are detached; the shared Instance itself is left alive.
            if (rewardBasedVideo != null)
            {
                rewardBasedVideo.OnAdLoaded -= OnRewardBasedVideoLoaded;
                rewardBasedVideo.OnAdFailedToLoad -= OnRewardBasedVideoFailedToLoad;
                rewardBasedVideo.OnAdOpening -= OnRewardBasedVideoOpening;
                rewardBasedVideo.OnAdRewarded -= OnRewardBasedVideoRewarded;
                rewardBasedVideo.OnAdClosed -= OnRewardBasedVideoClosed;
                rewardBasedVideo = null;
            }
        }

        private void OnRewardBasedVideoLoaded(object sender, EventArgs e)
        {
            stopwatch.Stop();
            IsLoadingRewardBasedVideo = false;
            new LoadFinished {UnitId = UnitId, Success = true, Elapsed = stopwatch.Elapsed}.EnqueueDispatch();
        }

        private void OnRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            stopwatch.Stop();
            IsLoadingRewardBasedVideo = false;
            new LoadFinished
            {
                UnitId = UnitId, Success = false, Message = e.Message, Elapsed = stopwatch.Elapsed
            }.EnqueueDispatch();
        }

        private void OnRewardBasedVideoOpening(object sender, EventArgs e)
        {
            new VideoOpening().EnqueueDispatch();
        }

        private void OnRewardBasedVideoRewarded(object sender, Reward e)
        {
            new VideoFinished {Rewarded = true, Reward = e}.EnqueueDispatch();
            // Set after the dispatch so that OnRewardBasedVideoClosed can tell whether a rewarded
            // VideoFinished was already sent.
            IsRewarded = true;
        }

        private void OnRewardBasedVideoClosed(object sender, EventArgs e)
        {
            // Without a reward event, closing still produces a VideoFinished with Rewarded false,
            // so each close reports a finish before VideoClosed.
            if (!IsRewarded)
            {
                new VideoFinished {Rewarded = false}.EnqueueDispatch();
            }
            new VideoClosed().EnqueueDispatch();
        }

        /// <summary>
        /// There is no used flag here, unlike InterstitialAd. The same unit id returns true without
        /// reloading whenever a load is pending or IsLoaded reports true.
        /// </summary>
        public bool RequestVideo(string unitId)
        {
            if (UnitId == unitId)
            {
                if (IsLoadingRewardBasedVideo || IsLoaded)
                {
                    return true;
                }
            }

            if (IsLoadingRewardBasedVideo)
            {
                // The superseded load is reported as failed, with its own UnitId and elapsed time,
                // before both are overwritten below.
                stopwatch.Stop();
                new LoadFinished
                {
                    UnitId = UnitId, Success = false, Message = "Canceled to load another ad.",
                    Elapsed = stopwatch.Elapsed
                }.EnqueueDispatch();
            }

            UnitId = unitId;
            IsLoadingRewardBasedVideo = true;
            IsRewarded = false;
            AdRequest request = adMobModule.BuildRequest();
            rewardBasedVideo.LoadAd(request, unitId);
            stopwatch.Reset();
            // The stopwatch restarts after LoadAd is issued, so Elapsed measures from here to the
            // load callback.
            stopwatch.Start();
            return true;
        }

        public bool ShowVideo()
        {
            // rewardBasedVideo is null before OnSetup and after OnCleanup.
            if (rewardBasedVideo == null)
            {
                UnityEngine.Debug.LogError("Reward based video is null");
                return false;
            }
            if (!rewardBasedVideo.IsLoaded())
            {
                UnityEngine.Debug.Log("Reward based video is not ready yet");
                return false;
            }

            rewardBasedVideo.Show();
            return true;
        }
    }
}

/*
 * Renders one row of the butterfly collecting event ranking list: rank badge or number, score,
 * name, avatar and reward icons for a RankingInfo, placed at a vertical slot taken from its order.
 * OnSetup fills everything once. The Ranking.Changed handler later swaps in new info and pulses
 * whichever text changed, and the image-download handler replaces the placeholder avatar once a
 * matching picture arrives. Animate slides the row to a new slot and broadcasts a shared Moved
 * message each frame when Receiver is set; RefreshRankImage is shared by setup and updates to
 * toggle badge and reward visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using static Melvezo.ToyModule;
using MT.Model;

namespace MT
{
    public class ButterflyCollectingEventRankingItem : ResettableEntity<ButterflyCollectingEventRankingDialog, RankingInfo>
	{
		#region Message
		public class Moved : MessageBase
		{
			/// <summary>
			/// The row that is moving; it is reassigned on the single shared instance before each
			/// dispatch.
			/// </summary>
			public ButterflyCollectingEventRankingItem Item;
		}
		#endregion	/* Message */

		#region Serialized Field
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Background")]
		private Image backgroundImage;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "PlayerBackground")]
		private Image playerBackgroundImage;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/UserName")]
		private Text userNameText;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/RankText")]
		private Text rankText;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/CountText")]
		private Text countText;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Reward")]
		private RectTransform rewardTr;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/PlayerIcon")]
		private RectTransform playerIconTr;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/UserIcon")]
		private RectTransform userIconTr;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/FriendIcon")]
		private RectTransform snsIconTr;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/FriendIcon/Image")]
		private Image snsImage;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Rank/Rank_1")]
		private Image rank1Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Rank/Rank_2")]
		private Image rank2Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Rank/Rank_3")]
		private Image rank3Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Rank/Rank_normal")]
		private Image rankNoramlImage;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Rank/Rank_player")]
		private Image rankPlayerImage;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Reward/Reward1")]
		private Image reward1Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Reward/Reward2")]
		private Image reward2Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Reward/Reward3")]
		private Image reward3Image;
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", ChildPath = "Contents/Reward/Reward_normal")]
		private Image rewardNoramlImage;
		#endregion	/* Serialized Field */

		// Dependency
		[Injection] private ButterflyCollectingEventModule eventModule;
		[Injection] private MailModule mailModule;
		[Injection] private SnsImageDownloader snsImageDownloader;

		#region Property
		[PrefabPool("UI/ButterflyCollectingEventRankingItem", "UIRoot", RegisterDispatcher = true)]
		public RectTransform Tr { get; protected set; }
		/// <summary>
		/// Only checked for null: when set, each animation frame dispatches Moved.
		/// </summary>
		public object Receiver { get; set; }
		/// <summary>
		/// Read by OnSetup and RefreshRankImage, so it must be set before setup to pick the player
		/// background, badge, name and avatar rules.
		/// </summary>
		public bool IsPlayer { get; set; }
		public ButterflyCollectingEventRankingDialog ParentDialog { get; protected set; }
		public RankingInfo Info { get; protected set; }
		/// <summary>
		/// True while a slide started by Animate is still running.
		/// </summary>
		public bool IsAnimating { get { return this.animationChore != null && this.animationChore.IsExecuting; } }
		/// <summary>
		/// Slot index; Animate sets it to the target at once, so during a slide it can lead the
		/// visible Position.
		/// </summary>
		public int Order { get; private set; }
		/// <summary>
		/// Current y offset; rows sit at negative multiples of their own height.
		/// </summary>
		public float Position { get { return this.Tr.anchoredPosition.y; } }
		public Sprite AnonymousSprite
		{
			get
			{
				// Loaded on first use and kept for later calls on this row.
				if (this.anonymousSprite == null)
				{
					this.anonymousSprite = Resources.Load<Sprite>("UI/Icons/facebook_anonymous");
				}

				return this.anonymousSprite;
			}
		}
		#endregion	/* Property */
  
		#region Override
		protected override bool OnSetup(ButterflyCollectingEventRankingDialog parentDialog, RankingInfo info)
		{
			this.ParentDialog = parentDialog;
			this.Info = info;

			// 위치 설정
			this.Tr.SetParent(parentDialog.ListTr);
			this.Tr.SetActive(true);
			this.Tr.localScale = Vector3.one;
			// A zero width delta makes the row's width follow its anchors inside the list.
			this.Tr.sizeDelta = this.Tr.sizeDelta.OverrideX(0);
			// Rows stack downward by their own height: Order 2 with a 100-unit row gives y = -200.
			this.Tr.anchoredPosition = new Vector2(0, info.Order * -this.Tr.rect.size.y);
			this.Order = info.Order;

			// 데이터 적용
			TextExForLocalize.SetText(this.rankText, info.Rank.ToString());
			TextExForLocalize.SetText(this.countText, info.Score.ToString());
			// Clears any scale left by an earlier pulse animation.
			this.rankText.transform.localScale = Vector3.one;
			this.countText.transform.localScale = Vector3.one;

			// The player gets a downloaded avatar only with a linked ToyUser and otherwise a fixed
			// player icon; other rows show the downloaded avatar for friends and a generated icon
			// for everyone else.
			var hasIcon = this.IsPlayer && this.mailModule.ToyUser != null;
			this.playerIconTr.SetActive(this.IsPlayer && !hasIcon);
			this.userIconTr.SetActive(!this.IsPlayer && !this.Info.IsFriend);
			this.snsIconTr.SetActive(hasIcon || this.Info.IsFriend);
			if (hasIcon || this.Info.IsFriend)
			{
				var userInfo = hasIcon ? this.mailModule.ToyUser : this.mailModule.FindToyFriendByNpsn(this.Info.Id);
				Texture2D cachedTexture = null;
				if (userInfo != null)
				{
					cachedTexture = this.snsImageDownloader.Find(SnsImageDownloader.SnsType.Facebook, userInfo.SubId);
				}
				// A cached texture is wrapped in a sprite covering the whole image; without one,
				// the anonymous picture stays until the ImageDownloaded handler supplies the real
				// one.
				this.snsImage.sprite = cachedTexture == null ? AnonymousSprite : Sprite.Create(cachedTexture, new Rect(0, 0, cachedTexture.width, cachedTexture.height), Vector2.zero);
			}
			else
			{
				// Picks a stable generic icon from the name: seed 12 plus each character code,
				// modulo the child count. For "AB" with 4 children, 12+65+66 = 143 and 143 % 4 =
				// 3, so child 3 is shown. userIconTr needs at least one child for the modulus.
				var sum = 12;
				foreach (var each in info.DisplayName)
				{
					sum += each;
				}
				sum %= this.userIconTr.childCount;

				for (var i = 0; i < this.userIconTr.childCount; ++i)
				{
					this.userIconTr.GetChild(i).SetActive(i == sum);
				}
			}

			if (this.IsPlayer)
			{
				// A player without a linked ToyUser is labeled with the localized generic player
				// name.
				TextExForLocalize.SetText(this.userNameText, hasIcon ? this.mailModule.ToyUser.Name : I18N.GetText("desc_butterflyCollectionPlayer_2"));
			}
			else
			{
				TextExForLocalize.SetText(this.userNameText, info.DisplayName);
			}
			this.backgroundImage.SetActive(!this.IsPlayer);
			this.playerBackgroundImage.SetActive(this.IsPlayer);
			this.RefreshRankImage();

			return true;
		}
		protected override void OnCleanup()
		{
		}
		#endregion /* Override */

		#region Handler
		[Handler]
		private System.Collections.IEnumerator Handler(Ranking.Changed msg)
		{
			if (msg.Ranking is ButterflyCollectingEventRanking)
			{
				// For event rankings, an update aimed at another row is ignored. Changes from
				// other ranking types are ignored as well.
				if (msg.Info.Id != this.Info.Id)
				{
					yield break;
				}
			}
			else
			{
				yield break;
			}
			// Both flags are taken before Info is replaced, so only the texts whose values changed
			// will pulse.
			var rankChanged = this.Info.Rank != msg.Info.Rank;
			var countChanged = this.Info.Score != msg.Info.Score;
			this.Info = msg.Info;
			yield return WaitFor.Seconds(0.1f);

			TextExForLocalize.SetText(this.rankText, this.Info.Rank.ToString());
			TextExForLocalize.SetText(this.countText, this.Info.Score.ToString());
			this.RefreshRankImage();

			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				// PingPong over 0..0.5, doubled, makes t rise from 0 to 1 over the first half of
				// the 0.3 s and fall back; BackOut lets the scale overshoot slightly past 1.3 near
				// the peak.
				var t = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2);
				if (rankChanged)
				{
					this.rankText.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, t);
				}
				if (countChanged)
				{
					this.countText.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, t);
				}

				yield return WaitFor.Update();
			}

			// The last frame may stop short of t = 0, so both texts are snapped back to normal
			// scale.
			this.rankText.transform.localScale = Vector3.one;
			this.countText.transform.localScale = Vector3.one;
		}

		[Handler("./Reward")]
		private void Handler(InputAssistant.PointerClicked msg)
		{
			// No reward data for this rank means no bubble is shown.
			var rewardData = this.eventModule.GetRewardData(this.Info.Rank);
			if (rewardData == null)
			{
				return;
			}

			RewardBubble.Show(new RewardBubble.Option()
			{
				RewardItems = rewardData.ServerItems,
				Style = RewardBubble.Style.Side,
				TipDir = RewardBubble.TipDir.Left,
				Position = this.rewardTr.position + new Vector3(0.015f, 0.015f),
				Scale = 0.777f,
			});
		}

		[Handler]
		private void Handler(SnsImageDownloader.ImageDownloaded msg)
		{
			// Same avatar rules as OnSetup; a download is applied only if its SnsId matches this
			// row's user, and a null texture keeps the current sprite.
			var hasIcon = this.IsPlayer && this.mailModule.ToyUser != null;
			if (hasIcon || this.Info.IsFriend)
			{
				var userInfo = hasIcon ? this.mailModule.ToyUser : this.mailModule.FindToyFriendByNpsn(this.Info.Id);
				if (userInfo == null || msg.Info.SnsId != userInfo.SubId)
				{
					return;
				}
				var texture = msg.Texture;
				if (texture != null)
				{
					this.snsImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
				}
			}
		}
		#endregion	/* Handler */

		#region Public
		public void Animate(int targetOrder, float interval)
		{
			// Stops any running slide first so two coroutines don't fight over the position.
			Smart.Cleanup(ref this.animationChore);
			this.animationChore = Chore.Execute(this.AnimationChore, targetOrder, interval);

			this.Order = targetOrder;
		}
		#endregion 	/* Public */

		#region Private
		/// <summary>
		/// One message instance is reused by every row; its Item is overwritten before each
		/// dispatch.
		/// </summary>
		private static Moved movedMsg = new Moved();

		[Managed] private Chore animationChore;
		private Sprite anonymousSprite;

		private System.Collections.IEnumerator AnimationChore(int targetOrder, float interval)
		{
			// Starting from the current position lets an interrupted slide continue from where it
			// stopped instead of jumping.
			Vector2 from = this.Tr.anchoredPosition;
			Vector2 to = new Vector2(0, targetOrder * -this.Tr.rect.size.y);

			var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				// Waiting before applying means the first visible movement comes one frame after
				// Animate is called.
				yield return WaitFor.Update();

				var t = Easing.CircInOut(tracker.IntervalRate01);
				this.Tr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);

				if (this.Receiver != null)
				{
					movedMsg.Item = this;
					movedMsg.Dispatch();
				}
			}
		}

		private void RefreshRankImage()
		{
			// Ranks 1 to 3 use medal images and hide the number; higher ranks show the number over
			// a player or normal badge.
			this.rank1Image.SetActive(this.Info.Rank == 1);
			this.rank2Image.SetActive(this.Info.Rank == 2);
			this.rank3Image.SetActive(this.Info.Rank == 3);
			this.rankPlayerImage.SetActive(this.IsPlayer && this.Info.Rank > 3);
			this.rankNoramlImage.SetActive(!this.IsPlayer && this.Info.Rank > 3);
			this.rankText.SetActive(this.Info.Rank > 3);

			// Reward icons appear only for ranks up to 10, with dedicated icons for the top three.
			this.rewardTr.SetActive(this.Info.Rank <= 10);
			this.reward1Image.SetActive(this.Info.Rank == 1);
			this.reward2Image.SetActive(this.Info.Rank == 2);
			this.reward3Image.SetActive(this.Info.Rank == 3);
			this.rewardNoramlImage.SetActive(this.Info.Rank > 3);
		}
		#endregion	/* Private */
	}
}

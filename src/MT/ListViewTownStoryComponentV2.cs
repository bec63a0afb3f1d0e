/*
 * Binds one story list row to its description and shows one of three layouts: a quest card, an ad
 * card or a completed card. SetData routes to the ad, complete or quest setup. Each setup turns on
 * its layout and copies that layout's size onto the row's own RectTransform, so the list sizes the
 * row to what is shown. The quest setup also picks the quest-type icon and badge and sets the
 * client portrait. It then starts a coroutine that fetches up to two reward thumbnails from the
 * quest's first clear cutscene.
 */
namespace MT
{
    using Melvezo;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using MT.Common;
    using MT.Model;
    using UIWidgets;
    using UnityEngine;
    using UnityEngine.UI;

    public class ListViewTownStoryComponentV2 : ListViewItem, IViewData<ListViewTownStoryDescriptionV2>
    {
        const string CLIENT_IMAGE_PATH = "UI/Icons/";
        const string CLIENT_IMAGE_PREFIX = "todo_thumb_";
        /// <summary>
        /// Tutorial key: while it is not recorded as cleared, the ad layout shows an arrow.
        /// </summary>
        const string STORY_AD = "STORY_AD";
        
        [SerializeField]
        public RectTransform QuestLayout;
        [SerializeField]
        public RectTransform AdLayout;
        [SerializeField]
        public RectTransform CompleteLayout;
        [SerializeField]
        public string QuestId;
        [SerializeField]
        public Text Text;
        [SerializeField]
        public Text StarCost;
        [SerializeField]
        public Button StartButton;
        [SerializeField]
        public Image CheckImage;
        [SerializeField]
        public RectTransform Icon;
        [SerializeField]
        public RectTransform Badge;
        [SerializeField]
        public RectTransform RewardBg1;
        [SerializeField]
        public RectTransform RewardBg2;
        [SerializeField]
        public Image ClientImage;
        
        /// <summary>
        /// Running reward-thumbnail coroutine. It is cleaned up before each quest bind so that an
        /// earlier fetch cannot add images to a row that now shows other data.
        /// </summary>
        [Managed]
        private Chore thumbnailChore;
        
        /// <summary>
        /// Pooled arrow spawned under the ad layout, or null when none is shown. The null check in
        /// SetAdComponent uses this to keep a rebind from stacking a second arrow.
        /// </summary>
        GameObject tutorialArrow;

        /// <summary>
        /// Null data still leaves a usable row: texts are emptied and the quest layout is shown at
        /// its size. The ad flag is checked before the complete flag, so an item with both set
        /// shows the ad layout.
        /// </summary>
        public void SetData(ListViewTownStoryDescriptionV2 item)
        {
            if (item == null)
            {
                QuestId = string.Empty;
                TextExForLocalize.SetText(Text, string.Empty);
                TextExForLocalize.SetText(StarCost, string.Empty);
                QuestLayout.SetActive(true);
                AdLayout.SetActive(false);
                CompleteLayout.SetActive(false);

                RectTransform.sizeDelta = QuestLayout.sizeDelta;
                return;
            }

            if (item.IsAdItem)
            {
                SetAdComponent(item);
                return;
            }
            
            if (item.IsCompleteItem)
            {
                SetCompleteComponent(item);
                return;
            }
            
            SetQuestComponent(item);
        }

        /// <summary>
        /// Plays the animator state of the first active layout, checked in the order quest, ad,
        /// complete. The state name equals the layout's name. With no layout active it falls back
        /// to the quest layout.
        /// </summary>
        public void PlayShakeAnimation()
        {
            Animator animator;
            string triggerName;
            if (QuestLayout.GetActiveSelf())
            {
                animator = QuestLayout.GetComponent<Animator>();
                triggerName = "QuestLayout";
            }
            else if (AdLayout.GetActiveSelf())
            {
                animator = AdLayout.GetComponent<Animator>();
                triggerName = "AdLayout";
            }
            else if (CompleteLayout.GetActiveSelf())
            {
                animator = CompleteLayout.GetComponent<Animator>();
                triggerName = "CompleteLayout";
            }
            else
            {
                animator = QuestLayout.GetComponent<Animator>();
                triggerName = "QuestLayout";
            }
            animator.Play(triggerName);
        }
        
        /// <summary>
        /// Returns the arrow to the pool and records the tutorial as cleared, so later
        /// SetAdComponent calls do not spawn it again. The tutorial is recorded even when no arrow
        /// exists.
        /// </summary>
        public void ClearAdTutorial()
        {
            if (tutorialArrow)
            {
                PrefabPool.Despawn(tutorialArrow, true);
                tutorialArrow = null;
            }
            Tutorial.AddCleared(STORY_AD);
        }

        void SetAdComponent(ListViewTownStoryDescriptionV2 item)
        {
            QuestLayout.SetActive(false);
            AdLayout.SetActive(true);
            CompleteLayout.SetActive(false);

            RectTransform.sizeDelta = AdLayout.sizeDelta;
            
            if (!Tutorial.IsCleared(STORY_AD) && tutorialArrow == null)
            {
                var anchor = AdLayout.FindChildByPath<RectTransform>("ArrowAnchor");
                tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", anchor, "Arrow", false);
                tutorialArrow.SetActive(true);
                tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0, 0);
                // Rotation is reset before the 90-degree turn about the z axis, because Rotate is
                // relative and a pooled arrow may keep its earlier rotation.
                tutorialArrow.transform.localRotation = Quaternion.identity;
                tutorialArrow.transform.Rotate(Vector3.forward, 90);
            }
        }
        
        void SetCompleteComponent(ListViewTownStoryDescriptionV2 item)
        {
            QuestLayout.SetActive(false);
            AdLayout.SetActive(false);
            CompleteLayout.SetActive(true);

            RectTransform.sizeDelta = CompleteLayout.sizeDelta;
        }

        void SetQuestComponent(ListViewTownStoryDescriptionV2 item)
        {
            QuestId = item.QuestId;
            TextExForLocalize.SetText(Text, item.Name);
            TextExForLocalize.SetText(StarCost, item.StarCost.ToString());
            // The list's check animation shows this mark. It is hidden here so a reused row does
            // not keep it.
            CheckImage.transform.SetActive(false);
            QuestLayout.SetActive(true);
            AdLayout.SetActive(false);
            CompleteLayout.SetActive(false);
            
            // Only the child whose name equals the quest type's enum name stays active, so
            // QuestType.Main shows the child named "Main". The badge follows the same rule.
            foreach (Transform childTr in Icon.transform)
            {
                childTr.SetActive(childTr.name == item.QuestType.ToString());
            }
            
            foreach (Transform childTr in Badge.transform)
            {
                childTr.SetActive(childTr.name == item.QuestType.ToString());
            }
            
            // Only Main and Costume quests show reward thumbnails. In both cases the previous
            // coroutine is cleaned up first, or an older fetch could still add images after this
            // rebind.
            if (item.QuestType == StoryQuestDB.QuestType.Main || item.QuestType == StoryQuestDB.QuestType.Costume)
            {
                Smart.Cleanup(ref thumbnailChore);
                thumbnailChore = Chore.Execute(AddRewardImage(QuestId));
            }
            else
            {
                Smart.Cleanup(ref thumbnailChore);
                RemoveRewardImage();
            }

            SetClientImage(item.ClientId);
            
            RectTransform.sizeDelta = QuestLayout.sizeDelta;
        }

        /// <summary>
        /// Follows the quest id to its first clear cutscene, loads that cutscene file and collects
        /// costume items from the first reward action in it. Any missing link along the way ends
        /// the coroutine with both reward slots empty.
        /// </summary>
        IEnumerator AddRewardImage(string questId)
        {
            RemoveRewardImage();
            
            if (!GameDB.QuestTable.IdMap.ContainsKey(questId))
                yield break;
            
            var questData = GameDB.QuestTable.IdMap[questId];
            if (questData.ClearCutscene.Count == 0)
                yield break;

            var firstCutsceneId = questData.ClearCutscene[0];
            if (!GameDB.TownCutsceneTable.Contains(firstCutsceneId))
                yield break;
                
            var cutsceneData = new TownCutsceneData();
            if (!cutsceneData.LoadFromName(GameDB.TownCutsceneTable[firstCutsceneId].File))
                yield break;

            var rewardItems = new List<CostumeItem>();
            var actionList = cutsceneData.GetActionList();
            foreach (var action in actionList)
            {
                if (!(action is TownCutsceneRewardAction))
                    continue;

                var rewardAction = action as TownCutsceneRewardAction;
                if (rewardAction.RewardInfo.Type == RewardType.Cloth)
                {
                    var clothReward = (ClothRewardInfo)rewardAction.RewardInfo;
                    rewardItems.AddRange(clothReward.GetRewardItems());
                }
                else if (rewardAction.RewardInfo.Type == RewardType.Cosmetic)
                {
                    var cosmeticReward = (CosmeticRewardInfo)rewardAction.RewardInfo;
                    rewardItems.AddRange(cosmeticReward.GetRewardItems());
                }

                // The loop stops at the first reward action of any type. A reward that is neither
                // cloth nor cosmetic leaves the list empty.
                break;
            }

            // Fewer than two items shows nothing. With more than two, only the first two are
            // shown, one in each reward background.
            if (rewardItems.Count < 2)
                yield break;
            
            for(var i = 0; i < 2; ++i)
            {
                var req = new CostumeThumbnailModule.ThumbnailRequest { Item = rewardItems[i] };
                // Waits for the thumbnail module's reply, then reads the sprite from the request.
                yield return WaitFor.Reply(req);
                    
                var parent = (i == 0) ? RewardBg1.gameObject : RewardBg2.gameObject;
                var obj = parent.AddChild("rewardImage");
                var tr = obj.GetOrAddComponent<RectTransform>();
                tr.anchorMin = Vector2.zero;
                tr.anchorMax = Vector2.one;
                // The image stretches over its background, reaches 12 units past each edge, and is
                // then shifted to x = -5.
                tr.offsetMin = new Vector2(-12.0f, -12.0f);
                tr.offsetMax = new Vector2(12.0f, 12.0f);
                tr.anchoredPosition = tr.anchoredPosition.OverrideX(-5.0f);
                var image = obj.AddComponent<Image>();
                image.sprite = req.Sprite;
                image.preserveAspect = true;
            }
        }

        void RemoveRewardImage()
        {
            RewardBg1.ClearChildren();
            RewardBg2.ClearChildren();
        }

        /// <summary>
        /// Hides the portrait for an empty or unknown client id. Customizable characters take their
        /// wardrobe thumbnail, and others load a sprite from Resources. Each branch sets the rect
        /// offsets itself, since a reused row may still carry the other branch's values.
        /// </summary>
        void SetClientImage(string clientId)
        {
            if (clientId.IsNullOrEmpty() || !GameDB.CharacterTable.IdMap.ContainsKey(clientId))
            {
                ClientImage.transform.SetActive(false);
                return;
            }
            
            ClientImage.transform.SetActive(true);
            var characterData = GameDB.CharacterTable[clientId];
            if (characterData.Specialty.HasFlag(CharacterSpecialty.Customizable))
            {
                if (WardrobeCanvasController.CharacterThumbnails.ContainsKey(clientId))
                {
                    ClientImage.sprite = WardrobeCanvasController.CharacterThumbnails[clientId];
                    var rt = ClientImage.transform.RectTransform();
                    // The wardrobe thumbnail is enlarged by 7 units on each side and lowered by 2
                    // units.
                    rt.offsetMin = new Vector2(-7.0f, -7.0f);
                    rt.offsetMax = new Vector2(7.0f, 7.0f);
                    rt.anchoredPosition = rt.anchoredPosition.OverrideY(-2.0f);
                }
                else
                {
                    Debug.LogWarning("의뢰인 캐릭터 썸네일 RT 이미지를 찾을 수 없습니다. clientId=" + clientId);
                    ClientImage.transform.SetActive(false);
                }
            }
            else
            {
                var clientImagePath = CLIENT_IMAGE_PATH + CLIENT_IMAGE_PREFIX + clientId;
                var clientImageResource = Resources.Load<Sprite>(clientImagePath);
                if (clientImageResource != null)
                {
                    ClientImage.sprite = clientImageResource;
                    var rt = ClientImage.transform.RectTransform();
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;
                    rt.anchoredPosition = Vector2.zero;
                }
                else
                {
                    Debug.LogWarning("의뢰인 캐릭터 썸네일 이미지를 찾을 수 없습니다. clientId=" + clientId);
                    ClientImage.transform.SetActive(false);
                }
            }
        }
    }
}

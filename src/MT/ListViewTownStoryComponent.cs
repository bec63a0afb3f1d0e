/*
 * Binds one town story row, showing either a quest panel with icon, name and star cost or an ad
 * panel.
 */
using MT.Common;
using MT.Localize;
using MT.Model;
using MT.View;
using MT.View.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
    public class ListViewTownStoryComponent : ListViewItem, IViewData<ListViewTownStoryDescription>
    {
        [SerializeField] public RectTransform QuestLayout;
        [SerializeField] public RectTransform AdLayout;
        [SerializeField] public string QuestId;
        [SerializeField] public Image Icon;
        [SerializeField] public Text Text;
        [SerializeField] public Text StarCost;
        [SerializeField] public Button StartButton;
        [SerializeField] public GameObject Progress;
        [SerializeField] public Image Stamp;
        /// <summary>
        /// Builds a new one-element array holding only Text on each read.
        /// </summary>
        public override Graphic[] GraphicsForeground { get { return new List<Graphic> { Text }.ToArray(); } }

        public void SetData(ListViewTownStoryDescription item)
        {
            // A null item clears the quest fields and shows an empty quest panel.
            if (null == item)
            {
                QuestId = string.Empty;
                Icon.sprite = (null);
                Text.SetText(string.Empty);
                StarCost.SetText(string.Empty);

                Progress.SetActive(false);
                QuestLayout.SetActive(true);
                AdLayout.SetActive(false);
            }
            else if (item.IsAdItem)
            {
                // Ad rows only swap panels; the quest fields keep their earlier values.
                QuestLayout.SetActive(false);
                AdLayout.SetActive(true);
            }
            else
            {
                QuestLayout.SetActive(true);
                AdLayout.SetActive(false);
                QuestId = item.QuestId;
                Icon.sprite = item.Icon;
                Text.SetText(item.Name);
                StarCost.SetText(item.StarCost.ToString());

                Progress.SetActive(false);
            }
            // An icon without a sprite is made fully transparent, so an empty row shows no blank
            // image.
            Icon.color = (Icon.sprite == null) ? Color.clear : Color.white;
        }

        public void SetStartButtonStatus(bool status)
        {
            // Changes only interactable; the button stays visible.
            StartButton.interactable = status;
        }
    }

}

using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The town BGM player on UIRoot/BGMPlayerCanvas: shows the song that plays and whether the
    /// playlist goes on by itself; its close button or the back key closes it.
    /// </summary>
    public class BGMPlayerCanvasController : Module
    {
        [SceneObject("UIRoot/BGMPlayerCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/BGMPlayerCanvas/SongText")]
        private Text songText;
        [SceneObject("UIRoot/BGMPlayerCanvas/AutoPlayToggle")]
        private Toggle autoPlayToggle;

        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);
        }

        public void Open()
        {
            var clip = SoundModule.GetCurrentPlaylistClip();
            songText.text = clip != null ? clip.name : string.Empty;
            autoPlayToggle.isOn = SoundModule.GetCurrentPlaylistAutoAdvance();
            canvasTr.SetActive(true);
        }

        [Handler("BGMPlayerCanvas/AutoPlayToggle")]
        private void Handler(InputAssistant.BoolValueChanged msg)
        {
            SoundModule.SetCurrentPlaylistAutoAdvance(msg.Value);
        }

        [Handler("BGMPlayerCanvas/CloseButton")]
        private void Handler(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            canvasTr.SetActive(false);
        }

        [Handler]
        private void Handler(BackKeyModule.CloseBGMPlayerCall msg)
        {
            canvasTr.SetActive(false);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Shows one of two sprites on its image: EnabledSprite while enabled, DisabledSprite while not.
    /// </summary>
    public class ImageSelector : MonoBehaviour
    {
        public Sprite EnabledSprite;
        public Sprite DisabledSprite;

        void OnEnable()
        {
            Select(EnabledSprite);
        }

        void OnDisable()
        {
            Select(DisabledSprite);
        }

        private void Select(Sprite sprite)
        {
            var image = GetComponent<Image>();
            if (image != null && sprite != null)
                image.sprite = sprite;
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Draws its graphic with the effect material (shine, lock tint…) while enabled, and with the
    /// plain one while disabled.
    /// </summary>
    public class UIEffect : MonoBehaviour
    {
        public Material EffectMaterial;

        private Graphic graphic;
        private Material plainMaterial;

        void Awake()
        {
            graphic = GetComponent<Graphic>();
            if (graphic != null)
                plainMaterial = graphic.material;
        }

        void OnEnable()
        {
            if (graphic != null && EffectMaterial != null)
                graphic.material = EffectMaterial;
        }

        void OnDisable()
        {
            if (graphic != null)
                graphic.material = plainMaterial;
        }
    }
}

using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Ties a GameObject to the entity it shows (EntityExtMethod.SetEntityTag/GetEntityTag).
    /// </summary>
    public class TagComponent : MonoBehaviour
    {
        public object Tag;
    }
}

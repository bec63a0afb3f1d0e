using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Holds one child per language, named by its LangCode; shows the current language's child.
    /// </summary>
    public class UILocalizeSelector : MonoBehaviour
    {
        /// <summary>
        /// The current language's child, the only one left active; the first child when the
        /// language has none.
        /// </summary>
        public GameObject GetSelectedGameObject()
        {
            var tr = transform;
            if (tr.childCount == 0)
                return null;
            var selected = tr.Find(I18N.Code.ToString()) ?? tr.GetChild(0);
            for (int i = 0; i < tr.childCount; i++)
                tr.GetChild(i).gameObject.SetActive(tr.GetChild(i) == selected);
            return selected.gameObject;
        }
    }
}

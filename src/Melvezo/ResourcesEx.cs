using UnityEngine;

namespace Melvezo
{
    public static class ResourcesEx
    {
        /// <summary>
        /// The text asset's text, or defaultValue when there is none. A project path
        /// ("Assets/.../Resources/Town/Data.json") is read as its Resources path ("Town/Data").
        /// </summary>
        public static string LoadText(string path, string defaultValue = null)
        {
            int index = path.LastIndexOf("/Resources/", System.StringComparison.Ordinal);
            if (index >= 0) path = System.IO.Path.ChangeExtension(path.Substring(index + "/Resources/".Length), null);
            var asset = Resources.Load<TextAsset>(path);
            return asset != null ? asset.text : defaultValue;
        }

        /// <summary>
        /// A copy of the asset at path, or null when there is none.
        /// </summary>
        public static T Instantiate<T>(string path) where T : Object
        {
            var source = Resources.Load<T>(path);
            return source != null ? Object.Instantiate(source) : null;
        }
    }
}

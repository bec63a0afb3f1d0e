namespace MT
{
    /// <summary>
    /// A picture popup from a prefab, which can close itself some seconds after it opens.
    /// </summary>
    public class ImagePrefabDialog : PrefabDialog
    {
        public static new ImagePrefabDialog Show(string prefab, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(new ImagePrefabDialog(), prefab, null, options);
        }

        /// <summary>
        /// Closes itself autoClose seconds after it opens.
        /// </summary>
        public static ImagePrefabDialog Show(string prefab, float autoClose)
        {
            return Show(new ImagePrefabDialog(), prefab, null, DialogOptions.AutoClose, autoClose);
        }
    }
}

// Stand-in for UnityEngine.ImageConversion: takes a PNG's size; its pixels stay blank, as art does here.
namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>
        /// False for data that is not a PNG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i]) return false;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return tex.Resize(width, height);
        }
    }
}

namespace MT.Model
{
    /// <summary>
    /// Where a color preset is kept (a project path under a Resources folder) and the shape of its items.
    /// </summary>
    public class ColorPresetInfo
    {
        public string SavePath;
        public int ColorLength;
        public bool UseAlpha;

        public ColorPresetInfo(string savePath, int colorLength, bool useAlpha)
        {
            SavePath = savePath;
            ColorLength = colorLength;
            UseAlpha = useAlpha;
        }
    }
}

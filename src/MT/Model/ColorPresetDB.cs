/*
 * Loads the eight color presets the wardrobe uses, each from a JSON file in the ColorPreset folder
 * named after it with a "Preset.json" suffix. Hair presets carry two colors per item and all the
 * others one. Reload simply runs Load again, replacing every property with a new ColorPreset.
 */
namespace MT.Model
{
    /// <summary>
    /// The wardrobe's color presets, one file each.
    /// </summary>
    public static class ColorPresetDB
    {
        const string PATH = "Assets/MT/Resources/ColorPreset/";

        public static ColorPreset BodyPreset { get; private set; }
        public static ColorPreset HairPreset { get; private set; }
        public static ColorPreset EyebrowPreset { get; private set; }
        public static ColorPreset EyelashesPreset { get; private set; }
        public static ColorPreset EyelashesPresetForMale { get; private set; }
        public static ColorPreset LipsPreset { get; private set; }
        public static ColorPreset LipsPresetForMale { get; private set; }
        public static ColorPreset PupilPreset { get; private set; }

        public static void Load()
        {
            BodyPreset = Create("Body", 1);
            HairPreset = Create("Hair", 2);
            EyebrowPreset = Create("Eyebrow", 1);
            EyelashesPreset = Create("Eyelashes", 1);
            EyelashesPresetForMale = Create("EyelashesForMale", 1);
            LipsPreset = Create("Lips", 1);
            LipsPresetForMale = Create("LipsForMale", 1);
            PupilPreset = Create("Pupil", 1);
        }

        public static void Reload()
        {
            Load();
        }

        static ColorPreset Create(string name, int colorLength)
        {
            // The path joins PATH, the name and the suffix: "Hair" becomes
            // "Assets/MT/Resources/ColorPreset/HairPreset.json", with length 2.
            return new ColorPreset(new ColorPresetInfo(PATH + name + "Preset.json", colorLength, false));
        }
    }
}

/*
 * Names the slots and bones of a character skeleton and builds five cumulative sets of slot names
 * to hide for one-piece outfits. Each set holds the previous one plus more slots, growing from
 * torso and skirt down to the feet. GetIgnoreSlots picks the largest set whose flag a parts
 * specialty carries. The two ApplyIgnoreSlots extensions then replace a skeleton's ignore list
 * with that set. ToHighHeelsBodySet separately maps a body set id to its high-heels counterpart.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    public static class CharacterParts
    {
        /// <summary>
        /// These strings are matched against skeleton slot and bone names as written, including
        /// spaces and parenthesised suffixes such as " (skin)".
        /// </summary>
        public const string ROOT = "root";
        public const string PELVIS = "pelvis";
        public const string PELVIS_CONTROL = "pelvis-control";
        public const string SPINE = "spine";
        public const string CHEST = "chest";
        public const string NECK = "neck";
        public const string HEAD = "head";
        public const string HEAD_CONTROL = "head-control";
        public const string HEAD_SKIN = "head (skin)";
        public const string CHEEK_SKIN = "cheek (skin)";
        public const string CHEEK_HIGHLIGHT = "cheek (high)";
        public const string ARM_UPPER_FRONT = "arm-upper-front";
        public const string ARM_UPPER_FRONT_CONTROL = "arm-upper-front-control";
        public const string ARM_LOWER_FRONT = "arm-lower-front";
        public const string HAND_FRONT = "hand-front";
        public const string ARM_UPPER_REAR = "arm-upper-rear";
        public const string ARM_UPPER_REAR_CONTROL = "arm-upper-rear-control";
        public const string ARM_LOWER_REAR = "arm-lower-rear";
        public const string HAND_REAR = "hand-rear";
        public const string LEG_UPPER_FRONT = "leg-upper-front";
        public const string LEG_UPPER_FRONT_CONTROL = "leg-upper-front-control";
        public const string LEG_LOWER_FRONT = "leg-lower-front";
        public const string FOOT_FRONT = "foot-front";
        public const string FOOT_FRONT_CONTROL = "foot-front-control";
        public const string LEG_UPPER_REAR = "leg-upper-rear";
        public const string LEG_UPPER_REAR_CONTROL = "leg-upper-rear-control";
        public const string LEG_LOWER_REAR = "leg-lower-rear";
        public const string LEG_UPPER_MID_CONTROL = "leg-upper-mid-control";
        public const string FOOT_REAR = "foot-rear";
        public const string FOOT_REAR_CONTROL = "foot-rear-control";
        public const string HAIR_BACK = "hair-back";
        public const string HAIR_REAR = "hair-rear";
        public const string HAIR_MID = "hair-mid";
        public const string HAIR_MID2 = "hair-mid2";
        public const string HAIR_MID3 = "hair-mid3";
        public const string HAIR_FRONT = "hair-front";
        public const string HAIRBANG_FRONT = "hairbang-front";
        public const string HAIRBANG_REAR = "hairbang-rear";
        public const string HAIR_BACK_COLOR2 = "hair-back (color2)";
        public const string HAIR_REAR_COLOR2 = "hair-rear (color2)";
        public const string HAIR_MID_COLOR2 = "hair-mid (color2)";
        public const string HAIR_MID2_COLOR2 = "hair-mid2 (color2)";
        public const string HAIR_MID3_COLOR2 = "hair-mid3 (color2)";
        public const string HAIR_FRONT_COLOR2 = "hair-front (color2)";
        public const string HAIRBANG_FRONT_COLOR2 = "hairbang-front (color2)";
        public const string HAIRBANG_REAR_COLOR2 = "hairbang-rear (color2)";
        public const string CAP = "cap";
        public const string CAP_BACK = "cap-back";
        public const string GLASSES = "glasses";
        public const string EARRING_FRONT = "earring-front";
        public const string EARRING_REAR = "earring-rear";
        public const string EYE_CONTROL = "eye-control";
        public const string EYE = "eye";
        public const string EYEBALL = "eyeball";
        public const string EYELASHES = "eyelashes";
        public const string PUPIL_FRONT = "pupil-front";
        public const string PUPIL_FRONT_COLOR2 = "pupil-front (color2)";
        public const string PUPIL_FRONT_HIGHLIGHT = "pupil-front (high)";
        public const string PUPIL_REAR = "pupil-rear";
        public const string PUPIL_REAR_COLOR2 = "pupil-rear (color2)";
        public const string PUPIL_REAR_HIGHLIGHT = "pupil-rear (high)";
        public const string EYEBROW_FRONT = "eyebrow-front";
        public const string EYEBROW_REAR = "eyebrow-rear";
        public const string EYEBROW_FRONT_CONTROL = "eyebrow-front-control";
        public const string EYEBROW_REAR_CONTROL = "eyebrow-rear-control";
        public const string MOUTH = "mouth";
        public const string MOUTH_CONTROL = "mouth-control";
        public const string LIPS = "lips";
        public const string LIPS_HIGHLIGHT = "lips (high)";
        public const string NOSE = "nose";
        public const string NOSE_SKIN = "nose (skin)";
        public const string NOSE_HIGHLIGHT = "nose (high)";
        public const string NOSE_CONTROL = "nose-control";
        public const string SHADOW = "shadow";
        public const string SKIN = "skin";
        public const string ACCESSORY = "accessory";
        public const string JACKET = "jacket";
        public const string PANTS = "pants";
        public const string CLIPPING = "clipping";

        /// <summary>
        /// Filled once in the static constructor and returned by reference from GetIgnoreSlots, so
        /// every caller shares the same instances.
        /// </summary>
        private static HashSet<string> onePiece1Ignores = new HashSet<string>();
        private static HashSet<string> onePiece2Ignores = new HashSet<string>();
        private static HashSet<string> onePiece3Ignores = new HashSet<string>();
        private static HashSet<string> onePiece4Ignores = new HashSet<string>();
        private static HashSet<string> onePiece5Ignores = new HashSet<string>();

        /// <summary>
        /// The sets must be built in this order, because each AddRange reads the set filled just
        /// before it. Their sizes grow as 5 in set 1 (torso and skirt), 11 in set 2 (skirt pieces),
        /// 17 in set 3 (upper legs), 23 in set 4 (lower legs) and 29 in set 5 (feet).
        /// </summary>
        static CharacterParts()
        {
            // The plain SPINE name sits beside its "(pants)" and "(skin)" variants, so the base
            // slot and the slots sharing its stem are all hidden.
            onePiece1Ignores.Add("spine (pants)");
            onePiece1Ignores.Add("spine (skin)");
            onePiece1Ignores.Add(SPINE);
            onePiece1Ignores.Add("skirt (pants)");
            onePiece1Ignores.Add("spine-back (pants)");


            // Adds six skirt slots on top of set 1.
            onePiece2Ignores.AddRange(onePiece1Ignores);
            onePiece2Ignores.Add("skirt-upper-mid (pants)");
            onePiece2Ignores.Add("skirt-upper-front (pants)");
            onePiece2Ignores.Add("skirt-upper-rear (pants)");
            onePiece2Ignores.Add("skirt-lower-mid (pants)");
            onePiece2Ignores.Add("skirt-lower-front (pants)");
            onePiece2Ignores.Add("skirt-lower-rear (pants)");

            // Adds upper legs: front and rear, each under its plain name and its "(pants)" and
            // "(skin)" variants.
            onePiece3Ignores.AddRange(onePiece2Ignores);
            onePiece3Ignores.Add("leg-upper-front (pants)");
            onePiece3Ignores.Add("leg-upper-front (skin)");
            onePiece3Ignores.Add(LEG_UPPER_FRONT);
            onePiece3Ignores.Add("leg-upper-rear (pants)");
            onePiece3Ignores.Add("leg-upper-rear (skin)");
            onePiece3Ignores.Add(LEG_UPPER_REAR);

            onePiece4Ignores.AddRange(onePiece3Ignores);
            onePiece4Ignores.Add("leg-lower-front (pants)");
            onePiece4Ignores.Add("leg-lower-front (skin)");
            onePiece4Ignores.Add(LEG_LOWER_FRONT);
            onePiece4Ignores.Add("leg-lower-rear (pants)");
            onePiece4Ignores.Add("leg-lower-rear (skin)");
            onePiece4Ignores.Add(LEG_LOWER_REAR);

            // Adds both feet, so this set covers every name from the torso down to the feet.
            onePiece5Ignores.AddRange(onePiece4Ignores);
            onePiece5Ignores.Add(FOOT_REAR);
            onePiece5Ignores.Add("foot-rear (skin)");
            onePiece5Ignores.Add("foot-rear (pants)");
            onePiece5Ignores.Add(FOOT_FRONT);
            onePiece5Ignores.Add("foot-front (skin)");
            onePiece5Ignores.Add("foot-front (pants)");
        }

        /// <summary>
        /// Maps only two body sets: "BodySet-F000" gives "BodySet-F004" and "BodySet-F002" gives
        /// "BodySet-F005". Any other id logs an error and returns null, which callers must handle.
        /// </summary>
        public static string ToHighHeelsBodySet(string from)
        {
            switch (from)
            {
                case "BodySet-F000":
                    return "BodySet-F004";

                case "BodySet-F002":
                    return "BodySet-F005";

                default:
                    Debug.LogError("대응하는 하이힐 바디셋이 없습니다. " + from);
                    return null;
            }
        }

        /// <summary>
        /// Flags are tested from OnePiece5 downward, so when several are set the largest set wins.
        /// For example, a specialty carrying both OnePiece2 and OnePiece4 gets onePiece4Ignores
        /// with 23 names. With no one-piece flag the result is null.
        /// </summary>
        public static HashSet<string> GetIgnoreSlots(PartsSpecialty specialty)
        {
            if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece5))
                return onePiece5Ignores;

            if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece4))
                return onePiece4Ignores;

            if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece3))
                return onePiece3Ignores;

            if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece2))
                return onePiece2Ignores;

            if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece1))
                return onePiece1Ignores;

            return null;
        }

        /// <summary>
        /// Clears the ignore list first, so a specialty without a one-piece flag leaves it empty
        /// instead of keeping slots from a previous outfit. Otherwise the chosen set's names are
        /// added.
        /// </summary>
        public static void ApplyIgnoreSlots(this SkeletonHelper skelHelper, PartsSpecialty specialty)
        {
            skelHelper.IgnoreSlots.Clear();
            var ignoreSlots = GetIgnoreSlots(specialty);
            if (ignoreSlots == null)
                return;

            skelHelper.IgnoreSlots.AddRange(ignoreSlots);
        }

        /// <summary>
        /// Same steps as the SkeletonHelper overload, applied to the SpineSkeleton's own ignore
        /// list.
        /// </summary>
        public static void ApplyIgnoreSlots(this SpineSkeleton skeleton, PartsSpecialty specialty)
        {
            skeleton.IgnoreSlots.Clear();
            var ignoreSlots = GetIgnoreSlots(specialty);
            if (ignoreSlots == null)
                return;

            skeleton.IgnoreSlots.AddRange(ignoreSlots);
        }
    }
}

/*
 * Parses text entries of the form "Type/data" into character color overrides and applies them to a
 * Spine skeleton. CharacterOverride.Parse splits off the type name and hands the rest to that
 * type's ColorOverride<T> parser. That parser turns a comma-separated list into colors and builds
 * the concrete subclass. Each subclass checks its color count and colors a fixed group of
 * CharacterParts slots. The extension methods parse lists of strings and apply a list filtered by
 * type flags.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    public static class CharacterOverrideEx
    {
        /// <summary>
        /// A null list does nothing. Otherwise overrides are applied in list order, each only when
        /// its type is among the flags in filter.
        /// </summary>
        public static void ApplyTo(this List<CharacterOverride> overrides, SpineSkeleton skeleton, OverrideType filter)
        {
            if (overrides == null)
                return;

            foreach (var overide in overrides)
            {
                if (!EnumEx.HasFlag(filter, overide.OverrideType))
                    continue;

                overide.ApplyTo(skeleton);
            }
        }

        /// <summary>
        /// Adds each parse result in order, so several overrides of the same type can coexist.
        /// </summary>
        public static void ParseAndAdd(this List<CharacterOverride> overrides, List<string> strings)
        {
            foreach (var str in strings)
            {
                var overide = CharacterOverride.Parse(str);
                overrides.Add(overide);
            }
        }

        /// <summary>
        /// Failed parses are skipped, and a later string of an already present type replaces the
        /// earlier one, leaving at most one override per type.
        /// </summary>
        public static void ParseAndAdd(this EnumDictionary<OverrideType, CharacterOverride> dic, List<string> strings)
        {
            foreach (var str in strings)
            {
                var overide = CharacterOverride.Parse(str);
                if (overide == null)
                    continue;

                dic.AddOrUpdate(overide.OverrideType, overide);
            }
        }
    }

    public abstract class CharacterOverride
    {
        /// <summary>
        /// For example, " JacketColor/x " is trimmed and split at the first '/' into "JacketColor"
        /// and "x", and "x" goes to the jacket parser. An entry with no '/', nothing after it, or a
        /// type that parses to the enum's default value logs an error and returns null. A parsed
        /// type with no case below throws ArgumentOutOfRangeException.
        /// </summary>
        public static CharacterOverride Parse(string raw)
        {
            raw = raw.Trim();

            var typeIndex = raw.IndexOf('/');
            if (typeIndex < 0)
            {
                Debug.LogError("캐릭터 Override 정보를 파싱할 수 없습니다. " + raw);
                return null;
            }
            else if (raw.Length == typeIndex + 1)
            {
                Debug.LogError("캐릭터 Override의 데이터가 없습니다. " + raw);
                return null;
            }

            var rawType = raw.Substring(0, typeIndex);
            var type = EnumEx.Parse<OverrideType>(rawType, true);
            if (type == default(OverrideType))
            {
                Debug.LogError("캐릭터 Override의 타입을 알 수 없습니다. " + raw);
                return null;
            }

            var rawOverrideData = raw.Substring(typeIndex + 1);
            CharacterOverride overrideInfo = null;
            switch (type)
            {
                case OverrideType.BodyColor:
                    overrideInfo = ColorOverride<BodyColorOverride>.Parse(rawOverrideData);
                    break;

                case OverrideType.JacketColor:
                    overrideInfo = ColorOverride<JacketColorOverride>.Parse(rawOverrideData);
                    break;

                case OverrideType.PantsColor:
                    overrideInfo = ColorOverride<PantsColorOverride>.Parse(rawOverrideData);
                    break;

                case OverrideType.FootColor:
                    overrideInfo = ColorOverride<FootColorOverride>.Parse(rawOverrideData);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // OverrideType has a private setter, so it is set here once the type-specific parser
            // has built the instance; a null from that parser is returned as null.
            if (overrideInfo != null)
                overrideInfo.OverrideType = type;

            return overrideInfo;
        }

        public abstract void ApplyTo(SpineSkeleton skeleton);
        
        public OverrideType OverrideType { get; private set; }
    }

    public abstract partial class ColorOverride<T> : CharacterOverride where T : ColorOverride<T>, new()
    {
        public ReadOnlyList<Color> Colors { get; private set; }

        /// <summary>
        /// Builds a T only when every token parses and at least one color results; a single bad
        /// token makes the whole entry null. The new() constraint is what lets this shared parser
        /// create the concrete subclass.
        /// </summary>
        public static new T Parse(string rawData)
        {
            List<Color> colors;
            if (ParseColors(rawData, out colors) && colors.Count > 0)
            {
                var overrideInfo = new T();
                overrideInfo.Colors = new ReadOnlyList<Color>(colors);

                return overrideInfo;
            }

            return null;
        }

        /// <summary>
        /// Splits on Separator.COMMA_SEPARATORS and stops at the first token ParseColor rejects,
        /// leaving in colors only those parsed before it.
        /// </summary>
        private static bool ParseColors(string rawData, out List<Color> colors)
        {
            var values = rawData.Split(Separator.COMMA_SEPARATORS);
            colors = new List<Color>();

            for (int i = 0; i < values.Length; i++)
            {
                Color color;
                if (!ParseColor(values[i], out color))
                    return false;

                colors.Add(color);
            }

            return true;
        }
    }

    public class BodyColorOverride : ColorOverride<BodyColorOverride>
    {
        /// <summary>
        /// Needs exactly two colors. The first goes through SetColor to each listed body and head
        /// slot, and the second goes through SetColors to the SKIN group. Any other count logs an
        /// error and changes nothing.
        /// </summary>
        public override void ApplyTo(SpineSkeleton skeleton)
        {
            if (Colors.Count != 2)
            {
                Debug.LogError("Colors 카운트 불일치");
                return;
            }

            var white = Colors[0];
            var colvar = Colors[1];

            skeleton.SetColor(CharacterParts.SPINE, white);
            skeleton.SetColor(CharacterParts.CHEST, white);
            skeleton.SetColor(CharacterParts.NECK, white);
            skeleton.SetColor(CharacterParts.ARM_UPPER_FRONT, white);
            skeleton.SetColor(CharacterParts.ARM_LOWER_FRONT, white);
            skeleton.SetColor(CharacterParts.HAND_FRONT, white);
            skeleton.SetColor(CharacterParts.ARM_UPPER_REAR, white);
            skeleton.SetColor(CharacterParts.ARM_LOWER_REAR, white);
            skeleton.SetColor(CharacterParts.HAND_REAR, white);
            skeleton.SetColor(CharacterParts.LEG_UPPER_FRONT, white);
            skeleton.SetColor(CharacterParts.LEG_LOWER_FRONT, white);
            skeleton.SetColor(CharacterParts.FOOT_FRONT, white);
            skeleton.SetColor(CharacterParts.LEG_UPPER_REAR, white);
            skeleton.SetColor(CharacterParts.LEG_LOWER_REAR, white);
            skeleton.SetColor(CharacterParts.FOOT_REAR, white);
            // 머리
            skeleton.SetColor(CharacterParts.HEAD, white);
            skeleton.SetColor(CharacterParts.EYE, white);
            skeleton.SetColor(CharacterParts.NOSE, white);
            skeleton.SetColors(CharacterParts.SKIN, colvar);
        }
    }

    public class JacketColorOverride : ColorOverride<JacketColorOverride>
    {
        /// <summary>
        /// Needs exactly one color, which is applied to the JACKET group.
        /// </summary>
        public override void ApplyTo(SpineSkeleton skeleton)
        {
            if (Colors.Count != 1)
            {
                Debug.LogError("Colors 카운트 불일치");
                return;
            }

            skeleton.SetColors(CharacterParts.JACKET, Colors[0]);
        }
    }

    public class PantsColorOverride : ColorOverride<PantsColorOverride>
    {
        /// <summary>
        /// Targets the PANTS group with "foot-" as the third argument. FootColorOverride passes the
        /// same prefix as the fourth argument instead, and that is the only difference between the
        /// two.
        /// </summary>
        public override void ApplyTo(SpineSkeleton skeleton)
        {
            if (Colors.Count != 1)
            {
                Debug.LogError("Colors 카운트 불일치");
                return;
            }

            skeleton.SetColors(CharacterParts.PANTS, Colors[0], "foot-");
        }
    }

    public class FootColorOverride : ColorOverride<FootColorOverride>
    {
        /// <summary>
        /// Same color-count check as the pants override, with "foot-" moved to the fourth argument
        /// of SetColors.
        /// </summary>
        public override void ApplyTo(SpineSkeleton skeleton)
        {
            if (Colors.Count != 1)
            {
                Debug.LogError("Colors 카운트 불일치");
                return;
            }

            skeleton.SetColors(CharacterParts.PANTS, Colors[0], null, "foot-");
        }
    }
}

/*
 * Wraps a SpineCharacter built on a transform and dresses it from a SpineRow. ApplyRow loads the
 * skeleton for the row's body type, subscribes to animation completion and calls Apply. SetCostume
 * and the Override properties only record choices, which Apply turns into part skins and slot
 * colours. Apply rebuilds appliedParts each time, and IsOverridden and IsIgnoredAnim read that
 * list, so they describe the last Apply. Completed messages go to Receiver until Cleanup
 * unsubscribes and clears it.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A character put together from parts: the skeleton of its body type wears the skins of the
    /// spine row's parts, with the jacket, pants and cosmetic (hair and accessory) replaced by the
    /// overrides and tinted by the colour presets. Changes show after Apply. An entity from Setup
    /// to Cleanup, which removes the object Setup made for it.
    /// </summary>
    public class CompositeSpineCharacter : EntityBase
    {
        /// <summary>
        /// An animation ended; sent to the Receiver.
        /// </summary>
        public class Completed : MessageBase
        {
            public TrackEntry Entry;
        }

        /// <summary>
        /// Face and body parts always taken from the row, in this order, before clothes and
        /// cosmetics; appliedParts and the skin list follow this order.
        /// </summary>
        private static readonly PartKind[] BASE_PARTS =
        {
            PartKind.Head, PartKind.Body, PartKind.Eyebrow, PartKind.Eye, PartKind.Eyelashes, PartKind.Pupil, PartKind.Nose, PartKind.Mouth,
        };

        private SpineCharacter spine;
        private SpineRow row;
        /// <summary>
        /// Kept for the getter; only the renderers present when it is set are changed.
        /// </summary>
        private string layer;
        /// <summary>
        /// True when Setup made the object itself; only then does OnCleanup destroy it.
        /// </summary>
        private bool ownsObject;
        /// <summary>
        /// The parts worn at the last Apply, in the order their skins are applied; the list is
        /// cleared and rebuilt each time.
        /// </summary>
        private readonly List<CharacterPartsRow> appliedParts = new List<CharacterPartsRow>();

        public Transform Tr { get; private set; }
        public object Receiver { get; set; }

        public CostumeItem OverrideJacket { get; set; }
        public CostumeItem OverridePants { get; set; }
        public CostumeItem OverrideCosmetic { get; set; }
        public ColorPresetItem OverrideBodyColor { get; set; }
        public ColorPresetItem OverrideHairColor { get; set; }
        public ColorPresetItem OverrideEyebrowColor { get; set; }
        public ColorPresetItem OverrideEyelashesColor { get; set; }
        public ColorPresetItem OverrideLipsColor { get; set; }
        public ColorPresetItem OverridePupilColor { get; set; }

        /// <summary>
        /// Null until ApplyRow.
        /// </summary>
        public SpineRow.BaseInfo Info => row?.Info;

        /// <summary>
        /// The spine row's own (first) cosmetic.
        /// </summary>
        public CosmeticInfo Cosmetic => row == null || row.Cosmetics.Count == 0 ? null : row.Cosmetics[0];

        public bool FlipX
        {
            get { return spine.FlipX; }
            set { spine.FlipX = value; }
        }

        public int SortingOrder
        {
            // The getter reads only the renderer on Tr itself and gives 0 when there is none,
            // while the setter writes every renderer below Tr, inactive ones included.
            get { var r = Tr.GetComponent<Renderer>(); return r == null ? 0 : r.sortingOrder; }
            set { foreach (var r in Tr.GetComponentsInChildren<Renderer>(true)) r.sortingOrder = value; }
        }

        /// <summary>
        /// The sorting layer of the character's renderers.
        /// </summary>
        public string Layer
        {
            get { return layer; }
            set
            {
                layer = value;
                foreach (var r in Tr.GetComponentsInChildren<Renderer>(true)) r.sortingLayerName = value;
            }
        }

        /// <summary>
        /// Builds on tr, or on a new object when tr is null; an object it was given stays its owner's.
        /// </summary>
        public void Setup(Transform tr, SpineSkeletonType type)
        {
            BeginSetup();
            ownsObject = tr == null;
            if (tr == null)
            {
                var go = new GameObject("CompositeSpineCharacter");
                // A graphic skeleton gets a RectTransform, added before SpineCharacter is built on
                // the object.
                if (type == SpineSkeletonType.Graphic) go.AddComponent<RectTransform>();
                tr = go.transform;
            }
            Tr = tr;
            spine = new SpineCharacter(tr, type);
            // An animation skeleton gets a MeshRenderer, added only when the object has none.
            if (type == SpineSkeletonType.Animation && tr.GetComponent<MeshRenderer>() == null) tr.gameObject.AddComponent<MeshRenderer>();
            EndSetup();
        }

        /// <summary>
        /// Takes the skeleton of the row's body type and wears the row's parts.
        /// </summary>
        public void ApplyRow(SpineRow spineRow)
        {
            row = spineRow;
            spine.BodyType = row.Info.BodyType;
            spine.SetData(SpineModule.GetSkeletonDataAsset(row.Info.BodyType.ToString()));
            // The handler is attached after SetData, to the state of the loaded skeleton; a null
            // state means no Completed messages are sent.
            var state = spine.AnimationState;
            if (state != null) state.Complete += OnComplete;
            Apply();
        }

        /// <summary>
        /// Puts a costume on for the next Apply; false for an item this character can't wear.
        /// </summary>
        public bool SetCostume(CostumeItem item)
        {
            switch (item.ItemType)
            {
                case CostumeItemType.Jacket:
                case CostumeItemType.Pants:
                    var parts = GameDB.CharacterPartsTable[item.CostumeId];
                    // A jacket or pants id must exist in the parts table and match the current
                    // body type, so for clothes SetCostume fails before ApplyRow.
                    if (parts == null || row == null || parts.BodyType != row.Info.BodyType) return false;
                    if (item.ItemType == CostumeItemType.Jacket) OverrideJacket = item;
                    else OverridePants = item;
                    return true;
                case CostumeItemType.Cosmetic:
                    // A cosmetic is looked up through the item's own character id, not through
                    // this row.
                    if (FindCosmeticInfo(item) == null) return false;
                    OverrideCosmetic = item;
                    return true;
                case CostumeItemType.BodyColor: return SetColor(ColorPresetDB.BodyPreset, item, x => OverrideBodyColor = x);
                case CostumeItemType.HairColor: return SetColor(ColorPresetDB.HairPreset, item, x => OverrideHairColor = x);
                case CostumeItemType.EyebrowColor: return SetColor(ColorPresetDB.EyebrowPreset, item, x => OverrideEyebrowColor = x);
                // Male bodies use their own eyelash and lip presets; before ApplyRow the body type
                // is None, so the non-male presets are used.
                case CostumeItemType.EyelashesColor: return SetColor(IsMale() ? ColorPresetDB.EyelashesPresetForMale : ColorPresetDB.EyelashesPreset, item, x => OverrideEyelashesColor = x);
                case CostumeItemType.LipsColor: return SetColor(IsMale() ? ColorPresetDB.LipsPresetForMale : ColorPresetDB.LipsPreset, item, x => OverrideLipsColor = x);
                case CostumeItemType.PupilColor: return SetColor(ColorPresetDB.PupilPreset, item, x => OverridePupilColor = x);
                default: return false;
            }
        }

        /// <summary>
        /// Wears the parts and colours now.
        /// </summary>
        public void Apply()
        {
            // Without a row or a loaded skeleton nothing happens, and appliedParts keeps its old
            // contents.
            if (row == null || spine.Skeleton == null) return;

            appliedParts.Clear();
            foreach (var kind in BASE_PARTS) AddPart(row.Info.Parts.GetOrDefault(kind));
            // An override is used only when its ItemType is Jacket (Pants on the next line);
            // otherwise the row's own part is worn.
            var jacket = AddPart(OverrideJacket.ItemType == CostumeItemType.Jacket ? OverrideJacket.CostumeId : row.Info.Jacket);
            var pants = AddPart(OverridePants.ItemType == CostumeItemType.Pants ? OverridePants.CostumeId : row.Info.Pants);
            // A cosmetic override that no longer resolves gives null, so no hair or accessory is
            // worn, rather than the row's own.
            var cosmetic = OverrideCosmetic.ItemType == CostumeItemType.Cosmetic ? FindCosmeticInfo(OverrideCosmetic) : Cosmetic;
            if (cosmetic != null)
            {
                AddPart(cosmetic.Hair);
                AddPart(cosmetic.Accessory);
            }

            var skeleton = spine.GetSpineSkeleton();
            // The slot flags of the jacket's and pants' specialties are combined with a bitwise OR
            // and ignored; a missing part adds None.
            skeleton.ApplyIgnoreSlots((jacket?.Specialty ?? PartsSpecialty.None) | (pants?.Specialty ?? PartsSpecialty.None));
            var skins = new List<Skin>();
            // Skins follow the order of appliedParts: base parts, then jacket, pants, hair and
            // accessory.
            foreach (var part in appliedParts) skins.Add(spine.Skeleton.Data.FindSkin(part.SourceSkin));
            skeleton.ApplySkins(skins);

            // The cosmetic's colours are set first so that any colour override below replaces
            // them.
            if (cosmetic != null)
            {
                SetColors(skeleton, HAIR_SLOTS, cosmetic.HairColor);
                SetColors(skeleton, HAIR_COLOR2_SLOTS, cosmetic.HairColor2);
                SetColors(skeleton, EYEBROW_SLOTS, cosmetic.EyebrowColor);
                skeleton.SetColor(CharacterParts.EYELASHES, cosmetic.EyelashesColor);
                skeleton.SetColor(CharacterParts.LIPS, cosmetic.LipsColor);
            }
            if (OverrideBodyColor != null) skeleton.SetColors(CharacterParts.SKIN, OverrideBodyColor.Get(0));
            if (OverrideHairColor != null)
            {
                SetColors(skeleton, HAIR_SLOTS, OverrideHairColor.Get(0));
                // The second hair colour takes the preset's last entry, so a one-entry preset
                // gives both hair colours the same value.
                SetColors(skeleton, HAIR_COLOR2_SLOTS, OverrideHairColor.Get(OverrideHairColor.Length - 1));
            }
            if (OverrideEyebrowColor != null) SetColors(skeleton, EYEBROW_SLOTS, OverrideEyebrowColor.Get(0));
            if (OverrideEyelashesColor != null) skeleton.SetColor(CharacterParts.EYELASHES, OverrideEyelashesColor.Get(0));
            if (OverrideLipsColor != null) skeleton.SetColor(CharacterParts.LIPS, OverrideLipsColor.Get(0));
            if (OverridePupilColor != null) SetColors(skeleton, PUPIL_SLOTS, OverridePupilColor.Get(0));

            // Applied last, so colours that a worn part fixes replace both the cosmetic colours
            // and the override colours set above.
            foreach (var part in appliedParts) PartOverrides(part).ApplyTo(skeleton, OverrideType.Colors);
        }

        /// <summary>
        /// True when a worn part fixes this colour, so it can't be chosen.
        /// </summary>
        public bool IsOverridden(CostumeItemType itemType)
        {
            // Only body colour can be fixed by a part; every other type returns false without
            // looking at the parts.
            if (itemType != CostumeItemType.BodyColor) return false;
            // Reads appliedParts, so the answer comes from the last Apply and is false before the
            // first one.
            foreach (var part in appliedParts)
            {
                foreach (var o in PartOverrides(part))
                {
                    if (o != null && o.OverrideType == OverrideType.BodyColor) return true;
                }
            }
            return false;
        }

        public SpineCharacter GetSpineCharacter()
        {
            return spine;
        }

        public BodyType GetBodyType()
        {
            return row == null ? BodyType.None : row.Info.BodyType;
        }

        public bool IsHumanType()
        {
            var bodyType = GetBodyType();
            return bodyType == BodyType.Female || bodyType == BodyType.Male;
        }

        /// <summary>
        /// True when a worn part can't play the animation.
        /// </summary>
        public bool IsIgnoredAnim(CharacterAnimation.AnimType animType)
        {
            var name = animType.ToString();
            // Matches the enum name against each worn part's ignore list.
            return appliedParts.Exists(x => x.IgnoreAnims != null && x.IgnoreAnims.Contains(name));
        }

        public TrackEntry Play(string clip, bool loop = false)
        {
            return spine.Play(clip, loop);
        }

        public TrackEntry QueueAtTail(string clip, bool loop = false)
        {
            return spine.QueueAtTail(clip, loop);
        }

        public void Stop()
        {
            spine.Stop();
        }

        public Vector3 GetBonePosition(string boneName)
        {
            return spine.GetBonePosition(boneName);
        }

        /// <summary>
        /// The box around the bones, at least a unit of the object's scale.
        /// </summary>
        public Bounds GetBounds()
        {
            var scale = Tr.lossyScale;
            // Starts as a box one scale unit wide and tall, standing on Tr's position with its
            // centre raised by half its height, then grows to take in every bone. Example: at
            // (0,0,0) with scale (2,2,1) it starts as x -1..1, y 0..2.
            var bounds = new Bounds(Tr.position + new Vector3(0f, Mathf.Abs(scale.y) * 0.5f, 0f), new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 0f));
            var skeleton = spine.Skeleton;
            if (skeleton != null)
            {
                // Encapsulate also takes each bone's z, so the box can gain depth beyond its
                // starting zero.
                foreach (var bone in skeleton.Bones) bounds.Encapsulate(spine.GetBonePosition(bone.Data.Name));
            }
            return bounds;
        }

        protected override void OnCleanup()
        {
            // spine is only set in Setup, so the null-conditional covers a cleanup without a
            // setup.
            var state = spine?.AnimationState;
            if (state != null) state.Complete -= OnComplete;
            Receiver = null;
            if (ownsObject && Tr != null) Object.Destroy(Tr.gameObject);
        }

        private void OnComplete(TrackEntry entry)
        {
            // Without a Receiver, completions are dropped.
            if (Receiver != null) new Completed { Entry = entry }.DispatchTo(Receiver);
        }

        private CharacterPartsRow AddPart(string partId)
        {
            // Empty ids and ids missing from the table add nothing and return null.
            var part = partId.IsNullOrEmpty() ? null : GameDB.CharacterPartsTable[partId];
            if (part != null) appliedParts.Add(part);
            return part;
        }

        private bool IsMale()
        {
            return GetBodyType() == BodyType.Male;
        }

        private bool SetColor(ColorPreset preset, CostumeItem item, System.Action<ColorPresetItem> set)
        {
            // An empty costume id clears that override and counts as success.
            if (item.CostumeId.IsNullOrEmpty())
            {
                set(null);
                return true;
            }
            ColorPresetItem found = null;
            if (preset != null)
            {
                foreach (var presetItem in preset.Items)
                {
                    // There is no break, so when names repeat, the last matching preset item wins.
                    if (presetItem.Name == item.CostumeId) found = presetItem;
                }
            }
            // An unknown name leaves the previous override untouched.
            if (found == null) return false;
            set(found);
            return true;
        }

        private static CosmeticInfo FindCosmeticInfo(CostumeItem item)
        {
            var characterRow = GameDB.CharacterTable[item.CharacterId];
            // A null at any step (unknown character, no spine row or unknown costume id) gives
            // null.
            var spineRow = characterRow == null ? null : SpineDB.GetOrDefault(characterRow.Spine);
            return spineRow?.GetCosmeticInfo(item.CostumeId);
        }

        private static List<CharacterOverride> PartOverrides(CharacterPartsRow part)
        {
            var overrides = new List<CharacterOverride>();
            // A fresh list on each call, with null entries from parsing removed.
            if (part.Overrides != null) overrides.ParseAndAdd(part.Overrides);
            overrides.RemoveAll(x => x == null);
            return overrides;
        }

        private static void SetColors(SpineSkeleton skeleton, string[] slots, Color color)
        {
            foreach (var slot in slots) skeleton.SetColor(slot, color);
        }

        /// <summary>
        /// The slots tinted with the first hair colour; HAIR_COLOR2_SLOTS takes the second.
        /// </summary>
        private static readonly string[] HAIR_SLOTS =
        {
            CharacterParts.HAIR_BACK, CharacterParts.HAIR_REAR, CharacterParts.HAIR_MID, CharacterParts.HAIR_MID2, CharacterParts.HAIR_MID3,
            CharacterParts.HAIR_FRONT, CharacterParts.HAIRBANG_FRONT, CharacterParts.HAIRBANG_REAR,
        };

        private static readonly string[] HAIR_COLOR2_SLOTS =
        {
            CharacterParts.HAIR_BACK_COLOR2, CharacterParts.HAIR_REAR_COLOR2, CharacterParts.HAIR_MID_COLOR2, CharacterParts.HAIR_MID2_COLOR2,
            CharacterParts.HAIR_MID3_COLOR2, CharacterParts.HAIR_FRONT_COLOR2, CharacterParts.HAIRBANG_FRONT_COLOR2, CharacterParts.HAIRBANG_REAR_COLOR2,
        };

        private static readonly string[] EYEBROW_SLOTS = { CharacterParts.EYEBROW_FRONT, CharacterParts.EYEBROW_REAR };

        private static readonly string[] PUPIL_SLOTS = { CharacterParts.PUPIL_FRONT, CharacterParts.PUPIL_REAR };
    }
}

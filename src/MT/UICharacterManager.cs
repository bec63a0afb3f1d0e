using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Makes the characters shown in the UI (runway, dialogs) and removes those left over when its
    /// group ends. In a dialog prefab, an object named "Character_&lt;id&gt;" is a place for that
    /// character.
    /// </summary>
    public class UICharacterManager : Module
    {
        public const string PLACEHOLDER_PREFIX = "Character_";

        private static readonly List<CompositeSpineCharacter> characters = new List<CompositeSpineCharacter>();

        public override void OnUnregistering()
        {
            for (var i = characters.Count - 1; i >= 0; i--) Cleanup(characters[i]);
        }

        /// <summary>
        /// A character with no body yet (ApplyRow gives it one), on a new object under parent.
        /// </summary>
        public static CompositeSpineCharacter Create(Transform tr, Vector3 scale, Vector3 position, bool flipX, int sortingOrder, Transform parent)
        {
            var character = new CompositeSpineCharacter();
            character.Setup(tr, SpineSkeletonType.Animation);
            character.Tr.SetParent(parent, false);
            character.Tr.localPosition = position;
            character.Tr.localScale = scale;
            character.FlipX = flipX;
            character.SortingOrder = sortingOrder;
            characters.Add(character);
            return character;
        }

        /// <summary>
        /// Puts the character of info on the place tr, in its worn costumes and then info's.
        /// Null for a character without a spine.
        /// </summary>
        public static CompositeSpineCharacter CharacterReplace(RectTransform tr, UICharacterInfo info, Canvas canvas, int sortingOrder)
        {
            var row = GameDB.CharacterTable[info.CharacterId];
            if (row == null || !SpineDB.Exist(row.Spine))
            {
                Debug.LogWarning("UICharacterManager: no spine for " + info.CharacterId);
                return null;
            }

            var character = Create(null, Vector3.one, Vector3.zero, info.Direction == UICharacterDirection.Left, sortingOrder, tr);
            character.Tr.name = info.CharacterId;
            character.ApplyRow(SpineDB.GetRow(row.Spine));
            GameSystem.FindModule<WardrobeModule>()?.UpdateCharacterParts(info.CharacterId, character);
            foreach (var costume in info.Costumes) character.SetCostume(costume);
            character.Apply();
            return character;
        }

        /// <summary>
        /// Replaces each "Character_&lt;id&gt;" place under dialogTr by that character, drawn from
        /// orderInLayer on by the place's sibling index; the characters are added by id.
        /// </summary>
        public static void ProcessCharacterReplace(Transform root, RectTransform dialogTr, Canvas canvas, int orderInLayer, Dictionary<string, CompositeSpineCharacter> replaced)
        {
            foreach (var place in dialogTr.GetComponentsInChildren<RectTransform>(true))
            {
                if (!place.name.StartsWith(PLACEHOLDER_PREFIX)) continue;
                var id = place.name.Substring(PLACEHOLDER_PREFIX.Length);
                if (replaced.ContainsKey(id)) continue;

                var info = new UICharacterInfo
                {
                    CharacterId = id,
                    Direction = place.localScale.x < 0f ? UICharacterDirection.Left : UICharacterDirection.Right,
                };
                var character = CharacterReplace(place, info, canvas, orderInLayer + place.GetSiblingIndex());
                if (character != null) replaced.Add(id, character);
            }
        }

        public static void Cleanup(CompositeSpineCharacter character)
        {
            if (character == null || !characters.Remove(character)) return;
            character.Cleanup();
            if (character.Tr != null) Object.Destroy(character.Tr.gameObject);
        }
    }
}

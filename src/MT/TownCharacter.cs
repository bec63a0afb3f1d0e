/*
 * Describes a town character in the saved town layout. CreateObject builds a
 * CompositeSpineCharacter from Name and FlipX, looks up its spine model through the character
 * table and SpineDB, and places it under the parent. The ExtractData overloads read the name, flip
 * and transform back from a scene object.
 */
using System;
using MT.Common;
using MT.Model;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace MT
{
    public class TownCharacter : TownObject
    {
        /// <summary>
        /// Scale that TownEditorManager forces on every character in its character view.
        /// </summary>
        public static readonly Vector3 DEFAULT_LOCAL_SCALE = new Vector3(0.15f, 0.15f, 0.15f);

        public bool FlipX;

        public TownCharacter()
        {
        }

        public override object CreateObject(GameObject parent)
        {
            CompositeSpineCharacter character = new CompositeSpineCharacter();
            character.Setup(null, SpineSkeletonType.Animation);
            character.FlipX = FlipX;

            // SpineCharacter SpineModel 생성 후 적용
            if (GameDB.CharacterTable.Contains(Name))
            {
                // A character missing from either table is still created and placed, only with a
                // warning and without a spine row.
                string spineCode = GameDB.CharacterTable[Name].Spine;
                if (SpineDB.Exist(spineCode))
                {
                    character.ApplyRow(SpineDB.GetRow(spineCode));
                }
                else
                {
                    Debug.LogWarning("SpineCharacterDB 존재하지 않는 캐릭터입니다. 캐릭터를 먼저 만들어야 합니다. name: " + Name);
                }
            }
            else
            {
                Debug.LogWarning("Character DB에 존재하지 않는 캐릭터입니다. 캐릭터를 먼저 만들어야 합니다. name: " + Name);
            }

            // The transform takes Name, so ExtractData and the name-keyed lookups in
            // TownEditorManager can find this character again.
            character.Tr.name = Name;
            character.Tr.SetParent(parent.transform);
            ApplyTransform(character.Tr.gameObject);

            return character;
        }

        public override void ExtractData(GameObject gameObject)
        {
            Name = gameObject.name;
            ExtractTransform(gameObject);
        }

        public void ExtractData(CompositeSpineCharacter spineCharacter)
        {
            FlipX = spineCharacter.FlipX;
            ExtractData(spineCharacter.Tr.gameObject);
        }
    }
}

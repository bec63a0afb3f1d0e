/*
 * Owns the town's Character entities: creates them, registers each in GridMap for sorting, drives
 * their updates and states, and removes them again. Message handlers change every character's
 * state or fade all of them in or out together. Arrangement data in BasicStorage, keyed by region
 * and map, is read by ApplyCharacterArrangement and written for the main characters when the
 * module clears. Static helpers rebuild arrangement and unlock records in storage from the
 * cutscenes marked as seen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Linq = System.Linq.Enumerable;

using Melvezo;
using MT.Model;

namespace MT
{

    public class CharacterViewModule : Module
    {
        /// <summary>
        /// Request to put every current character into one state.
        /// </summary>
        public class SetCharactersStateCall : MessageBase
        {
            public Character.State State;
        }
        /// <summary>
        /// Request to fade all characters: Status true targets alpha 1, false targets 0.
        /// Immediately skips the tween, and Duration defaults to 0.2 s.
        /// </summary>
        public class SetCharacterVisibleCall : MessageBase
        {
            public bool Status;
            public float Duration = CHARACTER_VISIBLE_DURATION;
            public float Delay;
            public bool Immediately;
        }

        public const float CHARACTER_VISIBLE_DURATION = 0.2f;

        /// <summary>
        /// Characters whose arrangement is saved by SaveMainCharacterArrangement, kept during
        /// history correction, and checked for cell conflicts.
        /// </summary>
        public static readonly List<string> MAIN_CHARACTER_LIST = new List<string>()
        {
            "jamie",
            "jerome",
        };
        public const string DEFAULT_CHARACTER_ID = "jamie";

        //
        // 2d camera, town view 
        //
        [SceneObject("2DRoot")]
        private GameObject root;

        [Injection(PostInject = true)]
        private TownModule townModule;

        private List<Character> characters = new List<Character>();

        public override void OnRegistered()
        {
            return;
        }

        /// <summary>
        /// Per-update work for all Character entities is delegated to EntitySystem.
        /// </summary>
        public override void Update()
        {
            EntitySystem.Update<Character>();
            return;
        }

        /// <summary>
        /// Saves the main characters' arrangement before removing every character.
        /// </summary>
        public override void OnUnregistering()
        {
            ClearViewModule(true);
            return;
        }

        [Handler]
        private void Handler(SetCharactersStateCall call)
        {
            SetCharactersState(call.State);
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(TownCanvasController.CharacterSelectionStarted msg)
        {
            // Waits the focus curtain time in game seconds before pausing all characters.
            yield return WaitFor.GameSeconds(TransitionOptions.FocusCurtainTime);
            SetCharactersState(Character.State.Pause);
            yield break;
        }

        [Handler]
        private void Handler(TownCanvasController.CharacterSelectionEnded msg)
        {
            SetCharactersState(Character.State.Idle, true);
            return;
        }

        [Handler(ChoreScheme.SingleRebootManaged)]
        IEnumerator SetCharacterVisible(SetCharacterVisibleCall call)
        {
            // With no characters there is nothing to fade.
            if (this.characters.Count == 0)
            {
                yield break;
            }

            // The first character's skeleton alpha is taken as the start for all of them. If it
            // already matches the target, nothing runs; for example, Status true while that alpha
            // is 1 exits here.
            var from = this.characters[0].GetSpineCharacter().Skeleton.A;

            float to;
            System.Func<float, float> easingFunc;
            if (call.Status)
            {
                to = 1f;
                easingFunc = Easing.QuadIn;
            }
            else
            {
                to = 0f;
                easingFunc = Easing.QuadOut;
            }

            if (from.Approximately(to))
            {
                yield break;
            }

            // Sets the final alpha directly, ignoring Duration and Delay.
            if (call.Immediately)
            {
                foreach (var chr in this.characters)
                {
                    chr.GetSpineCharacter().Skeleton.A = to;
                }
            }
            else
            {
                // One alpha tween per character, each starting from the first character's alpha
                // with the same duration and delay.
                var tweenData = new List<TweenAnimation.Data>();
                foreach (var chr in this.characters)
                {
                    tweenData.Add(new TweenAnimation.Data()
                    {
                        AnimType = TweenAnimation.AnimationType.Alpha,
                        EasingFunc = easingFunc,
                        SpineCharacter = chr.GetSpineCharacter(),
                        AlphaFrom = from,
                        AlphaTo = to,
                        Duration = call.Duration,
                        Delay = call.Delay,
                    });
                }

                yield return TweenAnimation.Play(tweenData);
            }
        }

        /// <summary>
        /// Returns null with a warning when no spine character is given; otherwise the character is
        /// initialized and added to the list before its grid entry is made.
        /// </summary>
        public Character CreateCharacter(string characterId, CompositeSpineCharacter spineCharacter)
        {
            if (spineCharacter == null)
            {
                Debug.LogWarning("CharacterViewModule.CreateCharacter, 스파인 캐릭터가 null입니다.");
                return null;
            }

            var character = new Character();
            character.Initialize(characterId, spineCharacter);

            this.characters.Add(character);

            var gameObject = character.GetGameObject();
            // A character occupies a single cell, so MinCell and MaxCell are equal. AncillaryOrder
            // is 10000 plus the sibling index, so sibling 3 gets 10003. The root's sorting order
            // is then rebuilt to include the new entry.
            GridMap.AddOrChangeCharacterGridInfo(new GridMap.TownObjectInfo()
            {
                Type = GridMap.TownObjectType.Character,
                Name = character.CharacterId,
                GameObject = gameObject,
                MinCell = character.CellPosition,
                MaxCell = character.CellPosition,
                AncillaryOrder = 10000 + gameObject.transform.GetSiblingIndex(),
            });
            GridMap.UpdateSortingOrder(root, true);

            return character;
        }

        /// <summary>
        /// Looks the object up by scene path on every call.
        /// </summary>
        public GameObject GetViewObject()
        {
            return GameObject.Find("2DRoot/CharacterView");
        }

        /// <summary>
        /// Returns the module's own list, so changes made by the caller affect the module.
        /// </summary>
        public List<Character> GetCharacters()
        {
            return this.characters;
        }

        /// <summary>
        /// First character with the id, or null when none matches.
        /// </summary>
        public Character FindCharacter(string characterId)
        {
            return this.characters.Find(x => x.CharacterId == characterId);
        }

        public Character FindCharacterByCellPosition(PointI cellPosition)
        {
            return this.characters.Find(x => x.CellPosition == cellPosition);
        }

        public Character FindCharacterByCellMoveDestination(PointI position)
        {
            return this.characters.Find(x => x.CellMoveDestination == position);
        }

        public void SetCharactersState(Character.State state, bool recurrentable = false)
        {
            foreach (var character in this.characters)
            {
                character.ChangeState(state, recurrentable);
            }
        }

        // 캐릭터 제거 (캐릭터 id로)
        public void RemoveCharacter(string characterId)
        {
            // An unknown id does nothing.
            var index = this.characters.FindIndex(x => x.CharacterId == characterId);
            if (index == -1)
            {
                return;
            }

            RemoveCharacterAt(index);
        }


        // 캐릭터 제거 (캐릭터 객체로)
        public void RemoveCharacter(Character character)
        {
            // The grid entry is removed by id before the character is dropped from the list and
            // cleaned up.
            GridMap.RemoveCharacterGridInfo(character.CharacterId);
            this.characters.Remove(character);

            character.Cleanup();
        }

        // 캐릭터 제거 (index 좌표로)
        public void RemoveCharacterAt(int index)
        {
            // index must be within the list; List indexing throws otherwise.
            var character = this.characters[index];
            GridMap.RemoveCharacterGridInfo(character.CharacterId);

            this.characters.RemoveAt(index);

            character.Cleanup();
        }

        // 캐릭터 전체 제거
        public void ClearViewModule(bool doSaveMainCharacterArrangement = true)
        {
            // 이전 배치 상태 캐릭터 저장
            if (doSaveMainCharacterArrangement)
            {
                // Saves under the current region and map while the characters still exist, since
                // saving looks them up in the list.
                var regionId = townModule.GetCurrentRegionId();
                var map = townModule.GetCurrentMap();
                SaveMainCharacterArrangement(regionId, map);
            }

            // Removes from the end so each RemoveAt leaves the unvisited indices unchanged.
            for (var i = this.characters.Count - 1; 0 <= i; i--)
            {
                RemoveCharacterAt(i);
            }
        }

        public Character FindCharacterByContainedPoint(Vector3 point)
        {
            // Collects every character whose rect contains the point.
            var characters = new List<Character>();
            foreach (var character in this.characters)
            {
                if (character.CheckRectContainsPoint(point))
                {
                    characters.Add(character);
                }
            }

            if (characters.Count == 0)
            {
                return null;
            }
            else if (1 < characters.Count)
            {
                // Sorts ascending by sorting order, so the last entry is the one drawn on top;
                // with orders 5 and 12 the character with 12 is returned.
                characters.Sort((a, b) => a.GetSortingOrder().CompareTo(b.GetSortingOrder()));
            }

            return characters[characters.Count - 1];
        }

        public void UnlockCharacter(string characterId)
        {
            // Unlocking needs a loaded region, because unlocks are stored per region id.
            var regionId = this.townModule.GetCurrentRegionId();
            if (regionId.IsNullOrEmpty())
            {
                Debug.LogError("캐릭터를 언락하기 위해선 지역맵이 로드되어야 합니다.");
                return;
            }

            UpdateCharacterUnlockInfos(regionId, characterId);
        }

        // 캐릭터 배치 변경 작동
        public void ApplyCharacterArrangement(string regionId, string map)
        {
            // Applies each character's stored arrangement for this region and map; characters
            // without an entry keep their current placement.
            var regionMapKey = TownModule.GetRegionMapKey(regionId, map);

            var removeList = new List<Character>();
            foreach (var chr in this.characters)
            {
                if (!BasicStorage.CharacterArrangementInfo.Contains(regionMapKey, chr.CharacterId))
                {
                    continue;
                }

                if (!BasicStorage.CharacterArrangementInfo.TryGetValue(regionMapKey, chr.CharacterId, out var info))
                {
                    continue;
                }

                // A stored position of (-1, -1) means the character is removed from this map.
                // Removals are collected and done after the loop, because removing from the list
                // while iterating it would break the foreach.
                if (info.Position.Approximately(new PointF(-1f, -1f)))
                {
                    removeList.Add(chr);
                }
                else
                {
                    // UseCellCenter selects the PointI overload of SetPosition; otherwise the
                    // exact stored position is used.
                    if (info.UseCellCenter)
                    {
                        chr.SetPosition(new PointI(info.Position));
                    }
                    else
                    {
                        chr.SetPosition(info.Position);
                    }

                    chr.SetDirection(info.Direction);
                    // The cell position is refreshed after moving, so cell-based lookups and the
                    // conflict check see the new cell.
                    chr.UpdateCellPosition();
                }
            }

            foreach (var chr in removeList)
            {
                RemoveCharacter(chr);
            }

            // Main characters left sharing a cell with another character are moved to a default
            // position.
            CorrectCharacterArrangement();
        }

        // 이전 배치된 메인 캐릭터 정보를 저장하는 기능
        public void SaveMainCharacterArrangement(string regionId, string map)
        {
            var regionMapKey = TownModule.GetRegionMapKey(regionId, map);

            foreach (var characterId in MAIN_CHARACTER_LIST)
            {
                var character = FindCharacter(characterId);
                // A missing main character is skipped, so the ones after it in the list are still
                // saved.
                if (character == null)
                {
                    continue;
                }

                // Stored with UseCellCenter false, so ApplyCharacterArrangement restores the exact
                // position rather than a cell.
                BasicStorage.UpdateCharacterArrangementInfo(regionMapKey, characterId, new Character.ArrangementInfo()
                {
                    UseCellCenter = false,
                    Position = character.Position,
                    Direction = character.Direction,
                });
            }
        }

        // 캐릭터 배치 정보(CharacterArrangement)를 스토리지에 저장함
        public static void SaveCharacterArrangementInfo(string arrangementId)
        {
            // Unknown arrangement ids are reported and ignored.
            if (!GameDB.CharacterArrangementTable.Contains(arrangementId))
            {
                Debug.LogWarning("존재하지 않는 CharacterArrangement Id입니다. Id = " + arrangementId);
                return;
            }

            var row = GameDB.CharacterArrangementTable[arrangementId];
            // The row's direction string is parsed into a MoveDirection, and its X and Y become
            // the stored position.
            BasicStorage.UpdateCharacterArrangementInfo(TownModule.GetRegionMapKey(row.RegionId, row.Map), row.Character, new Character.ArrangementInfo()
            {
                UseCellCenter = row.UseCellCenter,
                Position = new PointF(row.PositionX, row.PositionY),
                Direction = (Character.MoveDirection)StringConv.ToEnum(typeof(Character.MoveDirection), row.Direction)
            });
        }

        // 옛날 이력을 반영하여 캐릭터 배치 히스토리 변경
        public static void CorrectCharacterArrangementHistory()
        {
            // If any stored map key is a legacy id, the whole arrangement store is cleared.
            // Otherwise only entries for characters outside MAIN_CHARACTER_LIST are removed.
            var legacyId = Linq.Any(BasicStorage.CharacterArrangementInfo.Raw.Keys, StoryStorage.IsLegacyId);
            if (legacyId)
            {
                // 세이브 데이터를 변경하는 이슈는 예상치 못한 문제 발생 가능으로 캐릭터 제외 일단 배치 데이터 리셋 해야함. 
                BasicStorage.CharacterArrangementInfo.Clear();
            }
            else
            {
                // 메인 캐릭터를 제외한 배치 기록은 제거함
                foreach (var mapKey in BasicStorage.CharacterArrangementInfo.Raw.Keys)
                {
                    // The character ids are copied into an array first, because entries are
                    // removed from that collection inside the loop.
                    var characterIdArray = Linq.ToArray(BasicStorage.CharacterArrangementInfo.Raw[mapKey].Keys);
                    foreach (var characterId in characterIdArray)
                    {
                        if (MAIN_CHARACTER_LIST.Contains(characterId))
                        {
                            continue;
                        }

                        BasicStorage.CharacterArrangementInfo.Remove(mapKey, characterId);
                    }
                }
            }

            // Replays the arrangement rows of every seen cutscene for non-main characters,
            // rebuilding the entries removed above.
            foreach (var cutsceneId in StoryStorage.SeenCutscenes)
            {
                if (!GameDB.TownCutsceneTable.Contains(cutsceneId))
                {
                    continue;
                }

                foreach (var arrangementId in GameDB.TownCutsceneTable.IdMap[cutsceneId].CharacterArrangement)
                {
                    if (!GameDB.CharacterArrangementTable.Contains(arrangementId))
                    {
                        continue;
                    }

                    var row = GameDB.CharacterArrangementTable[arrangementId];
                    if (MAIN_CHARACTER_LIST.Contains(row.Character))
                    {
                        continue;
                    }

                    SaveCharacterArrangementInfo(arrangementId);
                }
            }

            // 옛날 이력을 정리한 후라 바로 저장함.
            StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// Creates the region's list on first use. A character id already in it changes nothing and
        /// triggers no save; a new one is added and saved with SaveNow or Save, depending on
        /// useSaveNow.
        /// </summary>
        public static void UpdateCharacterUnlockInfos(string regionId, string characterId, bool useSaveNow = true)
        {
            if (!StoryStorage.CharacterUnlockInfos.ContainsKey(regionId))
            {
                StoryStorage.CharacterUnlockInfos.Add(regionId, new List<string>());
            }

            if (!StoryStorage.CharacterUnlockInfos[regionId].Exists(x => x == characterId))
            {
                StoryStorage.CharacterUnlockInfos[regionId].Add(characterId);

                if (useSaveNow)
                {
                    StorageModule.SaveNow<StoryStorage>();
                }
                else
                {
                    StorageModule.Save<StoryStorage>();
                }
            }
        }

        // 본 컷신 기록을 기준으로 캐릭터 언락 정보를 보정함
        public static void CorrectCharacterUnlockInfos()
        {
            // Rebuilds unlocks from each seen cutscene file whose table entry exists and that
            // loads.
            foreach (var cutsceneId in StoryStorage.SeenCutscenes)
            {
                if (!GameDB.TownCutsceneTable.Contains(cutsceneId))
                {
                    continue;
                }

                var cutsceneData = new TownCutsceneData();
                var load = cutsceneData.LoadFromName(GameDB.TownCutsceneTable[cutsceneId].File);
                if (!load)
                {
                    continue;
                }

                var actions = cutsceneData.GetActionList();
                // Actions are walked in order: a map action sets the region, and each later spawn
                // action unlocks its character there. Spawns before any map action are skipped.
                var regionId = string.Empty;
                foreach (var action in actions)
                {
                    if (action is TownCutsceneMapAction mapData)
                    {
                        regionId = mapData.EpisodeId;
                    }

                    if (action is TownCutsceneSpawnAction spawnData)
                    {
                        if (!regionId.IsNullOrEmpty())
                        {
                            // Passes false so each addition calls Save instead of SaveNow.
                            UpdateCharacterUnlockInfos(regionId, spawnData.CharacterId, useSaveNow: false);
                        }
                    }
                }
            }
        }

        // 캐릭터 배치 보정을 수행해 주는 대표 함수
        private void CorrectCharacterArrangement()
        {
            // Only main characters are checked; others keep their place even when they share a
            // cell.
            foreach (var characterId in MAIN_CHARACTER_LIST)
            {
                var character = this.FindCharacter(characterId);
                if (character == null)
                {
                    continue;
                }

                var conlicted = this.IsCharacterPositionConflicted(character);
                if (!conlicted)
                {
                    continue;
                }

                character.TrySetDefaultPosition();
            }
        }

        // 특정 좌표에 캐릭터가 이미 존재하는지 검사하는 기능
        private bool IsCharacterPositionConflicted(Character target)
        {
            // True when any other character stands on the same cell as the target.
            foreach (var chr in this.characters)
            {
                if (chr == target)
                {
                    continue;
                }

                if (chr.CellPosition == target.CellPosition)
                {
                    return true;
                }
            }

            return false;
        }
    }

}

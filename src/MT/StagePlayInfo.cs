/*
 * Describes the stage about to be played: its identity, group and number from the stage table, its
 * specialty flags and kind, the chosen boosters, and the partner character. Instances come only
 * from the static factories, which copy table fields and then derive Kind from the group name.
 * Boosters and item counts stay settable for the caller; Partner is filled only by
 * UpdatePartnerCharacter. The query methods derive the music track, title, retry rule and fixed
 * partner from these fields.
 */
namespace MT
{
    using System.Collections.Generic;
    using MT.Common;
    using MT.Protocol;
    using Melvezo;

    public class StagePlayInfo
    {
        public string StageId { get; private set; }
        public string StageFileName { get; private set; }
        public string Group { get; private set; }
        public int StageNumber { get; private set; }
        public StageSpecialty Specialty { get; private set; }
        public StageKind Kind { get; private set; }

        /// <summary>
        /// Set only by CreateWithFileName when no Main row matches, or copied by CreateWithOther.
        /// </summary>
        public bool LoadFromHdd { get; private set; }

        public bool UseBooster1 { get; set; }
        public bool UseBooster2 { get; set; }
        public bool UseBooster3 { get; set; }
        public bool InfiniteBooster1 { get; set; }
        public bool InfiniteBooster2 { get; set; }
        public bool InfiniteBooster3 { get; set; }
        public int Rocket { get; set; }
        public int Butterfly { get; set; }
        public int Bomb { get; set; }
        public int Cube { get; set; }
        public PartnerCharacter Partner { get; private set; }

        /// <summary>
        /// Private so that every instance goes through a factory that sets Kind.
        /// </summary>
        private StagePlayInfo()
        {
        }

        public static StagePlayInfo CreateWithFileName(string stageFileName, bool loadFromHdd = false)
        {
            if (string.IsNullOrEmpty(stageFileName) == true)
            {
                throw new System.ArgumentException("stageFileName이 지정되지 않았습니다.");
            }

            // Main 스테이지로 파일명 찾기
            var stageRow = Model.GameDB.StageTable.Rows.Find(x => x.File == stageFileName && x.Group == "Main");

            if (stageRow == null)
            {
                // A file with no matching row gets an info with no id or group, stage number 0 and
                // kind Etc. This is the only path that applies loadFromHdd.
                var stagePlayInfo = new StagePlayInfo();
                stagePlayInfo.StageId = null;
                stagePlayInfo.StageFileName = stageFileName;
                stagePlayInfo.StageNumber = 0;
                stagePlayInfo.Group = null;
                stagePlayInfo.Specialty = StageSpecialty.None;
                stagePlayInfo.UpdateKind();
                stagePlayInfo.LoadFromHdd = loadFromHdd;
                return stagePlayInfo;
            }
            else
            {
                return CreateWithRow(stageRow);
            }
        }

        public static StagePlayInfo CreateWithId(string stageId)
        {
            if (string.IsNullOrEmpty(stageId) == true)
            {
                throw new System.ArgumentException("stageId가 지정되지 않았습니다.");
            }

            var stageRow = Model.GameDB.StageTable.IdMap.GetOrDefault(stageId);

            if (stageRow == null)
            {
                throw new System.ArgumentException("지정된 stageId에 해당하는 스테이지가 존재하지 않습니다.");
            }

            return CreateWithRow(stageRow);
        }

        /// <summary>
        /// Copies identity fields, and boosters and item counts only when withExtra is true;
        /// Partner is not copied and stays at its default.
        /// </summary>
        public static StagePlayInfo CreateWithOther(StagePlayInfo copyFrom, bool withExtra = false)
        {
            var newInfo = new StagePlayInfo();
            newInfo.StageFileName = copyFrom.StageFileName;
            newInfo.StageId = copyFrom.StageId;
            newInfo.StageNumber = copyFrom.StageNumber;
            newInfo.Group = copyFrom.Group;
            newInfo.Specialty = copyFrom.Specialty;
            newInfo.Kind = copyFrom.Kind;
            newInfo.LoadFromHdd = copyFrom.LoadFromHdd;

            if (withExtra == true)
            {
                newInfo.UseBooster1 =copyFrom.UseBooster1;
                newInfo.UseBooster2 = copyFrom.UseBooster2;
                newInfo.UseBooster3 = copyFrom.UseBooster3;
                newInfo.InfiniteBooster1 = copyFrom.InfiniteBooster1;
                newInfo.InfiniteBooster2 = copyFrom.InfiniteBooster2;
                newInfo.InfiniteBooster3 = copyFrom.InfiniteBooster3;
                newInfo.Rocket = copyFrom.Rocket;
                newInfo.Butterfly = copyFrom.Butterfly;
                newInfo.Bomb = copyFrom.Bomb;
                newInfo.Cube = copyFrom.Cube;
            }

            return newInfo;
        }

        private static StagePlayInfo CreateWithRow(Model.StageRow stageRow)
        {
            var stagePlayInfo = new StagePlayInfo();
            stagePlayInfo.StageId = stageRow.Id;
            stagePlayInfo.StageFileName = stageRow.File;
            stagePlayInfo.StageNumber = stageRow.StageNumber;
            stagePlayInfo.Group = stageRow.Group;
            stagePlayInfo.Specialty = stageRow.Specialty;
            stagePlayInfo.UpdateKind();
            return stagePlayInfo;
        }

        public string GetStageBGMName()
        {
            var prefixList = new List<string>()
            {
                "StageBgm01",
                "StageBgm02",
                "StageBgm03",
                "StageBgm04",
            };

            string bgmName;
            // Random.Range with int bounds excludes the upper bound. Stages 11–25 therefore pick
            // from the first two tracks, 26–40 from the first three, and 41 and above from all
            // four. Stage 0 and out-of-range numbers use the first track.
            if (1 <= StageNumber && StageNumber <= 9)
            {
                // 1 ~ 9 레벨 구간
                bgmName = prefixList[0];
            }
            else if (10 <= StageNumber && StageNumber <= 10)
            {
                // 10 레벨
                bgmName = prefixList[1];
            }
            else if (11 <= StageNumber && StageNumber <= 25)
            {
                // 11 ~ 25 레벨 구간
                bgmName = prefixList[UnityEngine.Random.Range(0, 2)];
            }
            else if (26 <= StageNumber && StageNumber <= 40)
            {
                // 26 ~ 40 레벨 구간
                bgmName = prefixList[UnityEngine.Random.Range(0, 3)];
            }
            else if (41 <= StageNumber && StageNumber <= 9999999)
            {
                // 41 ~ 레벨 구간
                bgmName = prefixList[UnityEngine.Random.Range(0, prefixList.Count)];
            }
            else
            {
                bgmName = prefixList[0];
            }

            return bgmName;
        }

        public bool IsNonstopStage()
        {
            switch (Kind)
            {
            case MT.Protocol.StageKind.NonstopA:
            case MT.Protocol.StageKind.NonstopB:
            case MT.Protocol.StageKind.NonstopC:
                return true;
            default:
                return false;
            }
        }

        public bool IsRetriableStage()
        {
            return IsNonstopStage() == false;
        }

        public bool IsDifficultStage()
        {
            return this.Specialty.HasFlag(StageSpecialty.DifficultLevel);
        }

        public bool HasSpecialty(StageSpecialty specialty)
        {
            return this.Specialty.HasFlag(specialty);
        }

        /// <summary>
        /// Nonstop stages take their title from NonstopEventDataManager. Others show the stage
        /// number, or the StageId when the number is 0; StageId is null for file-only infos.
        /// </summary>
        public string GetStageTitle()
        {
            if (IsNonstopStage() == true)
            {
                var par = GameSystem.FindModule<NonstopEventDataManager>();
                return par.GetCurrentLevelText();
            }
            else
            {
                return 0 < this.StageNumber ? this.StageNumber.ToString() : this.StageId;
            }
        }

        /// <summary>
        /// When both fixed-partner flags are set, the first check wins.
        /// </summary>
        public PartnerCharacter GetFixPartnerCharacter()
        {
            if(HasSpecialty(StageSpecialty.FixSelectJamie) == true)
            {
                return PartnerCharacter.Jamie;
            }
            else if (HasSpecialty(StageSpecialty.FixSelectJerome) == true)
            {
                return PartnerCharacter.Jerome;
            }

            return PartnerCharacter.None;
        }

        /// <summary>
        /// A stage's fixed partner overrides the stored "SelectedCharacter" value, which defaults
        /// to 0 when absent.
        /// </summary>
        public void UpdatePartnerCharacter()
        {
            Partner = GetFixPartnerCharacter();

            // 스테이지가 고정 선택이 아니라면, 스태시로부터 캐릭터 정보 읽어 들인다.
            if(Partner == PartnerCharacter.None)
                this.Partner = Model.StashStorage.GetInt("SelectedCharacter", 0).IntToEnum32<PartnerCharacter>();
        }

        /// <summary>
        /// Main needs an exact match, while the other groups match by prefix; a null or empty group
        /// and unknown names map to Etc.
        /// </summary>
        private void UpdateKind()
        {
            if(Group.IsNullOrEmpty())
            {
                Kind = MT.Protocol.StageKind.Etc;
            }
            else if (Group == "Main")
            {
                Kind = MT.Protocol.StageKind.Main;
            }
            else if (Group.StartsWith("Repeat"))
            {
                Kind = MT.Protocol.StageKind.Repeat;
            }
            else if (Group.StartsWith("NonstopA"))
            {
                Kind = MT.Protocol.StageKind.NonstopA;
            }
            else if (Group.StartsWith("NonstopB"))
            {
                Kind = MT.Protocol.StageKind.NonstopB;
            }
            else if (Group.StartsWith("NonstopC"))
            {
                Kind = MT.Protocol.StageKind.NonstopC;
            }
            else
            {
                Kind = MT.Protocol.StageKind.Etc;
            }
        }
    }
}

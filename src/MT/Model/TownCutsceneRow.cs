/*
 * One town cutscene: its id, its file, and the condition and character arrangement lists read from
 * list cells.
 */
using System;
using System.Collections.Generic;

namespace MT.Model
{
    [Serializable]
    public class TownCutsceneRow
    {
        public string Id;
        public string File;
        public List<string> Condition;
        public List<string> CharacterArrangement;
    }
}

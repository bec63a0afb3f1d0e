/*
 * Holds one stage's fixed pair of objectives, each with a type, a color number and a value.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT.Common
{
    public class StageFixRow
    {
        public string Id;
        public ObjectiveType Objective1Type;
        public int Objective1Color;
        public int Objective1Value;
        public ObjectiveType Objective2Type;
        public int Objective2Color;
        public int Objective2Value;
    }
}

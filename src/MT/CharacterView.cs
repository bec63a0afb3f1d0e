/*
 * Serializable list of character entries, each with a name, a horizontal flip flag and a position.
 */
using System.Collections.Generic;
using UnityEngine;

using Melvezo;

namespace MT
{

    public class CharacterView : MonoBehaviour
    {
        public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>();

        [System.Serializable]
        public class CharacterInfo
        {
            public string Name;
            public bool FlipX;
            public PointF Position;
        }
    }

}

/*
 * Maps a string key to a list of strings for unlock infos, with a timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    public class StoryCharacterSolid
    {
        public Dictionary<string, List<string>> CharacterUnlockInfos = new Dictionary<string, List<string>>();
        public DateTime Timestamp;
    }
}

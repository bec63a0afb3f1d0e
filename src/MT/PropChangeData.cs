using System;
using MT.Common;

namespace MT
{
    /// <summary>
    /// A prop shown or hidden by the story, kept per region map in StoryStorage.
    /// </summary>
    [Serializable]
    public class PropChangeData
    {
        public string PropName;
        public TownViewType ViewType;
        public bool IsActive;
        public float Delay;

        public PropChangeData Clone()
        {
            return (PropChangeData)MemberwiseClone();
        }
    }
}

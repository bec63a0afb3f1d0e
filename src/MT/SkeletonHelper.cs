using System.Collections.Generic;

namespace MT
{
    /// <summary>
    /// Per-skeleton state kept beside a Spine skeleton: the slots a one-piece hides.
    /// </summary>
    public class SkeletonHelper
    {
        public HashSet<string> IgnoreSlots { get; } = new HashSet<string>();
    }
}

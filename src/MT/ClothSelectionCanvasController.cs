using Melvezo;
using MT.Common;

namespace MT
{
    /// <summary>
    /// The costume selection canvas; an item view marks itself when SelectionChanged names it.
    /// </summary>
    public class ClothSelectionCanvasController : Module
    {
        public class SelectionChanged : MessageBase
        {
            public CostumeItem Item;
        }
    }
}

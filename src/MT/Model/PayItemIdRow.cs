using System;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// PayItemId ID.
    /// </summary>
    [Serializable]
    public class PayItemIdRow
    {
        /// <summary>
        /// Key column; the ProductId is looked up through this Id.
        /// </summary>
        public string Id;

        /// <summary>
        /// 상품ID.
        /// </summary>
        public string ProductId;
    }
}

using System.Collections.Generic;

namespace MT.Common
{
	/// <summary>
	/// The three coin flags sit beside BoughtIds, which is the general record of bought products.
	/// </summary>
	public class InAppPayInfo
	{
		public bool IsCoin1Bought;
		public bool IsCoin2Bought;
		public bool IsCoin3Bought;
		// product id set. all upper case
		public HashSet<string> BoughtIds;
	}
}

namespace MT
{
    /// <summary>
    /// After repeated fails, offers a booster for the retry; confirming gets it as the buy dialog does.
    /// </summary>
    public class BoosterRecommendDialog : BoosterBuyDialog
    {
        public override string PrefabName { get { return "UI/BoosterRecommendDialog"; } }

        public static new BoosterRecommendDialog Show(int index, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(new BoosterRecommendDialog(), index, options);
        }
    }
}

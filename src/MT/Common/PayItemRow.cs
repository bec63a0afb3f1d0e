namespace MT.Common
{
    /// <summary>
    /// A shop product sent by the server: the store product id, its price in dollars, the coins
    /// and items it gives, and client arguments (piggy bank range, costumes, view settings).
    /// </summary>
    public class PayItemRow
    {
        public string Id;
        public string ProductId;
        public float Price;
        public int TotalCoin;
        public int RocketAndButterfly;
        public int Bomb;
        public int Cube;
        public int Eraser;
        public int Scissors;
        public int Hammer;
        public int ArgMin;
        public int ArgMax;
        public string ArgsForClient;
        public string Costumes;
    }
}

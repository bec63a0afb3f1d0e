/*
 * One daily-reward record as DailyRewardTable fills it. Id, Table and Costume are strings, and
 * every other field, from DayNumber to InfiniteBoosterCube, is an integer read with int.Parse.
 */
using System;
using Melvezo;

namespace MT.Model
{
    [Serializable]
    public class DailyRewardRow
    {
        public string Id;
        public string Table;
        public int DayNumber;
        public int FreeCoin;
        public int Eraser;
        public int RocketAndButterfly;
        public int Bomb;
        public int Cube;
        public int Scissors;
        public int Hammer;
        public int EventTicket;
        public string Costume;
        public int InfiniteHeart;
        public int InfiniteBoosterRnB;
        public int InfiniteBoosterBomb;
        public int InfiniteBoosterCube;
    }
}

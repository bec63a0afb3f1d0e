/*
 * Generator that mixes ice cream tiles into its colour tiles. A spawn deploys an ice cream only
 * when the local cool-down has passed and the objective allows one; otherwise it deploys a random
 * colour tile.
 */
using Melvezo;

namespace MT
{
    /// <summary>
    /// SpawnTile에서 확인되는 Icecream 오브젝트에 대응하는 클래스로
    /// 아이스크림 발생기 오브젝트에 대응하는 클래스.
    /// </summary>
    public class IcecreamGenerator : Generator, IResettableEntity<PointI>
    {
        [Injection]
        IcecreamObjective icecreamObjective;

        /// <summary>
        /// Time after which the next ice cream may appear. Setup sets it to the current time, so
        /// any later spawn can pass the strict comparison.
        /// </summary>
        float nextSpawnableTime;
        
        #region Entity

        public bool Setup(PointI cell)
        {
            BeginSetup();
            Cell = cell;

            nextSpawnableTime = UnityEngine.Time.time;
            
            Fsm.Setup(this, State.Ready);

            return EndSetup(new Setuped
            {
                Generator = this
            });
        }

        protected override void OnSpawn()
        {
            if (UnityEngine.Time.time > nextSpawnableTime && icecreamObjective.IsSpawnableIcecream())
            {
                Deploy(SpawnTile.Icecream);
                // Restart the cool-down only after an ice cream is actually deployed; colour
                // spawns leave it untouched.
                nextSpawnableTime = UnityEngine.Time.time + Model.GeneratorOptions.IcecreamLocalSpawnCoolTime;
            }
            else
            {   
                Deploy(SpawnTile.Color);
            }
        }
        
        public override bool IsSpawn(SpawnTile spawnTile)
        {
            return spawnTile == SpawnTile.Icecream;
        }
        #endregion
    }
}

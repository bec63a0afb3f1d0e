/*
 * Listens for two spawn messages that bombs dispatch and creates the matching bomb from each.
 * SpawnStraight makes a ScissorsStraightBomb and SpawnAngledButterfly a ButterflyBomb; both pass
 * the orderer and the message fields through unchanged. The entity keeps no state of its own, so
 * setup always succeeds and cleanup does nothing.
 */
using Melvezo;

namespace MT
{
    /// <summary>
    /// Turns spawn messages of running bombs into new bombs: straight rockets and angled
    /// butterflies.
    /// </summary>
    public class BombSpawner : ResettableEntity
    {
        public class SpawnStraight : MessageBase
        {
            public Bomb Orderer;
            public PointI Cell;
            public PointI Dir;
            public int DeployOrder;

            /// <summary>
            /// The fields are filled before dispatching, so handlers read this call's values;
            /// reusing one message instance overwrites the values of the previous call.
            /// </summary>
            public void Dispatch(Bomb orderer, PointI cell, PointI dir, int deployOrder)
            {
                Orderer = orderer;
                Cell = cell;
                Dir = dir;
                DeployOrder = deployOrder;
                Dispatch();
            }
        }

        public class SpawnAngledButterfly : MessageBase
        {
            public Bomb Orderer;
            public PointI Cell;
            public float Angle;

            public void Dispatch(Bomb orderer, PointI cell, float angle)
            {
                Orderer = orderer;
                Cell = cell;
                Angle = angle;
                Dispatch();
            }
        }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(SpawnStraight msg)
        {
            Bomb<ScissorsStraightBomb>.Spawn(msg.Orderer, msg.Cell, msg.Dir, msg.DeployOrder);
        }

        [Handler]
        void Handler(SpawnAngledButterfly msg)
        {
            Bomb<ButterflyBomb>.Spawn(msg.Orderer, msg.Cell, msg.Angle);
        }
    }
}

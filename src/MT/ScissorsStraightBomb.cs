/*
 * Sweeps a straight line from a start cell. After the effect and a 0.16-second delay it starts a
 * moving light. Then, every 0.075 game seconds, it locks the next cell, destroys it, moves Cell
 * forward and pulls nearby tiles relative to the origin. The sweep stops once the next cell leaves
 * the active area or IsCompleted is set. OnCleanup releases the light.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class ScissorsStraightBomb : Bomb
	{
		const float				START_DELAY = 0.16f;
		const float				INTERVAL = 0.075f;

		PointI					origin;
		PointI					direction;
		int						deployOrder;
		MovingTileLight			light;

		public string			FxName { get; set; }
		public PointI			FxOrigin { get; set; }

		public bool				Setup( PointI cell, PointI dir, int deployOrder_ )
		{
			BeginSetup();
			Cell = cell;
			origin = cell;
			direction = dir;
			deployOrder = deployOrder_;
			Fsm.Setup( this, State.Execute );
			return EndSetup();
		}
		protected override void		OnCleanup()
		{
			base.OnCleanup();
			if( light != null )
			{
				light.Cleanup();
				light = null;
			}
		}
		protected override void		OnBeforeExecute()
		{
			// The order given to Setup is applied only when execution starts. It goes into
			// DeployOrderAtStart, the value the combo bombs above pass when they dispatch spawns.
			DeployOrderAtStart = deployOrder;
		}
		protected override IEnumerator	OnExecuting()
		{
			FXPlayer.PlayOneShot( FxName, Coordinates.CellToWorld( FxOrigin ), 2f, 0f, 1f );
			yield return WaitFor.GameSeconds( START_DELAY );
			light = new MovingTileLight();
			light.Setup( new MovingTileLight.Option()
			{
				From = Cell.ToVector2(),
				Dir = direction.ToVector2(),
				Speed = 20f,
				Color = new UnityEngine.Color( 1f, 0.75f, 0.2f, 1f ),
				Range = new RangeI( 1, 3 ),
				LifeTime = 1f,
				Delay = 0.1f,
				Intensity = 1.9f,
			} );

			var target = Cell + direction;
			while( Grid.IsInsideActiveArea( target ) && !IsCompleted )
			{
				Lock( target );
				yield return WaitFor.GameSeconds( INTERVAL );
				DestroyTile( target, Tile.DestroyAnimation.Fade, true, false );
				Cell = target;
				PullNearTile( origin, Cell, direction );
				target = Cell + direction;
			}
		}
		protected override void		Despawn()
		{
			Bomb<ScissorsStraightBomb>.Despawn( this );
		}
	}
}

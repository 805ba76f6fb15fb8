/*
 * Holds the Movement curve the player follows and swaps it by state. Jump, high-jump, fall,
 * death-fall and high-fall states, with their roll variants, each get a ParabolicMovement anchored
 * at the current position, and any other state gets a LinearMovement. Y queries and peak checks go
 * to whichever curve is current.
 */
using Player;
using UnityEngine;

namespace Player {
	public class MovementDirection
	{
		private Movement movement;

		/// <summary>
		/// Starts with a LinearMovement at the origin so GetYPosition works before any
		/// ChangeDirection call.
		/// </summary>
		public MovementDirection() {
			movement = new LinearMovement( new Vector2( 0.0f, 0.0f ), 0.0f );
		}

		public void ChangeDirection( State state, Vector3 currentPosition) {
			var pos = new Vector2( currentPosition.x, currentPosition.y );
			switch ( state ) {
				case State.Jump:
				case State.JumpRoll:
					movement = new ParabolicMovement( pos, new Vector2( 2.5f, 2.5f ), new Vector2( 5f, 0f ) );
					break;
				case State.HighJump:
				case State.HighJumpRoll:
					movement = new ParabolicMovement( pos, new Vector2( 3f, 3f ), new Vector2( 6f, 0f ) );
					break;
				case State.Fall:
				case State.FallRoll:
				case State.DeathFall:
					movement = new ParabolicMovement( pos, new Vector2( -2.5f, -2.5f ), new Vector2( 2.5f, -2.5f ) );
					break;
				case State.HighFall:
				case State.HighFallRoll:
					movement = new ParabolicMovement( pos, new Vector2( -3f, -3f ), new Vector2( 3f, -3f ) );
					break;
				default:
					// on ground
					movement = new LinearMovement( pos, 0.0f );
					break;
			}
		}

		public void UpdateMovement(Movement movement) {
			this.movement = movement;
		}

		public float GetYPosition( float currentX ) {
			return movement.GetYPosition( currentX );
		}

		public bool PeakCrossed( float currentX ) {
			return movement.PeakCrossed( currentX );
		}
	}
}

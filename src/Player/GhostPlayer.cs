/*
 * Draws editor gizmos for a ghost of the player: sphere trails for the first jump, for a high jump
 * starting partway along it, and for a free fall. The trails are sampled from the ghost's position
 * at the player's current speed, and a thin box marks a weapon collider's right edge. Init waits
 * for the Player object, its component and its weapon, then attaches a weapon copy. OnDrawGizmos
 * does nothing until initialized is true.
 */
using System.Collections;
using Player;
using UnityEngine;

namespace Player {
	public class GhostPlayer : MonoBehaviourWrapper
	{
		public bool showTrajectories = true;
		[Range( 0.01f, 1f )]
		public float weaponGizmoWidth = .01f;
		[Range( 0.5f, 20f )]
		public float weaponGizmoHeightMultiplier = 3f;
		[Range( 0, 50 )]
		public int firstJumpPointsCount = 14;
		[Range( 0, 50 )]
		public int secondJumpPointsCount = 15;
		[Range( 0, 50 )]
		public int freeFallPointsCount = 17;
		[Range( 0, 50 )]
		public float highJumpPosition = 4f;
		public bool adjustToPlayer;
		public bool adjustToGhost;
		private Player player;
		private Collider2D weaponCollider;

		/// <summary>
		/// Points lie at x = start + i * speed, for i from firstElem * sampleRate up to quantity *
		/// sampleRate in sampleRate steps. With quantity 14 and speed 10 that is i = 0 to 1.3,
		/// about 14 spheres over 13 units. Each y comes from the curve for playerState anchored at
		/// initialPos.
		/// </summary>
		private void DrawMovement( Vector3 initialPos, float speed, State playerState, Color? color = null,
								   int firstElem = 0, int quantity = 13,
								   float sampleRate = .1f, float sphereRadius = .3f ) {
			Vector3 currentPos = initialPos;
			Vector3 velocity = new Vector3( 0, 0, 0 );

			Gizmos.color = Color.blue;
			Gizmos.DrawLine( initialPos, initialPos + velocity );

			var currentMovement = new MovementDirection();
			currentMovement.ChangeDirection( playerState, initialPos );


			Gizmos.color = color ?? Color.red;
			float startElem = sampleRate * firstElem;
			float end = sampleRate * quantity;

			for ( float i = startElem; i < end; i += sampleRate ) {
				currentPos.x = initialPos.x + i * speed;
				currentPos.y = currentMovement.GetYPosition( currentPos.x );

				Gizmos.DrawSphere( currentPos, sphereRadius );
			}
		}

		private Vector3 GetPositionInJump(Vector3 initialPos, float speed, float startElem, State playerState, float sampleRate = .1f) {
			var currentMovement = new MovementDirection();
			currentMovement.ChangeDirection( playerState, initialPos );
			var currentPos = initialPos;
			
			// startElem counts samples, so highJumpPosition 4 at sampleRate .1 puts the high-jump
			// arc 0.4 * speed ahead on the jump curve.
			float startElemPos = startElem * sampleRate;
			currentPos.x = initialPos.x + startElemPos * speed;
			currentPos.y = currentMovement.GetYPosition( currentPos.x );

			return currentPos;
		}
		
		/// <summary>
		/// adjustToGhost runs first, so with both flags on the player is moved onto the ghost and
		/// the ghost stays where it was.
		/// </summary>
		private void AdjustPositions() {
			if ( adjustToGhost ) {
				player.transform.position = transform.position;
			}

			if ( adjustToPlayer ) {
				transform.position = player.transform.position;
			}
		}

		protected override IEnumerator Init() {
			yield return new WaitUntil( () => GameObject.Find( "Player" ) != null );
			GameObject playerObj = GameObject.Find( "Player" );

			yield return new WaitUntil( () => playerObj.GetComponent<Player>() != null );
			player = playerObj.GetComponent<Player>();
			yield return new WaitUntil( () => player.GetNormalWeaponOriginal().GetComponent<Weapon>() != null );

			// A weapon copy is added only when the ghost has no child, so a repeat Init reuses the
			// first child's collider instead of stacking copies.
			if (transform.childCount == 0) {
				weaponCollider = Instantiate( player.GetNormalWeaponOriginal(), transform ).GetComponent<Collider2D>();
			} else {
				weaponCollider = transform.GetChild( 0 ).GetComponent<Collider2D>();
			}

			yield return null;
		}

		private void OnDrawGizmos() {
			if ( !initialized ) {
				return;
			}
			AdjustPositions();
			
			if ( showTrajectories ) {
				float currentPlayerSpeed = player.GetSpeed();

				// FIRST JUMP
				DrawMovement( transform.position, currentPlayerSpeed, State.Jump, Color.blue, quantity: firstJumpPointsCount );
				DrawMovement( GetPositionInJump(transform.position, currentPlayerSpeed, highJumpPosition, State.Jump), currentPlayerSpeed, State.HighJump, Color.yellow, quantity: secondJumpPointsCount, sphereRadius: .27f);
				DrawMovement( transform.position, currentPlayerSpeed, State.Fall, Color.white, quantity: freeFallPointsCount );
			}
			
			// Weapon drawing
			if ( weaponCollider ) {
				var size = new Vector3( weaponGizmoWidth,
										weaponCollider.bounds.size.y * weaponGizmoHeightMultiplier, 0 );
				// Subtracting half the width puts the box's right edge exactly on the collider's
				// max x.
				var center = new Vector3( weaponCollider.bounds.max.x - weaponGizmoWidth / 2f,
										  weaponCollider.bounds.center.y, 0 );
				Gizmos.color = Color.green;
				Gizmos.DrawWireCube( center, size );
			}
		}
	}
}

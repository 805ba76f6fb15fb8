/*
 * Plays the level on its own: it loads the scene's input pointers still ahead of the player and
 * can shift each one to trigger early, late or off-centre. Each frame it fires the matching
 * game-manager click once the player's x passes the pointer at the head of the queue. Enable and
 * InitPointers fill the shared queue, and Update drains it.
 */
using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.UI;

namespace Player {
	public class AutoPlayer : MonoBehaviourWrapper
	{
		public Image jumpImage;
		public Image attackImage;
		public Image transparencyImage;
		public Image rollImage;
		public bool testCases;
		[HideInInspector]
		public Threshold testCase;
		
		private readonly Color32 defaultColor = new Color32( 255, 255, 255, 255 );
		private readonly Color32 pushedColor = new Color32( 255, 9, 9, 255 );
		private PriorityArrayQueue<InputEventPointer> inputEventsPointers = new PriorityArrayQueue<InputEventPointer>();

		public void InitPointers() {
			if ( isActiveAndEnabled ) {
				inputEventsPointers = InputEventsPointers.GetFilteredPointers( GameObjects.GetPlayer().transform.position.x );
				AlterPointers();
			}
		}

		/// <summary>
		/// Turned on during a run, it takes the pointers ahead of the player at once.
		/// </summary>
		public void Enable( bool enable ) {
			// enabled is set first because InitPointers only runs while the component is active
			// and enabled. The queue is only filled when the player is already moving.
			enabled = enable;
			if ( enable && GameObjects.GetPlayer() != null && GameObjects.GetPlayer().Moving ) {
				InitPointers();
			}
		}

		/// <summary>
		/// The queue is rebuilt because AlterPointer changes xPosition, the value pointers compare
		/// on, so each pointer is enqueued again at its new place. With testCases on, each pointer
		/// first takes the inspector's testCase threshold.
		/// </summary>
		private void AlterPointers() {
			List<InputEventPointer> list = inputEventsPointers.ToList();
			inputEventsPointers = new PriorityArrayQueue<InputEventPointer>();
			list.ForEach( pointer =>
			{
				if ( testCases ) {
					pointer.threshold = testCase;
				}

				inputEventsPointers.Enqueue( AlterPointer( pointer ) );
			} );
		}

		private InputEventPointer AlterPointer( InputEventPointer pointer ) {
			if ( pointer.threshold == Threshold.Perfect ) {
				return pointer;
			}

			// With leftLow and rightLow both 0.5, Before moves the pointer 0.55 left, past the
			// tolerance edge, and GoodLeft moves it 0.5 left. After moves it 0.55 right and
			// GoodRight 0.45 right.
			switch ( pointer.threshold ) {
				case Threshold.Before:
					pointer.xPosition -= pointer.tolerance.leftLow * 1.1f;
					break;
				case Threshold.After:
					pointer.xPosition += pointer.tolerance.rightLow * 1.1f;
					break;
				case Threshold.GoodLeft:
					pointer.xPosition -= pointer.tolerance.leftLow * 1f;
					break;
				case Threshold.GoodRight:
					pointer.xPosition += pointer.tolerance.rightLow * .9f;
					break;
			}

			return pointer;
		}

		private void Update() {
			Vector3 playerPosition = GameObjects.GetPlayer().GetPosition();

			// At most one pointer fires per frame, and only once the player is strictly past its
			// x.
			if ( !inputEventsPointers.Empty() && playerPosition.x > inputEventsPointers.Peek().xPosition ) {
				InputEventPointer eventPointer = inputEventsPointers.Dequeue();

				switch ( eventPointer.type ) {
					case Events.Input.JumpClick:
						GameObjects.GetGameManager().JumpClick();
						break;
					case Events.Input.AttackClick:
						GameObjects.GetGameManager().AttackClick();
						break;
					case Events.Input.TransparencyClick:
						GameObjects.GetGameManager().TransparencyClick();
						break;
					case Events.Input.Roll:
						GameObjects.GetGameManager().StartRollClick();
						break;
					case Events.Input.StopRoll:
						GameObjects.GetGameManager().StopRollClick();
						break;
				}
			}
		}
	}
}

/*
 * Builds the input-event queue from tagged scene objects. Jump, attack and transparency pointers
 * each become one event at their own x. Each roll pointer becomes a Roll event at its Start child
 * and a StopRoll event at its End child. GetFilteredPointers then drops leading pointers that the
 * player, at a given x, can no longer reach.
 */
using System;
using UnityEngine;

namespace Player {
	public class InputEventsPointers {

		public static Events.Input ObjectTagToEventType(string objectTag) {
			switch ( objectTag ) {
				case "JumpPointer":
					return Events.Input.JumpClick;
				case "AttackPointer":
					return Events.Input.AttackClick;
				case "TransparencyPointer":
					return Events.Input.TransparencyClick;
				case "RollPointer":
					return Events.Input.Roll;
				default:
					throw new ArgumentException( "Unknown tag to convert to object type" );
			}
		}

		public static PriorityArrayQueue<InputEventPointer> GetPointers() {
			var eventsPointers = new PriorityArrayQueue<InputEventPointer>();
			// RollPointer is left out here because roll objects are read through their Start and
			// End children below.
			string[] eventTags = {
				"JumpPointer",
				"AttackPointer",
				"TransparencyPointer"
			};

			foreach ( string tag in eventTags ) {
				Events.Input type = ObjectTagToEventType( tag );
				GameObject[] foundPointers = GameObject.FindGameObjectsWithTag( tag );

				foreach ( GameObject pointer in foundPointers ) {
					if ( GameObjects.IsDestroyed( pointer ) ) {
						continue;
					}

					eventsPointers.Enqueue( new InputEventPointer(type, pointer.transform.position.x, pointer) );
				}
			}

			var rollingPointers = GameObject.FindGameObjectsWithTag( "RollPointer" );

			foreach ( GameObject rollingPointer in rollingPointers ) {
				if ( GameObjects.IsDestroyed( rollingPointer ) ) {
					continue;
				}

				var startGameObject = rollingPointer.transform.Find( "Start" )?.gameObject;
				var endGameObject = rollingPointer.transform.Find( "End" )?.gameObject;
				
				// A roll pointer without both children throws, which aborts the whole build
				// instead of skipping that pointer.
				if ( startGameObject == null ) {
					throw new ArgumentException( "RollPointer is missing \"Start\" Pointer" );
				}

				if ( endGameObject == null ) {
					throw new ArgumentException( "RollPointer is missing \"End\" Pointer " );
				}

				eventsPointers.Enqueue( new InputEventPointer( Events.Input.Roll, startGameObject.transform.position.x, startGameObject ) );
				eventsPointers.Enqueue( new InputEventPointer( Events.Input.StopRoll, endGameObject.transform.position.x, endGameObject ) );
			}

			return eventsPointers;
		}

		public static PriorityArrayQueue<InputEventPointer> GetFilteredPointers( float playerXPos ) {
			var eventsPointers = GetPointers();
			var possibleExecuteNext = eventsPointers.Peek();
			// A pointer is dropped once the player is past x + rightLow. With the player at 10 and
			// rightLow 1, a pointer at 8.5 (reach 9.5) goes and one at 9.5 (reach 10.5) stays.
			// Only the head is tested, so the loop stops at the first pointer still in reach, or
			// when Peek yields null.
			while ( possibleExecuteNext != null && playerXPos > possibleExecuteNext.xPosition +
					possibleExecuteNext.tolerance.rightLow ) {
				eventsPointers.Dequeue();
				possibleExecuteNext = eventsPointers.Peek();
			}

			return eventsPointers;
		}
	}
}

using UnityEngine;

namespace Player {
	/// <summary>
	/// One scheduled action at a marker's x; ordered by x for the priority queue.
	/// </summary>
	public class InputEventPointer : System.IComparable {

		public Events.Input type;
		public float xPosition;
		public GameObject gameObject;
		public float yPosition;
		public Threshold threshold;
		public InputEventTolerance tolerance;

		public InputEventPointer( Events.Input type, float xPosition, GameObject gameObject ) {
			this.type = type;
			this.xPosition = xPosition;
			this.gameObject = gameObject;

			this.type = type;
			// The marker object must be non-null; its y is read directly.
			this.yPosition = gameObject.transform.position.y;
			var pointer = gameObject.GetComponent<Pointer>();
			if ( pointer == null ) {
				Debug.LogError(
					"Pointer with name: " +
					gameObject.name +
					" needs to have Pointer component."
				);
			}
			// A missing Pointer component is only logged; the pointer then fires exactly on
			// position with tolerance 1 on each side. The engine's null test, not ?., also catches a
			// missing component that is a fake-null object.
			this.threshold = pointer != null ? pointer.testCase : Threshold.Perfect;
			this.tolerance = (pointer != null ? pointer.tolerance : null) ?? new InputEventTolerance {
				leftLow = 1f,
				leftHigh = 1f,
				rightHigh = 1f,
				rightLow = 1f
			};

		}

		public int CompareTo( object obj ) {
			// Never returns 0, so equal x values still get a fixed order instead of counting as
			// equal.
			return xPosition < ( ( InputEventPointer )obj ).xPosition ? -1 : 1;
		}

		public void DisableRendering() {
			if ( gameObject.GetComponent<SpriteRenderer>() != null ) {
				gameObject.GetComponent<SpriteRenderer>().enabled = false;
			}
		}
		
		public void EnableRendering() {
			if ( gameObject.GetComponent<SpriteRenderer>() != null ) {
				gameObject.GetComponent<SpriteRenderer>().enabled = true;
			}
		}
	}
}

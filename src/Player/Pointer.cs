using System;
using UnityEngine;

namespace Player {
	/// <summary>
	/// How the auto player presses at a marker: on it, just outside its window (Before, After) or
	/// at the edges of its good window (GoodLeft, GoodRight).
	/// </summary>
	public enum Threshold {
		Perfect = 0,
		Before,
		After,
		GoodLeft,
		GoodRight
	}

	/// <summary>
	/// Window around a marker's x: low is the outer window in which a press matches, high the inner
	/// one in which it is perfect.
	/// </summary>
	[Serializable]
	public class InputEventTolerance {
		public float leftLow;
		public float leftHigh;
		public float rightHigh;
		public float rightLow;
	}

	/// <summary>
	/// Component of each input marker (and of the Start and End children of a roll marker). Without
	/// a tolerance set, InputEventPointer uses 1 on each side.
	/// </summary>
	public class Pointer : MonoBehaviour {
		public Threshold testCase;
		public InputEventTolerance tolerance;

		public void PerfectAction() {
			Feedback( "Perfect" );
		}

		public void GoodAction() {
			Feedback( "Good" );
		}

		private void Feedback( string trigger ) {
			var animator = GetComponent<Animator>();
			if ( animator != null ) {
				GameObjects.TriggerAnimatorIfItExists( animator, trigger );
			}
		}
	}
}

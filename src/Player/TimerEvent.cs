using System;

namespace Player {
	/// <summary>
	/// A callback due at a soundtrack time; ordered by that time in the player's timer queue.
	/// </summary>
	public class TimerEvent : IComparable {
		public delegate void Callback( params object[] args );

		private readonly float time;
		private readonly Callback callback;

		public TimerEvent( float time, Callback callback ) {
			this.time = time;
			this.callback = callback;
		}

		public float GetTime() {
			return time;
		}

		public void Execute() {
			callback();
		}

		public int CompareTo( object obj ) {
			return time.CompareTo( ( ( TimerEvent )obj ).time );
		}
	}
}

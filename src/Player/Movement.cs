using UnityEngine;

namespace Player {
	/// <summary>
	/// A path y(x) the player follows; PeakCrossed tells whether x has passed the path's peak.
	/// </summary>
	public abstract class Movement {
		public abstract float GetYPosition( float x );

		public abstract bool PeakCrossed( float x );
	}

	/// <summary>
	/// A straight line from start with the given slope; it has no peak.
	/// </summary>
	public class LinearMovement : Movement {
		private Vector2 start;
		private float slope;

		public LinearMovement( Vector2 start, float slope ) {
			this.start = start;
			this.slope = slope;
		}

		public override float GetYPosition( float x ) {
			return start.y + slope * ( x - start.x );
		}

		public override bool PeakCrossed( float x ) {
			return false;
		}
	}

	/// <summary>
	/// The parabola through start, start + a and start + b (a and b are offsets from start).
	/// Example: a (2.5, 2.5) and b (5, 0) give a jump 2.5 high with its peak 2.5 ahead.
	/// </summary>
	public class ParabolicMovement : Movement {
		private Vector2 start;
		// y = start.y + linear * u + square * u * u, with u = x - start.x
		private float linear;
		private float square;

		public ParabolicMovement( Vector2 start, Vector2 a, Vector2 b ) {
			this.start = start;
			float det = a.x * b.x * ( b.x - a.x );
			square = ( a.x * b.y - b.x * a.y ) / det;
			linear = ( a.y * b.x * b.x - b.y * a.x * a.x ) / det;
		}

		public override float GetYPosition( float x ) {
			float u = x - start.x;
			return start.y + linear * u + square * u * u;
		}

		public override bool PeakCrossed( float x ) {
			// A straight path (square 0) has no peak.
			return square != 0f && x - start.x >= -linear / ( 2f * square );
		}
	}
}

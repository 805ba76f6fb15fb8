namespace Player {
	/// <summary>
	/// The camera's standard framing, kept so shakes, zooms and shifts can be undone.
	/// </summary>
	public struct CameraParams {
		public float playerPosX;
		public float playerPosY;
		public float size;
		public float standardAngle;
	}
}

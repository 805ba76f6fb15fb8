namespace Player {
	/// <summary>
	/// The player's movement state. Run is 0, so a fresh player is not in Fall and Reset's change
	/// to Fall is not ignored as a same-state change.
	/// </summary>
	public enum State {
		Run = 0,
		Jump,
		HighJump,
		Fall,
		HighFall,
		JumpRoll,
		HighJumpRoll,
		FallRoll,
		HighFallRoll,
		Roll,
		Transparency,
		BumperFlight,
		Death,
		DeathFall,
		Swing
	}

	/// <summary>
	/// Reborn is the short protected time after a lost life.
	/// </summary>
	public enum MetaState {
		Idle = 0,
		Reborn
	}
}

namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Gameplay events fed to quests. Server quests carry these as ints, so the values are fixed;
    /// MaxComboReached and LostCombo are the names the max-combo quest waits for.
    /// </summary>
    public enum GameplayEventType
    {
        None = 0,

        AttackHit = 1,
        AttackFail = 2,
        AttackMissed = 3,
        SuccessfulJump = 4,
        FailedJump = 5,
        JumpMissed = 6,
        SuccessfulRollStart = 7,
        FailedRollStart = 8,
        StartRollDurationMissed = 9,
        ExtendRollDurationMissed = 10,
        SuccessfullRollStop = 11,
        FailedRollStop = 12,
        RollStopMissed = 13,
        TransparencyHit = 14,
        TransparencyFail = 15,
        TransparencyMissed = 16,

        StoneDestroyed = 17,
        JumpedSpike = 18,
        CoinPicked = 19,
        DragonflyKilled = 20,
        SpiderKilled = 21,

        ComboMultiplierUp = 22,
        ComboMaxReached = 23,
        ComboMaxLimited = 24,
        ComboLost = 25,
        MaxComboReached = ComboMaxReached,
        LostCombo = ComboLost,

        ExtendFlightDurationTriggered = 26,
        FallFromGround = 27,
        LandOnGround = 28,
        SwingStart = 29,
        SwingStop = 30,
        BumperFlightStart = 31,

        CheckpointCrossed = 32,
        LifeLose = 33,
        Death = 34
    }
}

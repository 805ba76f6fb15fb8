/// <summary>
/// Names the player input actions and the game-flow commands such as pause and restart.
/// </summary>
public class Events
{
    public enum Input
    {
        JumpClick,
        AttackClick,
        TransparencyClick,
        Roll,
        StopRoll
    }
    
    public enum GameFlowInput
    {
        TapToStart,
        Pause,
        Resume,
        Repeat,
        RepeatFromCheckpoint
    }
}

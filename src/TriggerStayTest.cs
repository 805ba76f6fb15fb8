/*
 * Checks that staying or rolling inside obstacles costs a life.
 */
using UnityEngine;

public class TriggerStayTest : PlayerIntegrationTest
{
    void Start()
    {
        
    }

    public void ShouldLoseHealthInObstacle()
    {
        LostHealth();
        // Lives are reset only when the assertions pass, since a thrown assertion skips this call.
        player.ResetLivesCount();
    }

    public void ShouldLoseHealthWhenStaysInObstacle()
    {
        LostHealth();
        player.ResetLivesCount();
    }

    public void ShouldLoseHealthWhenRollInAntirollObstacle()
    {
        RollState();
        LostHealth();
        player.ResetLivesCount();
    }

    public void ShouldLoseHealthWhenKeepRollingInAntirollObstacle()
    {
        RollState();
        LostHealth();
        player.ResetLivesCount();
    }
}

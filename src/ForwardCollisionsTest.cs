/*
 * Checks which front collisions cost a life, running at double time scale.
 */
using UnityEngine;
using UnityEngine.Events;

public class ForwardCollisionsTest : PlayerIntegrationTest
{
    private int playerMaxLivesCount = 5;

    void Start()
    {
        // Runs in Start, after Awake has found the player, so player is already set here.
        player.SetMaxLivesCount(playerMaxLivesCount);
        Time.timeScale = 2;
    }

    public void StairsStepUpHitDoesNotKill()
    {
        NormalMetaStates();
    }
    
    public void StairsHighStepUpHitDoesNotKill()
    {
        NormalMetaStates();
    }

    public void JumpChestHitKills()
    {
        LostHealth();
    }

    public void HighJumpHeadHitKills()
    {
        LostHealth();
    }

    public void FallFrontHitKills()
    {
        LostHealth();
    }

    public void ProperJumpDoesNotKill()
    {
        NormalMetaStates();
    }
}

/*
 * Trigger checks for attacks and obstacle hits. Each public method runs when the player enters a
 * trigger object with the same name, using PlayerIntegrationTest assertions on state, meta state,
 * the attack window and the tested object.
 */
using UnityEngine;

public class AttackTest : PlayerIntegrationTest
{
    void Start()
    {
        
    }

    public void StateShouldRebornWhenHitsObstacle() {
        LostHealth();
    }

    public void StateShouldRebornWhenHitsObstacleInAir()
    {
        LostHealth();
        InAir();
    }

    public void ShouldntHitSingleObstacleWhileRunning()
    {
        RunState();
        NormalMetaStates();
    }

    public void ShouldntHitFewCloseObstaclesWhileRunning()
    {
        RunState();
        NormalMetaStates();
    }

    public void ShouldntHitSingleObstacleWhileRolling()
    {
        RollState();
        NormalMetaStates();
    }

    public void ShouldntHitFewCloseObstaclesWhileRolling()
    {
        RollState();
        NormalMetaStates();
    }

    /// <summary>
    /// Passes only while a weapon bullet is still available at the moment the trigger is reached.
    /// </summary>
    public void ShouldBeAbleToAttackInJumpState()
    {
        JumpState();
        InAttackAnimation();
    }

    public void ShouldBeAbleToAttackInFallState()
    {
        JumpState();
        InAttackAnimation();
    }

    /// <summary>
    /// These pass when testObject is null or marked destroyed by the time the player reaches the
    /// trigger.
    /// </summary>
    public void CaterpillarShouldDestroyObstacle() {
        ObjectDoesntExists();
    }

    public void PlayerShouldDestroyObstacleBeforeCaterpillarDo() {
        ObjectDoesntExists();
    }

    public void PlayerShouldDestroyObstacleAfterCaterpillarDo() {
        ObjectDoesntExists();
    }
}

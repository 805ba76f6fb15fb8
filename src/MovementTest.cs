/*
 * Checks the player's movement state at named triggers, running at double time scale.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class MovementTest : PlayerIntegrationTest
{
    void Start()
    {
        Time.timeScale = 2;
    }

    public void NormalJumpTest()
    {
        JumpState();
    }

    public void HighJumpTest()
    {
        HighJumpState();
    }

    public void FallTest()
    {
        FallState();
    }

    public void HighFallTest()
    {
        HighFallState();
    }

    public void RunTest()
    {
        RunState();
    }

    /// <summary>
    /// These two assert directly where PlayerIntegrationTest has no matching helper.
    /// </summary>
    public void BumperFlightTest()
    {
        Assert.AreEqual(Player.State.BumperFlight, player.GetState(), "State");
    }

    public void InAirTest()
    {
        InAir();
    }

    public void OnGroundTest()
    {
        Assert.IsFalse(player.InAir(), "Player is in air");
    }
}

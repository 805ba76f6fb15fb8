/*
 * Checks that the player catches a swing at several points and leaves it in the Idle meta state.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class SwingTest : PlayerIntegrationTest
{
    public void CatchFromJump()
    {
        SwingState();
    }

    public void CatchAtTheTop()
    {
        SwingState();
    }

    public void CatchAtTheBottom()
    {
        SwingState();
    }

    private void SwingState()
    {
        Assert.AreEqual(Player.State.Swing, player.GetState(), "State");
    }

    public void SuccessfulSwingTravel()
    {
        // Any state other than Swing passes.
        Assert.AreNotEqual(Player.State.Swing, player.GetState(), "State");
        NormalMetaStates();
    }
}

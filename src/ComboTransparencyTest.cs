/*
 * The same two-trigger timing checks as the jump combo test, applied to transparency inputs.
 * Perfect timing expects perfectInputEventPoints, and the edges of the window expect
 * inputEventPoints.
 */
using UnityEngine;

public class ComboTransparencyTest : PlayerIntegrationTest
{
    public void ShouldntGainPointsAndLoseHealthBeforeToleranceTreshold()
    {
        ComparePointsIn2Collisions(0, true);
    }

    public void ShouldGetPointsInLeftGoodToleranceTreshold()
    {
        ComparePointsIn2Collisions(player.inputEventPoints);
    }

    public void ShouldGetPointsInPerfectToleranceTreshold()
    {
        ComparePointsIn2Collisions(player.perfectInputEventPoints);
    }

    public void ShouldGetPointsInRightGoodToleranceTreshold()
    {
        ComparePointsIn2Collisions(player.inputEventPoints);
    }

    public void ShouldntGainPointsAndLoseHealthAfterToleranceTreshold()
    {
        ComparePointsIn2Collisions(0, true);
    }
}

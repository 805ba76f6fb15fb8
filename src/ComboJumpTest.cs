/*
 * Timing-window checks for jump combos. Each method runs on two triggers: the first hit resets the
 * combo, and the second compares the points gained between them.
 */
using UnityEngine;

public class ComboJumpTest : PlayerIntegrationTest
{

    void Start()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Outside the tolerance window, zero points plus the Reborn meta state are expected.
    /// </summary>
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

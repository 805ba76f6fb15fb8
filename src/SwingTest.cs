using UnityEngine;

/// <summary>
/// Each trigger is named after a swing phase to check.
/// </summary>
public class SwingTest : PlayerIntegrationTest
{
    public void CatchFromJump()
    {
    }

    public void CatchAtTheTop()
    {
    }

    public void CatchAtTheBottom()
    {
    }

    public void SuccessfulSwingTravel()
    {
    }
}

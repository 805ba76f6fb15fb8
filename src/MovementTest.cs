using UnityEngine;

/// <summary>
/// The trigger named after each method marks where that movement is checked. It runs at double
/// speed.
/// </summary>
public class MovementTest : PlayerIntegrationTest
{
    void Start()
    {
        Time.timeScale = 2;
    }

    public void NormalJumpTest()
    {
    }

    public void HighJumpTest()
    {
    }

    public void FallTest()
    {
        
    }

    public void HighFallTest()
    {
    }

    public void RunTest()
    {
    }

    public void BumperFlightTest()
    {
    }

    public void InAirTest()
    {
    }

    public void OnGroundTest()
    {
    }
}

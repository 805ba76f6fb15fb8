using UnityEngine;

/// <summary>
/// Throws the player along a parabola: up to height at half the distance, down to the start height
/// at the full distance. flyRotations turns the player on the way (negative: backflips).
/// </summary>
public class Bumper : MonoBehaviour
{
    public float height = 4f;
    public float distance = 10f;
    public float flyRotations = 1f;

    public void Bump()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            GameObjects.TriggerAnimatorIfItExists(animator, "Bump");
        }
    }

    /// <summary>
    /// Top and landing points as offsets from where the player is thrown.
    /// </summary>
    public Vector2[] FlightTrajectory()
    {
        return new Vector2[] { new Vector2(distance / 2f, height), new Vector2(distance, 0f) };
    }

    public float GetDistance()
    {
        return distance;
    }
}

using UnityEngine;

/// <summary>
/// A checkpoint or the finish (tags Checkpoint and Finish); a restart from it puts the player at its
/// spawn point, then on the ground below it.
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public Vector3 GetSpawnPoint()
    {
        return transform.position;
    }
}

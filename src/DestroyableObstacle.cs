using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stone the player must shoot. The stones are kept in one queue ordered by x, and only the
/// head's collider is on, so one bullet destroys one stone.
/// </summary>
public class DestroyableObstacle : MonoBehaviourWrapper
{
    private static List<DestroyableObstacle> obstacles = new List<DestroyableObstacle>();

    /// <summary>
    /// Rebuilds the queue from the stones not destroyed; called when a level starts or restarts.
    /// </summary>
    public static void ResetQueue()
    {
        obstacles.Clear();
        foreach (GameObject stone in GameObject.FindGameObjectsWithTag("DestroyableObstacle"))
        {
            DestroyableObstacle obstacle = stone.GetComponent<DestroyableObstacle>();
            if (obstacle != null && !GameObjects.IsDestroyed(stone))
            {
                obstacle.SetCollider(false);
                obstacles.Add(obstacle);
            }
        }
        obstacles.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        EnableHeadCollider();
    }

    /// <summary>
    /// Drops the stones that are destroyed or that the player has passed.
    /// </summary>
    public static void DequeueProcessedObstacles(float x)
    {
        while (obstacles.Count > 0 && (!obstacles[0] || obstacles[0].IsDestroyed() || obstacles[0].transform.position.x < x))
        {
            obstacles.RemoveAt(0);
        }
        EnableHeadCollider();
    }

    /// <summary>
    /// The head stone has been hit or passed: the next one becomes hittable.
    /// </summary>
    public static void EnableNextCollider()
    {
        if (obstacles.Count > 0)
        {
            obstacles.RemoveAt(0);
        }
        EnableHeadCollider();
    }

    /// <summary>
    /// The next stone to be hit, or null.
    /// </summary>
    public static DestroyableObstacle Head()
    {
        return obstacles.Count > 0 ? obstacles[0] : null;
    }

    private static void EnableHeadCollider()
    {
        if (obstacles.Count > 0 && obstacles[0])
        {
            obstacles[0].SetCollider(true);
        }
    }

    private void SetCollider(bool enabled)
    {
        Collider2D c = GetComponent<Collider2D>();
        if (c != null)
        {
            c.enabled = enabled;
        }
    }

    public override void ForceDestroy()
    {
        MarkAsDestroyed(gameObject);
        SetCollider(false);
        GameObjects.DisableSpriteRenderers(gameObject);
        DequeueProcessedObstacles(GameObjects.GetPlayerX());
    }
}

using Player;
using UnityEngine;

/// <summary>
/// A rope hanging from this object's position (Top). A caught player swings under it, down and up
/// again to the height it was caught at the same distance past Top, where the swing lets it fall.
/// The player can jump off (or drop) earlier.
/// </summary>
public class Swing : MonoBehaviour
{
    private bool attached = false;
    private float releaseX;

    /// <summary>
    /// Caught from the air only; a player running under it passes.
    /// </summary>
    public bool Catchable
    {
        get { return !attached && GameObjects.GetPlayer().InAir(); }
    }

    public Vector3 Top
    {
        get { return transform.position; }
    }

    public void OnPlayerCatch()
    {
        Player.Player player = GameObjects.GetPlayer();
        Vector3 position = player.GetPosition();
        // Caught at or past Top, it still swings a short way.
        float halfWidth = Mathf.Max(Top.x - position.x, 1f);
        // The bottom of the swing is one rope length below Top.
        float depth = Vector2.Distance(Top, position) - (Top.y - position.y);

        attached = true;
        releaseX = position.x + 2f * halfWidth;

        player.Swing();
        player.UpdateMovement(new ParabolicMovement(position, new Vector2(halfWidth, -depth), new Vector2(2f * halfWidth, 0f)));
    }

    public void DetachPlayer()
    {
        attached = false;
    }

    void FixedUpdate()
    {
        Player.Player player = GameObjects.GetPlayer();
        if (attached && player.GetPosition().x >= releaseX)
        {
            DetachPlayer();
            player.Fall();
        }
    }
}

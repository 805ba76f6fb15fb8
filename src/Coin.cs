using UnityEngine;

/// <summary>
/// A coin the player picks up (tag Coin); value goes to the soft currency.
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
public class Coin : MonoBehaviour
{
    public int value = 1;
    public AudioClip audioClip;
    [Range(0.0f, 1.0f)]
    public float volume = 1.0f;
}

/*
 * Static helpers for game objects: a name-based destroyed flag, checks and triggers on Animator
 * parameters, and toggling sprite and Spine renderers, particles and colliders across a hierarchy.
 * They also provide cached lookups of the Player and GameManager objects by name. The lookups keep
 * the found object and component in static fields shared by all callers. They search the scene
 * again only when the cached component compares equal to null, as Unity reports for destroyed
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Player;
using Spine.Unity;
using UnityEngine;

public class GameObjects
{
    static Player.Player player = null;
    private static GameObject playerObj = null;
    private static GameManager gameManager = null;
    private static GameObject gameManagerObj = null;
    
    public static bool IsDestroyed(GameObject gameObject)
    {
        // An object counts as destroyed when Unity reports it null or when MarkAsDestroyed has
        // renamed it; Respawn gives it a new name, which clears the flag.
        return gameObject == null || gameObject.name == "destroyed:true";
    }

    public static void MarkAsDestroyed(GameObject gameObject)
    {
        gameObject.name = "destroyed:true";
    }

    public static void Respawn(GameObject gameObject, string newName)
    {
        gameObject.name = newName;
    }

    public static void TriggerAnimatorIfItExists(Animator animator, string paramName)
    {
        if (AnimatorHasTrigger(animator, paramName))
        {
            animator.SetTrigger(paramName);
        }
    }

    public static bool AnimatorHasTrigger(Animator animator, string triggerName)
    {
        // An Animator without a controller has no parameters, so this returns false rather than
        // reading them.
        if (animator.runtimeAnimatorController == null)
        {
            return false;
        }
        // Only a trigger-type parameter matches, so a bool or float with the same name is ignored.
        return animator.parameters.Any(param => param.name == triggerName && param.type == AnimatorControllerParameterType.Trigger);
    }
    
    public static bool AnimatorHasParam(Animator animator, string paramName)
    {
        if (animator.runtimeAnimatorController == null)
        {
            return false;
        }
        return animator.parameters.Any(param => param.name == paramName);
    }

    public static bool AnimatorHasState(Animator animator, string stateName)
    {
        if (animator.runtimeAnimatorController == null) return false;
        // Checks layer 0 only, by the hash of the state name.
        return animator.HasState(0, Animator.StringToHash(stateName));
    }

    public static void EnableSpriteRenderers(GameObject gameObject)
    {
        ToggleSpriteRenderers(gameObject, true);
        ToggleSpineRenderers(gameObject, true);
    }
    
    public static void DisableSpriteRenderers(GameObject gameObject)
    {
        ToggleSpriteRenderers(gameObject, false);
        ToggleSpineRenderers(gameObject, false);
    }

    private static void ToggleSpriteRenderers(GameObject gameObject, bool enabled)
    {
        new List<SpriteRenderer>(gameObject?.GetComponentsInChildren<SpriteRenderer>())
            .ForEach(r => r.enabled = enabled);
    }
    
    /// <summary>
    /// Spine skeletons are hidden by setting their alpha to 0 and shown with alpha 1, rather than
    /// by disabling a component.
    /// </summary>
    private static void ToggleSpineRenderers(GameObject gameObject, bool enabled)
    {
        new List<SkeletonAnimator>(gameObject?.GetComponentsInChildren<SkeletonAnimator>())
            .ForEach(r => r.Skeleton.A = enabled ? 1 : 0);
    }

    public static void PlayParticles(GameObject particles)
    {
        if (particles != null)
        {
            // Each system in the hierarchy is handled one by one, so passing false keeps Clear and
            // Play from also acting on child systems and repeating the work; clearing first lets
            // Play restart from no particles.
            foreach (var particleSystem in particles.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Clear(false);
                particleSystem.Play(false);
            }
        }
        
    }

    public static void StopParticles(GameObject particles)
    {
        if (particles != null)
        {
            // Clearing before stopping removes live particles at once instead of letting them
            // finish.
            foreach (var particleSystem in particles.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.Clear(false);
                particleSystem.Stop(false);
            }
        }

    }

    public static void EnableColliders(GameObject gameObject)
    {
        ToggleColliders(gameObject, true);
    }

    public static void DisableColliders(GameObject gameObject)
    {
        ToggleColliders(gameObject, false);
    }

    private static void ToggleColliders(GameObject gameObject, bool enabled)
    {
        new List<Collider>(gameObject?.GetComponentsInChildren<Collider>())
            .ForEach(r => r.enabled = enabled);
    }

    public static Player.Player GetPlayer()
    {
        // The cached component is reused; once destroyed it compares equal to null, and the object
        // is found again by the name "Player" unless the cached object is still alive.
        if (player == null)
        {
            if (playerObj == null)
            {
                playerObj = GameObject.Find("Player");
                if (playerObj != null)
                {
                    player = playerObj.GetComponent<Player.Player>();
                }
            }
            else
            {
                player = playerObj.GetComponent<Player.Player>();
            }
        }
        

        return player;
    }

    public static float GetPlayerX()
    {
        // Reads the x of the player's position, so a Player object must exist in the scene.
        return GetPlayer().GetPosition().x;
    }

    public static GameManager GetGameManager()
    {
        // Same caching as GetPlayer, for the object named "GameManager".
        if (gameManager == null)
        {
            if (gameManagerObj == null)
            {
                gameManagerObj = GameObject.Find("GameManager");
                if (gameManagerObj != null)
                {
                    gameManager = gameManagerObj.GetComponent<GameManager>();
                }
            }
            else
            {
                gameManager = gameManagerObj.GetComponent<GameManager>();
            }
        }
        

        return gameManager;
    }
    
}

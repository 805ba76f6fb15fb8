/*
 * Base class for scene-driven player tests. Each test object is a trigger whose GameObject name is
 * the name of a public method, and that method runs by reflection when the player enters it. Awake
 * turns raiseExceptions on, so a failed assertion reaches OnTriggerEnter2D as a
 * TargetInvocationException and is logged in red, while a pass is logged in green. After each
 * passing call the player's points, lives and combo are saved, which lets two-hit tests compare
 * values between triggers. The protected helpers assert player state and meta state.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerIntegrationTest : MonoBehaviour
{
    [Tooltip("Put here test object if you want to test if it exists/is destroyed.")]
    public GameObject testObject;

    protected Player.Player player;
    protected float hits;
    protected float points;
    protected float health;
    protected int combo;
    /// <summary>
    /// The number of trigger hits needed before a pass is logged; ComparePointsIn2Collisions raises
    /// it to 2.
    /// </summary>
    protected int expectedHits = 1;

    void Awake()
    {
        // Relies on an object tagged Player. Without one, player stays null and helpers that read
        // it throw.
        GameObject go = GameObject.FindWithTag("Player");
        if(go != null)
        {
            player = go.GetComponent<Player.Player>();
        }
        Assert.raiseExceptions = true;
    }

    void OnTriggerEnter2D(Collider2D collision) {
        // Any other collider leaves hits unchanged.
        if (collision.gameObject.tag != "Player" || gameObject.name == "destroyed:true")
        {
            return;
        }


        // GetMethod with only a name finds public methods, so the protected helpers cannot be
        // named by a trigger. A name with several public overloads, such as
        // ComparePointsIn2Collisions, makes the lookup throw.
        MethodInfo testMethod = GetType().GetMethod(gameObject.name);
        if (testMethod == null)
        {
            Debug.LogError("Test method not found: " + gameObject.name);
        }
        else 
        {
            try
            {
                // Counted before the call, so the failure message reports which hit failed.
                hits += 1;
                testMethod.Invoke(this, null);
                // The snapshot is taken only after the method returns without throwing, so a
                // failed check keeps the previous values.
                points = player.Points;
                health = player.LivesCount;
                combo = player.Combo;
                if (hits >= expectedHits)
                {
                    Debug.LogWarning("<color=green>Test: " + gameObject.name + " Passed</color>");
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Only exceptions thrown inside the invoked method are caught; an exception from
                // the snapshot lines, such as a null player, is not.
                if (hits == 1 ) 
                {
                    Debug.LogWarning("<color=red>Test: " + gameObject.name + " failed. Reason: "+e.InnerException.Message+"</color>");
                }
                else
                {
                    Debug.LogWarning("<color=red>Test: " + gameObject.name + " failed. Failed on "+ hits +"hit. Reason: " + e.InnerException.Message + "</color>");
                }
            }
        }
    }

    public void ObjectDoesntExists()
    {
        // Stones are only soft-destroyed, so a destroyed object counts as gone.
        Assert.IsTrue(testObject == null || GameObjects.IsDestroyed(testObject), "Object exists");
    }

    public void ObjectExists()
    {
        Assert.IsNotNull(testObject, "Object doesn't exist");
    }

    public void ObjectIsNotDestroyed()
    {
        Assert.IsFalse(GameObjects.IsDestroyed(testObject), "Object is destroyed");
    }

    public void ObjectIsDestroyed()
    {
        Assert.IsTrue(GameObjects.IsDestroyed(testObject), "Object is not destroyed");
    }

    /// <summary>
    /// These run when a trigger has the same name and change Time.timeScale from that point in the
    /// run. A trigger named FastTimeScale makes the game five times faster.
    /// </summary>
    public void SuperFastTimeScale()
    {
        Time.timeScale = 15;
    }

    public void FastTimeScale()
    {
        Time.timeScale = 5;
    }

    public void DoubleTimeScale()
    {
        Time.timeScale = 2;
    }

    public void NormalTimeScale()
    {
        Time.timeScale = 1;
    }

    public void SlowTimeScale()
    {
        Time.timeScale = 0.5f;
    }

    public void SuperSlowTimeScale()
    {
        Time.timeScale = 0.1f;
    }

    public void ComparePointsIn2Collisions(float pointGain)
    {
        ComparePointsIn2Collisions(pointGain, false);
    }
    
    /// <summary>
    /// On the first hit hits is 1, so the combo is reset. On the second hit, the points gained
    /// since the first snapshot are checked, and a third hit would reset the combo again.
    /// </summary>
    public void ComparePointsIn2Collisions(float pointsGained, bool loseHealth)
    {
        expectedHits = 2;
        if (hits != expectedHits)
        {
            ResetCombo();
        }
        else
        {
            PointsChangedBy(pointsGained);
            if (loseHealth)
            {
                LostHealth();
            }
        }

    }

    public void ResetCombo()
    {
        player.ResetCombo();
    }

    public void PointsChangedBy(float pointsGained)
    {
        // The expected gain is scaled by the game manager's multiplier and rounded up, so 7 points
        // at 1.5 expects 11. The actual gain is truncated to int.
        Assert.AreEqual(Mathf.CeilToInt(pointsGained * GameObjects.GetGameManager().GetPointsMultiplier()), (int)(player.Points - points), "Points gained");
    }

    public void JumpTest()
    {
        Assert.IsTrue(player.IsJumping(), "Player is not jumping");
    }

    public void ComboUpTest()
    {
        Assert.IsTrue(player.Combo > combo, "Combo is not up");
    }

    /// <summary>
    /// Always fails, so any trigger with this name reports a failure when the player reaches it.
    /// </summary>
    public void ShouldntRunTest()
    {
        Assert.IsTrue(false, "This test shouldn't run");
    }

    protected void RollState()
    {
        Assert.AreEqual(Player.State.Roll, player.GetState(), "State");
    }

    protected void JumpState()
    {
        Assert.AreEqual(Player.State.Jump, player.GetState(), "State");
    }

    protected void FallState()
    {
        Assert.AreEqual(Player.State.Fall, player.GetState(), "State");
    }

    protected void HighJumpState()
    {
        Assert.AreEqual(Player.State.HighJump, player.GetState(), "State");
    }

    protected void HighFallState()
    {
        Assert.AreEqual(Player.State.HighFall, player.GetState(), "State");
    }

    protected void RunState()
    {
        Assert.AreEqual(Player.State.Run, player.GetState(), "State");
    }

    protected void TransparencyState()
    {
        Assert.AreEqual(Player.State.Transparency, player.GetState(), "State");
    }

    protected void DeathState()
    {
        Assert.AreEqual(Player.State.Death, player.GetState(), "State");
    }

    protected void DeathFallState()
    {
        Assert.AreEqual(Player.State.DeathFall, player.GetState(), "State");
    }

    protected void NormalMetaStates()
    {
        Assert.AreEqual(Player.MetaState.Idle, player.GetMetaState(), "Meta state");
    }

    protected void RebornState()
    {
        Assert.AreEqual(Player.MetaState.Reborn, player.GetMetaState(), "Meta state");
    }

    /// <summary>
    /// A lost life is read from the Reborn meta state rather than from the lives count.
    /// </summary>
    protected void LostHealth()
    {
        RebornState();
    }

    /// <summary>
    /// Accepts any of the four airborne roll states.
    /// </summary>
    protected void FlyRollState()
    {
        Player.State state = player.GetState();
        Assert.IsTrue(state == Player.State.JumpRoll || state == Player.State.HighJumpRoll ||
            state == Player.State.FallRoll || state == Player.State.HighFallRoll, "Not fly rolling: " + state);
    }

    protected void InAir()
    {
        Assert.IsTrue(player.InAir(), "Player is not in air");
    }

    protected void InAttackAnimation()
    {
        // The attack animation lasts as long as the weapon's bullet.
        Assert.IsTrue(player.GetNormalWeaponOriginal().GetComponent<Player.Weapon>().IsAvailable(), "Not attacking");
    }
}

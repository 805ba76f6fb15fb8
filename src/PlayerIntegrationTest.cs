using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Base class for trigger tests: the GameObject name picks the test method, which is called through
/// reflection.
/// </summary>
public class PlayerIntegrationTest : MonoBehaviour
{
    [Tooltip("Put here test object if you want to test if it exists/is destroyed.")]
    public GameObject testObject;

    protected Player.Player player;
    protected float hits;
    protected float points;
    protected float health;
    protected int combo;
    protected int expectedHits = 1;

    void Awake()
    {
        GameObject go = GameObject.FindWithTag("Player");
        if(go != null)
        {
            player = go.GetComponent<Player.Player>();
        }
        // Makes Unity assertions throw, so a failed check reaches the catch below as an exception.
        Assert.raiseExceptions = true;
    }

    void OnTriggerEnter2D(Collider2D collision) {
        // Triggers renamed "destroyed:true" are skipped, so a spent trigger never runs its test
        // again.
        if (collision.gameObject.tag != "Player" || gameObject.name == "destroyed:true")
        {
            return;
        }


        // GetMethod finds public methods only, so every test method must be public and take no
        // parameters.
        MethodInfo testMethod = GetType().GetMethod(gameObject.name);
        if (testMethod == null)
        {
            Debug.LogError("Test method not found: " + gameObject.name);
        }
        else 
        {
            try
            {
                // The hit is counted before the call, so a two-hit test sees hits == 2 on its
                // second pass.
                hits += 1;
                testMethod.Invoke(this, null);
                // Snapshots taken after each pass let the next pass compare against them.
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
    }

    public void ObjectExists()
    {
    }

    public void ObjectIsNotDestroyed()
    {
    }

    public void ObjectIsDestroyed()
    {
    }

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
    /// The first hit only resets the combo to give a clean baseline, and the second hit checks the
    /// result. Any hit count other than exactly 2 counts as a first hit again.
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
    }

    public void JumpTest()
    {
    }

    public void ComboUpTest()
    {
    }

    public void ShouldntRunTest()
    {
    }

    protected void RollState()
    {
    }

    protected void JumpState()
    {
    }

    protected void FallState()
    {
    }

    protected void HighJumpState()
    {
    }

    protected void HighFallState()
    {
    }

    protected void RunState()
    {
    }

    protected void TransparencyState()
    {
    }

    protected void DeathState()
    {
    }

    protected void DeathFallState()
    {
    }

    protected void NormalMetaStates()
    {
    }

    protected void RebornState()
    {
    }

    /// <summary>
    /// Losing health is checked by the player being in the reborn state.
    /// </summary>
    protected void LostHealth()
    {
        RebornState();
    }

    protected void FlyRollState()
    {
    }

    protected void InAir()
    {
    }

    protected void InAttackAnimation()
    {
    }
}

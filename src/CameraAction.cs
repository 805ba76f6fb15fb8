/*
 * Runs a camera change on the player when a collider tagged Player enters. The chosen Actions
 * value is turned into its name, which starts the coroutine of the same name with steps and
 * deltaPerStep packed into a two-element array. Init waits until an object named Player exists and
 * carries a Player component, then caches that component; every coroutine calls into it. Zoom,
 * MoveX and MoveY apply the delta once per frame for the given number of steps, while Reset and
 * SmoothReset each make a single call.
 */
using System.Collections;
using UnityEngine;

public class CameraAction : MonoBehaviourWrapper
{

    private Player.Player player;

    protected override IEnumerator Init()
    {
        yield return new WaitUntil(() => GameObject.Find("Player") != null);
        var playerObj = GameObject.Find("Player");
        yield return new WaitUntil(() => playerObj.GetComponent<Player.Player>() != null);
        player = playerObj.GetComponent<Player.Player>();
    }

    public Actions action = Actions.Reset;
    public float steps = 20;
    public float deltaPerStep = 0.02f;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            var param = new[] { steps, deltaPerStep };
            // Starting by name means each Actions member must match a coroutine method here, and
            // the array travels as its single argument.
            StartCoroutine(action.ToString(), param);
        }
    }

    public enum Actions
    {
        Reset, SmoothReset, Zoom, MoveX, MoveY
    }

    public System.Collections.IEnumerator Reset(float[] param)
    {
        player.ResetCamera();
        yield return null;
    }

    public System.Collections.IEnumerator Zoom(float[] param)
    {
        float steps = param[0], delta = param[1];
        // With the defaults of 20 steps and 0.02 per step, this spreads a total change of 0.4 over
        // 20 frames.
        for (int i = 0; i < steps; ++i)
        {
            player.ZoomCamera(delta);
            yield return null;
        }
    }

    public System.Collections.IEnumerator MoveX(float[] param)
    {
        float steps = param[0], delta = param[1];
        for (int i = 0; i < steps; ++i)
        {
            player.MoveXCamera(delta);
            yield return null;
        }
    }

    public System.Collections.IEnumerator MoveY(float[] param)
    {
        float steps = param[0], delta = param[1];
        for (int i = 0; i < steps; ++i)
        {
            player.MoveYCamera(delta);
            yield return null;
        }
    }

    public System.Collections.IEnumerator SmoothReset(float[] param)
    {
        float steps = param[0];
        player.SmoothCameraReset(steps);
        yield return null;
    }
}

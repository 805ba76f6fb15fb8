/*
 * Shifts background objects horizontally as the main camera pans, giving a parallax effect that
 * grows with each background's z depth. Init waits until an object tagged Background exists, then
 * records those objects and their starting x in two index-aligned lists. Update scrolls them by
 * the camera's x movement since the last frame, but only once ResetCamera has set the camera.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EnvironmentManager : MonoBehaviourWrapper
{
    private List<float> backgroundsPositions;
    private List<GameObject> backgrounds = new List<GameObject>();
    /// <summary>
    /// Shift per unit of depth and of camera movement; a negative value moves backgrounds against
    /// the camera.
    /// </summary>
    public float parallaxFactor = -0.07f;
    private Vector3 lastCameraPosition;
    private Camera mainCamera;

    protected override IEnumerator Init()
     {
        yield return new WaitUntil(() => GameObject.FindGameObjectsWithTag("Background").ToList().Count > 0 );
            
        backgrounds = GameObject.FindGameObjectsWithTag("Background").ToList();
        backgroundsPositions = backgrounds.Select(bg => bg.transform.position.x).ToList();
    }

    public void ResetBackgrounds()
    {
       // The saved positions follow the rebuilt list: a known background keeps its saved x, a new
       // one saves its current x.
       var savedPositions = Enumerable.Range(0, backgrounds.Count).ToDictionary(i => backgrounds[i], i => backgroundsPositions[i]);
       backgrounds = GameObject.FindGameObjectsWithTag("Background").ToList();
       backgroundsPositions = backgrounds.Select(bg => savedPositions.TryGetValue(bg, out float x) ? x : bg.transform.position.x).ToList();
    }

    public void ResetBackgroundsPositions()
    {
        for (int i=0; i< backgrounds.Count; i++)
       {
            var pos = backgrounds[i].transform.position;
            // Only x is restored; y and z are kept. Depends on backgroundsPositions sharing the
            // order of backgrounds.
            pos.x = backgroundsPositions[i];
            backgrounds[i].transform.position = pos;
       }
    }

    public void MoveBackgrounds(float xDelta)
    {
        // Moves under 0.001 in magnitude are ignored.
        if(Mathf.Abs(xDelta) < 0.001)
        {
            return;
        }
        
        foreach (var bg in backgrounds)
        {
            MoveBackground(bg, xDelta);
        }
    }

    public void ResetCamera()
    {
        mainCamera = Camera.main;
        lastCameraPosition = mainCamera.transform.position;
    }

    private void MoveBackground(GameObject bg, float xDelta)
    {
        var pos = bg.transform.position;
        // Shift is z * parallaxFactor * xDelta: at z = 10, factor -0.07 and a camera move of 1, x
        // changes by -0.7; at z = 0 nothing moves.
        bg.transform.position = new Vector3(pos.x + pos.z * parallaxFactor * xDelta, pos.y, pos.z);
    }

    void Update ()
    {
        if(!mainCamera)
        {
            return;
        }

        float xDelta = mainCamera.transform.position.x - lastCameraPosition.x;
        lastCameraPosition = mainCamera.transform.position;

        backgrounds.ForEach(bg =>
        {
            // Skips backgrounds destroyed since the list was built, using Unity's null check on
            // destroyed objects.
            if (!bg)
            {
                return;
            }

            MoveBackground(bg, xDelta);
        });
    }
}

/*
 * Defines a closed 2D path through a root at local zero plus the editable points, shifted by a
 * root offset, and returns positions along it by distance travelled. Init rebuilds the shared
 * state (shapePoints, edgesLengths, pointsCount and totalLength) from points and rootOffset. Every
 * editing method changes points or rootOffset and then reruns Init as a coroutine.
 * AddPointAndRebuild makes the inserted point the new root and moves the transform there.
 * SelfOnValidate repairs empty, repeated or zero points, and OnDrawGizmos draws the loop in the
 * editor.
 */
using System;
using System.Collections;
using System.Linq;
using Core;
using UnityEngine;

public class CyclicPath : MonoBehaviourWrapper
{
    private float totalLength;
    private int pointsCount;
    public bool cyclicPathEditorEnabled;
    public Vector2[] points = new Vector2[1];
    /// <summary>
    /// Holds the root followed by every entry of points, all shifted by rootOffset.
    /// </summary>
    private Vector2[] shapePoints = new Vector2[2];
    private Vector2 rootOffset = new Vector2(0,0);
    /// <summary>
    /// Entry i is the length from corner i to the next corner; the last entry is the closing edge
    /// back to the root.
    /// </summary>
    private float[] edgesLengths = new float[2];
    /// <summary>
    /// A 1-based index into shapePoints, so 1 names points[0]; slot 0 is the root, which cannot be
    /// removed.
    /// </summary>
    public int removePointFromIndex = 1;

    protected override IEnumerator Init()
    {
        // Slot 0 is the root, so three entries in points give four corners and four edges.
        shapePoints = new Vector2[points.Length + 1];
        shapePoints[0] = Vector2.zero;
        points.CopyTo(shapePoints, 1);
        pointsCount = shapePoints.Length;

        for (int i = 0; i < pointsCount; i++)
        {
            shapePoints[i] += rootOffset;
        }
        
        edgesLengths = new float[pointsCount];
        totalLength = 0f;
        for (int i = 0; i < pointsCount - 1; i++)
        {
            edgesLengths[i] = Vector2.Distance(shapePoints[i], shapePoints[i + 1]);
            Log(" Odległość między: " + i + " a " + (i+1) +" - " + edgesLengths[i], "*");
            totalLength += edgesLengths[i];
        }

        // The closing edge from the last corner back to the root makes the path cyclic and is
        // counted in totalLength.
        edgesLengths[pointsCount - 1] = Vector2.Distance(shapePoints[pointsCount - 1], shapePoints[0]);
        totalLength += edgesLengths[pointsCount - 1];
        Log("Cała ścieżka ma długość: " + totalLength, "*");

        yield return null;
    }

    public bool CanRemovePoint()
    {
        return cyclicPathEditorEnabled && points.Length > 1;
    }

    public float GetTotalLength()
    {
        return totalLength;
    }

    public void AddPointAndRebuild(Vector2 startingPoint, float distanceFromCurrentStartingPoint)
    {
        var pos = 0;
        // Walk the edges, subtracting each length until the remaining distance fits on one; the
        // tolerance keeps a distance equal to an edge's length, up to rounding, on that edge
        // instead of moving on.
        while (distanceFromCurrentStartingPoint > edgesLengths[pos] + 0.000001)
        {
            distanceFromCurrentStartingPoint -= edgesLengths[pos++];
        }
        // The point goes after the start of the edge found. With edges 2, 3, 4 and distance 4, pos
        // becomes 1, so the point is inserted at index 2, between the second and third corners;
        // pos equal to the length means the closing edge, so the point is appended.
        Log("Nowe miejsce jest na indeksie : " + ++pos, "new");
        var tempList = shapePoints.ToList();
        if (pos == shapePoints.Length)
        {
            tempList.Add(startingPoint);
        }
        else
        {
            tempList.Insert(pos, startingPoint);
        }

        // Rotate the list so the new point comes first: [A, B, P, C] moves the entries before P to
        // the end, giving [P, C, A, B].
        var tempToMove = tempList.GetRange(0, tempList.IndexOf(startingPoint));
        tempList.AddRange(tempToMove);
        tempList.RemoveRange(0, tempToMove.Count);
        
        
        rootOffset = tempList[0];
        

        // Make the corners relative to the new root so it sits at zero; its former position
        // becomes rootOffset and the transform's position, and Init adds it back.
        Vector2 diff = Vector2.zero - tempList[0];
        for (var index = 0; index < tempList.Count; index++)
        {
            tempList[index] += diff;
        }

        points = tempList.GetRange(1, tempList.Count - 1).ToArray();
        transform.position = rootOffset;
        // Clears the flag so this move is not reported as a later transform change.
        transform.hasChanged = false;
        StartCoroutine(Init());
    }

    public void SetRootOffset(Vector2 rootOffset)
    {
        this.rootOffset = rootOffset;
        StartCoroutine(Init());
    }

    public Vector2 GetPositionAfterDistance(float distance)
    {
        // Wraps the distance into one lap, e.g. totalLength 9 and distance 11 give 2; a negative
        // remainder stays negative, and Lerp then clamps the result to the root.
        distance = distance % totalLength;
        var pos = 0;
        while (distance > edgesLengths[pos]+0.000001)
        {
            distance -= edgesLengths[pos++];
        }

        var ratio = distance / edgesLengths[pos];
        Log("Cała ścieżka: " + totalLength + " - Gdzie jestem na ścieżce: " + distance + " - Jestem na odcinku nr: " + pos + " - w pozycji: " + ratio + " pcount: " + pointsCount, "dist");
        // Default to the closing edge from the last corner to the root; any other edge runs from
        // corner pos to pos + 1.
        var start = shapePoints[pointsCount-1];
        var end = shapePoints[0];
        if (pos + 1 < pointsCount) {
            start = shapePoints[pos];
            end = shapePoints[pos + 1];
        }
        
        return Vector2.Lerp(start,end,ratio);
    }

    public void RemoveSelectedPoint()
    {
        var tempList = points.ToList();
        // Subtract one because the index counts the root as slot 0 of shapePoints.
        tempList.RemoveAt(removePointFromIndex-1);
        points = tempList.ToArray();

        StartCoroutine(Init());
    }

    public void ChangePointsOrder()
    {
        // The root stays first while the rest reverse, so the path is travelled the other way.
        Array.Reverse(points);
        StartCoroutine(Init());
    }
    
    protected override void SelfOnValidate()
    {
        // Guarantees at least one point, so the path has at least two corners.
        if (points.Length < 1) {
            points = new Vector2[1];
            points[0] = Vector2.one;
        }
        else {
            // Nudge a point that repeats its predecessor by (1, 1) so no inner edge has zero
            // length.
            for(var i = 0; i<points.Length - 1; i++) {
                if (points[i] == points[i + 1]) {
                    points[i + 1] = points[i] + Vector2.one;
                }
            }
        }
        
        // The root sits at zero before the offset is added, so a first or last point at zero would
        // give a zero-length edge to the root.
        if (points[0] == Vector2.zero) {
            points[0] = Vector2.one;
        }
        if (points[points.Length-1] == Vector2.zero) {
            points[points.Length - 1] = Vector2.one;
        }
        // Resets an index outside 1..points.Length to 1.
        if (removePointFromIndex < 1 || removePointFromIndex > points.Length) {
            removePointFromIndex = 1;
        }
    }

    private void OnDrawGizmos()
    {
        // Skips drawing until Init has built shapePoints.
        if (!initialized)
        {
            return;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(shapePoints[0],0.4f);
        Gizmos.color = Color.green;
        // The root is red, the first point green and later points blue; with editing enabled, the
        // corner selected for removal is cyan.
        if (cyclicPathEditorEnabled && removePointFromIndex==1) {
            Gizmos.color = Color.cyan;
        }
        Gizmos.DrawSphere(shapePoints[1],0.35f);
        Gizmos.DrawLine(shapePoints[0],shapePoints[1]);
        Gizmos.color = Color.blue;
        
        for (int i = 2; i < pointsCount; i++)
        {
            if (cyclicPathEditorEnabled) {
                if (i == removePointFromIndex) {
                    Gizmos.color = Color.cyan;
                }
                else {
                    Gizmos.color = Color.blue;
                }
            }
            Gizmos.DrawLine(shapePoints[i - 1],shapePoints[i]);
            Gizmos.DrawSphere(shapePoints[i],0.3f);
        }
        Gizmos.DrawLine(shapePoints[pointsCount - 1], shapePoints[0]);
    }
}

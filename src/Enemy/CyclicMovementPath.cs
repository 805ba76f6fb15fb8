/*
 * Moves an enemy around a closed loop of points, placing it at a distance along the loop of speed
 * times the player's x, so it circles as the player advances. UpdateEdges adds the closing edge
 * from the last point back to the first. In the editor, gizmos draw the loop and the current
 * position. An editor mode lets the start be shifted by a distance along the loop:
 * ApplyCyclicPathEditorChanges inserts a point there, rotates the list so that point comes first
 * and rebases all points on it. RemoveSelectedPoint deletes the point at removePointFromIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Enemy
{
    public class CyclicMovementPath : MovementPathBase
    {
        public float cyclicPathStartingPointOffset = 0;
        public bool cyclicPathEditorEnabled = false;
        public int removePointFromIndex = 1;

        private void Update()
        {
            Vector2 position = GetPositionAccordingToPlayer();

            if (!moving || IsDestroyed()) return;

            // Move is true only on frames where the position actually changed.
            animator.SetBool("Move", transform.position != (Vector3)position);
            // True while the enemy heads toward larger x.
            direction = transform.position.x <= position.x;
            transform.position = position;
        }

        public bool CanRemovePoint()
        {
            // Removal is only allowed while at least two points exist, so one point always
            // remains.
            return cyclicPathEditorEnabled && points.Length > 1;
        }


        public void AddPointAndRebuild(Vector2 startingPoint, float distanceFromCurrentStartingPoint)
        {
            // The index is the edge the distance falls on, after wrapping around the loop. The new
            // point goes right after that edge's start. Example: with edges 2, 3 and 4 and a
            // distance of 4, edge 0 is passed, 2 remains on edge 1, and the point is inserted at
            // index 2.
            int indexOfNewPoint = GetEdgeIndexAndDistanceOnEdge(distanceFromCurrentStartingPoint);

            indexOfNewPoint += 1;

            Log("Nowe miejsce jest na indeksie : " + indexOfNewPoint, "new");

            List<Vector2> newPoints = shapePoints.ToList();

            // A point on the closing edge gets index equal to the count, so it is appended after
            // the last point.
            if (indexOfNewPoint == shapePoints.Length)
            {
                newPoints.Add(startingPoint);
            }
            else
            { 
                newPoints.Insert(indexOfNewPoint, startingPoint);
            }

            // Rotates the list so the new point becomes index 0, keeping the loop order. Example:
            // [A,B,N,C] becomes [N,C,A,B].
            // IndexOf matches by value, so an existing point equal to the new one would move the
            // split to that earlier point.
            List<Vector2> toBeMoved = newPoints.GetRange(0, newPoints.IndexOf(startingPoint));

            newPoints.AddRange(toBeMoved);
            newPoints.RemoveRange(0, toBeMoved.Count);

            // The list holds world positions. Moving the object to the new start and shifting
            // every point by minus that start keeps each point's world position unchanged once
            // UpdatePoints adds the position back.
            rootOffset = newPoints[0];

            Vector2 offset = Vector2.zero - newPoints[0];

            for (int i = 0; i < newPoints.Count; i++)
            {
                newPoints[i] += offset;
            }

            points = newPoints.ToArray();
            transform.position = rootOffset;
            // Clearing the flag stops OnDrawGizmos from rebuilding again, since RefreshPath runs
            // right below.
            transform.hasChanged = false;

            RefreshPath();

        }

        public void RemoveSelectedPoint()
        {
            List<Vector2> newPoints = points.ToList();
            // SelfOnValidate keeps this index below the point count.
            newPoints.RemoveAt(removePointFromIndex);

            points = newPoints.ToArray(); 

            RefreshPath();
        }
        protected override void SelfOnValidate()
        {
            base.SelfOnValidate();

            // The editor offset wraps: going below zero jumps to the full length, and going past
            // the full length returns to zero.
            if (cyclicPathStartingPointOffset < 0)
            {
                cyclicPathStartingPointOffset = totalLength; 
            } else if (cyclicPathStartingPointOffset > totalLength)
            {
                cyclicPathStartingPointOffset = 0;
            }

            if (points.Length < 1)
            {
                points = new Vector2[1];
                points[0] = Vector2.zero;
            }


            if (removePointFromIndex >= points.Length)
            {
                removePointFromIndex = 0;
            }
        }

        protected override void UpdateEdges()
        {
            // A loop has as many edges as points. For three points these are 0-1, 1-2 and 2-0. The
            // base fills every edge but the last, which is added below.
            edgesLengths = new float[shapePoints.Length];
            base.UpdateEdges();

            edgesLengths[points.Length - 1] = Vector2.Distance(shapePoints[points.Length - 1], shapePoints[0]);
            totalLength += edgesLengths[points.Length - 1];

            Log("Cała ścieżka ma długość: " + totalLength, "*");
        }


        Vector2 GetPositionAccordingToPlayer() 
        {
            return GetPositionAfterDistance(speed * GetPlayerX());
        }

        Vector2 GetPositionInEditMode()
        {
          // Preview of the shifted start point, the offset being a distance along the path, as
          // AddPointAndRebuild takes it.
          return GetPositionAfterDistance(speed * GetPlayerX() + cyclicPathStartingPointOffset);
        }

        private void OnDrawGizmos()
        {
            // this part is not being run when the game is running
            if (Application.isPlaying) return;

            // Keeps the preview in step when the object is moved in the editor.
            if (transform.hasChanged)
                RefreshPath();


            Gizmos.color = Color.blue;

            for (int i = 0; i < shapePoints.Length; ++i)
            {
                if (cyclicPathEditorEnabled)
                {
                    if (i == removePointFromIndex)
                    {
                        Gizmos.color = Color.cyan;
                    }
                    else
                    {
                        Gizmos.color = Color.blue;
                    }
                }
             
                
                if (i > 0)
                {
                    Gizmos.DrawLine(shapePoints[i - 1], shapePoints[i]);
                }
               
                Gizmos.DrawSphere(shapePoints[i], 0.3f);
            }

            Vector2 gizmopos = GetPositionAccordingToPlayer();
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(gizmopos, 0.4f);

            // The loop above only joins consecutive points, so the closing edge is drawn here.
            Gizmos.DrawLine(shapePoints[points.Length - 1], shapePoints[0]);


            if (cyclicPathEditorEnabled)
            {
                gizmopos = GetPositionInEditMode();
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(gizmopos, 0.2f);

                if (removePointFromIndex == 1)
                {
                    Gizmos.color = Color.cyan;
                }
            }
        }


        public bool ApplyCyclicPathEditorChanges()
        {
            // Runs only while the editor mode is on and the start has actually been shifted.
            if (cyclicPathEditorEnabled == true && cyclicPathStartingPointOffset != 0)
            {
                // The pivot, whose x GetPlayerX reads.
                playerObj = GameObjects.GetPlayer().transform.gameObject;
                Vector3 playerPos = playerObj.transform.position;
                // AddPointAndRebuild finds the edge from the offset alone, while
                // GetPositionInEditMode also adds speed times the player's x. Zeroing the player's
                // position lets the two agree, and the saved position is put back afterwards.
                playerObj.transform.position = Vector3.zero;
                AddPointAndRebuild(GetPositionInEditMode(), cyclicPathStartingPointOffset);
                // Clearing the editor state here keeps the rebuilt loop from being shifted a
                // second time.
                cyclicPathEditorEnabled = false;
                cyclicPathStartingPointOffset = 0;
                playerObj.transform.position = playerPos;
                return true;
            }

            return false;
        }
    }
}

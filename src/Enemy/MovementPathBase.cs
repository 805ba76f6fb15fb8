/*
 * Shared path geometry for enemies that follow a line of points. The points are stored relative to
 * the object's position. RefreshPath turns them into world-space shapePoints and per-edge lengths
 * whose sum is totalLength. Subclasses size edgesLengths before calling the base UpdateEdges,
 * which fills one entry per consecutive pair. GetPositionAfterDistance wraps a distance by the
 * total length, walks the edges to find the one it lands on and interpolates along that edge.
 * Reset returns the object to its starting local position and enables movement, and StopMoving
 * ends it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Enemy
{
    public class MovementPathBase : MonoBehaviourWrapper
    {
        protected bool direction;
        protected float totalLength;
        public Vector2[] points = new Vector2[1];
        public float speed = 2f;

        /// <summary>
        /// Resized by each subclass in UpdateEdges before the base fills it.
        /// </summary>
        protected float[] edgesLengths = new float[2];
        protected Vector2[] shapePoints = new Vector2[1];

        protected GameObject playerObj;
        protected Vector2 rootOffset = new Vector2(0, 0);
        protected bool moving;
        protected bool doneMoving = false;
        protected Animator animator;


        protected Player.Player player => GameObjects.GetPlayer();

        private Vector3 startPos;

        public void Awake()
        {
            // Captured before anything moves the object, so Reset can return it here.
            startPos = transform.localPosition;

            // Builds the path in Awake, so the geometry exists before Start calls Reset.
            RefreshPath();
            animator = GetComponent<Animator>();
            if (!animator)
                animator = GetComponentInChildren<Animator>();
        }

        public void Start()
        {
            Reset();
        }

        public virtual void Reset()
        {
            direction = false;
            moving = true;
            doneMoving = false;
            transform.localPosition = startPos;
        }

        protected virtual void RefreshPath()
        {
            UpdatePoints();
            UpdateEdges();
        }

        public float GetTotalLength()
        {
            return totalLength;
        }

        public static int GetEdgeIndexAndDistanceOnEdge(float distance, float[] edgesLength)
        {
            float total = edgesLength.Sum();
            // The extra 0.001 keeps a distance equal to the total at the end rather than wrapping
            // it to zero. Example: with a total of 10, a distance of 10 stays 10, and 12 becomes
            // about 1.999.
            distance %= total + 0.001f;
            return GetEdgeIndexAndDistanceOnEdge(ref distance, edgesLength);
        }

        public static int GetEdgeIndexAndDistanceOnEdge(ref float distance, float[] edgesLengths)
        {
            if (edgesLengths.Length == 0) return 0;

            int index = 0;
            // The 0.001 tolerance keeps a distance that lands on an edge's end on that edge.
            // Example: with edges 2 and 3 and a distance of 4, edge 0 is passed, and the call
            // returns index 1 with 2 left.
            while (distance > edgesLengths[index] + 0.001f)
            {
                distance -= edgesLengths[index++];
            }
            return index;
        }

        protected int GetEdgeIndexAndDistanceOnEdge(float distance)
        {
            return GetEdgeIndexAndDistanceOnEdge(distance, edgesLengths);
        }

        protected int GetEdgeIndexAndDistanceOnEdge(ref float distance)
        {
            return GetEdgeIndexAndDistanceOnEdge(ref distance, edgesLengths);
        }

        public bool getDirection()
        {
            return direction;
        }

        public static float GetPositionAfterDistance(float distance, float[] edgesLengths, ref int index)
        {
            float total = edgesLengths.Sum();
            distance %= total + 0.001f; // correct for when distance exceeds totalLength 
            index = GetEdgeIndexAndDistanceOnEdge(ref distance, edgesLengths); // move to next edge with spare distance 
            // The fraction along the found edge. In the example above this is 2/3.
            return distance / edgesLengths[index];
        }

        public Vector2 GetPositionAfterDistance(float distance)
        {
            // A single point has no edges to walk.
            if (shapePoints.Length == 1)
                return shapePoints[0];

            int index = 0;
            float positionToLerp = GetPositionAfterDistance(distance, edgesLengths, ref index);

            Log("Cała ścieżka: " + totalLength + " - Gdzie jestem na ścieżce: " + distance +
                " - Jestem na odcinku nr: " + index + " - w pozycji: " + positionToLerp + " pcount: " + shapePoints.Length, "dist");
            // The default is the closing edge from the last point to the first, which only a
            // looping path measures.
            Vector2 edgeStart = shapePoints[shapePoints.Length - 1];
            Vector2 edgeEnd = shapePoints[0];
            if (index + 1 < shapePoints.Length)
            {
                edgeStart = shapePoints[index];
                edgeEnd = shapePoints[index + 1];

            }
            // Lerp clamps the fraction to between 0 and 1, so a negative distance yields the first
            // point.
            return Vector2.Lerp(edgeStart, edgeEnd, positionToLerp);
        }


        public void ChangePointsOrder()
        {
            // After reversing, every point is shifted by the old first point minus the old last
            // point, so the new first point sits where the old first was. Example: (0,0) and (4,0)
            // become (0,0) and (-4,0).
            System.Array.Reverse(points);

            if (points.Length > 1)
            {
                Vector2 offset = points[points.Length - 1] - points[0];
                for (int i = 0; i < points.Length; ++i)
                {
                    points[i] += offset;
                }
            }

            RefreshPath();
        }

        protected override void SelfOnValidate()
        {
            if (points.Length < 1)
            {
                points = new Vector2[1];
                points[0] = Vector2.zero;
            }

        }

        protected float GetPlayerX()
        {
            // With no player, every path sits at distance zero.
            return GameObjects.GetPlayer() ? GameObjects.GetPlayerX() : 0;
        }

        protected void UpdatePoints()
        {
            // The world position of the object is the anchor added to every stored point.
            rootOffset = transform.position;

            shapePoints = new Vector2[points.Length];
            points.CopyTo(shapePoints, 0);

            for (int i = 0; i < points.Length; ++i)
                shapePoints[i] += rootOffset;
        }

        protected virtual void UpdateEdges()
        {
            // Recomputed from scratch, since subclasses add to it after this call.
            totalLength = 0;
            for (int i = 0; i < shapePoints.Length - 1; ++i)
            {
                edgesLengths[i] = Vector2.Distance(shapePoints[i], shapePoints[i + 1]);
                Log(" Odległość między: " + (i) + " a " + (i + 1) + " - " + edgesLengths[i], "*");
                totalLength += edgesLengths[i];
            }
        }

        public bool IsDoneMoving()
        {
            return doneMoving; 
        }

        public void StopMoving()
        {
            doneMoving = true;
            moving = false;
        }
    }
}

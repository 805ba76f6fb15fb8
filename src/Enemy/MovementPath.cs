/*
 * Moves an enemy once along an open line of points. The distance along the path is speed times how
 * far the player's x is past the trigger object's x. Before the trigger and past the end, the
 * enemy stays where it is. On passing the end, the Move animator bool is cleared and doneMoving is
 * set once. Reset turns each vertexActions entry into a fresh VertexAction, and each fires once
 * when the distance passes the summed length of the edges before its vertex. Gizmos preview the
 * path and the position for the current player x.
 */
using System.Linq;
using UnityEngine;

namespace Enemy
{
    public class MovementPath : MovementPathBase
    {
        public GameObject trigger;
        protected bool animatorSetToMoving = false;

        /// <summary>
        /// An enemy action that runs when the enemy reaches the vertex of that index.
        /// </summary>
        [System.Serializable]
        public class VertexActionSetting
        {
            public int vertex;
            public Action action;
        }

        public VertexActionSetting[] vertexActions = new VertexActionSetting[0];
        // The actions still to run on this run; each runs once and is created again on a reset.
        private VertexAction[] pendingActions = new VertexAction[0];

        /// <summary>
        /// Without a trigger, movement starts at player x 0.
        /// </summary>
        protected float TriggerOffset => trigger == null ? 0f : trigger.transform.position.x;

        public override void Reset()
        {
            base.Reset();
            animatorSetToMoving = false;
            // Built in the same order as vertexActions, so index i matches in both arrays. A null
            // from GetAction never fires.
            pendingActions = System.Array.ConvertAll(vertexActions, setting => VertexAction.GetAction(setting.action));
        }

        private void Update()
        {

            if (!moving || IsDestroyed()) return;
            float distance = speed * (GetPlayerX() - TriggerOffset);
            Move(distance);
            RunVertexActions(distance);
        }

        /// <summary>
        /// Runs the pending action of each vertex the enemy has reached.
        /// </summary>
        private void RunVertexActions(float distance)
        {
            for (int i = 0; i < pendingActions.Length; i++)
            {
                // Example: with edges 3 and 4, vertex 2 fires once the distance passes 7, and
                // vertex 0 fires as soon as the distance is positive.
                if (pendingActions[i] != null && distance > edgesLengths.Take(vertexActions[i].vertex).Sum())
                {
                    pendingActions[i].Action(gameObject);
                    pendingActions[i] = null;
                }
            }
        }

        protected void Move(float distance)
        {
            if (0 < distance && distance < totalLength)
            {
                var position = GetPositionAfterDistance(distance);
                direction = transform.position.x <= position.x;
                transform.position = position;
                // The Move bool is set once per run, not every frame.
                if (animatorSetToMoving) return;

                if (GameObjects.AnimatorHasParam(animator, "Move")) animator.SetBool("Move", true);
                animatorSetToMoving = true;
            }
            else
            {
                if (distance > totalLength)
                {
                    // The guard keeps the end-of-path step to a single run.
                    if (!doneMoving)
                    {
                        if (GameObjects.AnimatorHasParam(animator, "Move")) animator.SetBool("Move", false);
                        animatorSetToMoving = false;
                        doneMoving = true;
                    }
                }

            }
        }

        protected override void SelfOnValidate()
        {
            if (points.Length < 1)
            {
                points = new Vector2[1];
                points[0] = Vector2.zero;
            }

        }

        protected override void UpdateEdges()
        {

            // An open path has one edge fewer than it has points.
            edgesLengths = new float[shapePoints.Length - 1];
            base.UpdateEdges();
            Log("Cała ścieżka ma długość: " + totalLength, "*");
        }

        public Vector2 GetGizmoPositionAccordingToPlayer()
        {
            return GetGizmoPosition(GetPlayerX());
        }

        public Vector2 GetGizmoPosition(float distance)
        {
            float offset = distance - TriggerOffset;

            if (offset > 0)
            {
                // The offset is measured in player x, and totalLength divided by speed is the
                // player travel that covers the path. Example: length 10 and speed 2 reach the end
                // 5 units past the trigger.
                if (offset < totalLength / speed)
                {
                    return GetPositionAfterDistance(speed * offset);
                }
                else
                {
                    // The wrapping margin in the base leaves the full length at the end point
                    // instead of wrapping it to the start.
                    return GetPositionAfterDistance(totalLength);
                }
            }
            else
            {
                return GetPositionAfterDistance(0);
            }
        }

        protected void OnDrawGizmos()
        {
            // this part is not being run when the game is running
            if (Application.isPlaying) return;

            if (transform.hasChanged || (trigger != null && trigger.transform.hasChanged))
                RefreshPath();


            Gizmos.color = Color.blue;

            for (int i = 0; i < shapePoints.Length; ++i)
            {
                if (i > 0)
                {
                    Gizmos.DrawLine(shapePoints[i - 1], shapePoints[i]);
                }

                Gizmos.DrawSphere(shapePoints[i], 0.3f);
            }

            Vector2 gizmopos = GetGizmoPositionAccordingToPlayer();
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(gizmopos, 0.4f);

            if (trigger != null && points.Length > 1)
            { 
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(trigger.transform.position, 0.2f);
            }
        }

        public float PlayerPosAfterMove()
        {
            // The player x at which this path's movement ends.
            return TriggerOffset + totalLength / speed;
        }

        public float PosAfterMove()
        {
            // The x of the path's end, sampled just short of the full length.
            return GetPositionAfterDistance(totalLength - 0.000001f).x;
        }
    }
}

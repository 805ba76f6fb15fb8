// Stand-in for UnityEngine 2D physics (colliders, Rigidbody2D, Physics2D queries and trigger messages) and the 3D Collider type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class LayerMask
    {
        /// <summary>The layers the stand-in knows: "Default" (0) and "Ground" (8).</summary>
        public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : layerName == "Ground" ? 8 : -1;
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>World box: offset and size scaled by the transform's lossyScale, around its position (z size 0).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, p = transform.position;
                Vector2 size = Size(new Vector2(Math.Abs(s.x), Math.Abs(s.y)));
                return new Bounds(new Vector3(p.x + offset.x * s.x, p.y + offset.y * s.y, p.z), new Vector3(size.x, size.y, 0));
            }
        }

        protected abstract Vector2 Size(Vector2 scale);

        /// <summary>The Rigidbody2D on this object or the nearest parent holding one.</summary>
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        protected override Vector2 Size(Vector2 scale) => new Vector2(size.x * scale.x, size.y * scale.y);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        protected override Vector2 Size(Vector2 scale) => Vector2.one * (2 * radius * Math.Max(scale.x, scale.y));
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public Collider2D collider;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    /// <summary>Shapes are their axis-aligned bounds. Trigger pairs are found after each fixed step.</summary>
    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Active()
        {
            var list = new List<Collider2D>();
            foreach (var o in Object.FindObjectsOfType(typeof(Collider2D)))
                if (o is Collider2D c && c.isActiveAndEnabled) list.Add(c);
            return list;
        }

        /// <summary>The nearest collider on the mask's layers crossed by the ray (triggers included); a miss has point zero and no collider.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hit = new RaycastHit2D();
            float best = float.PositiveInfinity;
            foreach (var c in Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float enter = 0, exit = distance;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref enter, ref exit) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref enter, ref exit)) continue;
                if (enter < best)
                {
                    best = enter;
                    hit = new RaycastHit2D { point = origin + d * enter, distance = enter, collider = c };
                }
            }
            return hit;
        }

        static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            enter = Math.Max(enter, t1);
            exit = Math.Min(exit, t2);
            return enter <= exit;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        /// <summary>After a fixed step: pairs of overlapping colliders, at least one a trigger and at least
        /// one with a Rigidbody2D (not the same one), get OnTriggerEnter2D, then OnTriggerStay2D on each later
        /// step, and OnTriggerExit2D once they part or one stops taking part.</summary>
        internal static void StepTriggers()
        {
            var cols = Active();
            var boxes = cols.ConvertAll(c => c.bounds);
            var bodies = cols.ConvertAll(c => c.attachedRigidbody);
            var now = new HashSet<(Collider2D, Collider2D)>();
            var events = new List<(string, Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Bounds ba = boxes[i], bb = boxes[j];
                    if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y) continue;
                    if ((!a.isTrigger && !b.isTrigger) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || ignored.Contains((a, b))) continue;
                    var pair = touching.Contains((b, a)) ? (b, a) : (a, b);
                    now.Add(pair);
                    events.Add((touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D", pair.Item1, pair.Item2));
                }
            foreach (var pair in touching)
                if (!now.Contains(pair)) events.Add(("OnTriggerExit2D", pair.Item1, pair.Item2));
            touching = now;
            foreach (var (message, a, b) in events)
            {
                Notify(a, message, b);
                Notify(b, message, a);
            }
        }

        /// <summary>Sends the message to the collider's object and, if another, to the object holding its Rigidbody2D.</summary>
        static void Notify(Collider2D self, string message, Collider2D other)
        {
            if (!self) return;
            GameObject go = self.gameObject;
            StandIn.Host.Send(go, message, other);
            GameObject bodyObject = self.attachedRigidbody?.gameObject;
            if (bodyObject != null && bodyObject != go) StandIn.Host.Send(bodyObject, message, other);
        }
    }
}

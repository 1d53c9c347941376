// Stand-in for the Unity engine (UnityEngine): plain 2D physics - bodies move by their velocity,
// axis-aligned boxes report trigger and collision enter/exit, queries test the same boxes. No
// gravity and no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public class Rigidbody2D : Component
    {
        internal Vector2? pendingMove;

        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position) => pendingMove = position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            linearVelocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        internal abstract (Vector2 min, Vector2 max) Box();

        internal Rigidbody2D attachedBody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody2D>() is Rigidbody2D rb) return rb;
                return null;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 offset { get; set; }

        internal override (Vector2 min, Vector2 max) Box()
        {
            Vector3 scale = transform.lossyScale;
            var center = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            var half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) / 2f;
            return (center - half, center + half);
        }
    }

    public class PlatformEffector2D : Behaviour
    {
        public float rotationalOffset { get; set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        static (Collider2D, Collider2D) Pair(Collider2D a, Collider2D b) => a.id < b.id ? (a, b) : (b, a);

        static (int, int) Layers(int layer1, int layer2) => (Math.Min(layer1, layer2), Math.Max(layer1, layer2));

        static List<Collider2D> Colliders() => Host.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        static bool Overlap((Vector2 min, Vector2 max) a, (Vector2 min, Vector2 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        internal static void Clear()
        {
            touching.Clear();
            ignored.Clear();
            ignoredLayers.Clear();
        }

        /// <summary>The layer collision matrix of the project's settings.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) ignoredLayers.Add(Layers(layer1, layer2));
            else ignoredLayers.Remove(Layers(layer1, layer2));
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(collider1, collider2));
            else ignored.Remove(Pair(collider1, collider2));
        }

        /// <summary>
        /// The angle is ignored in this stub, so the query box is always axis-aligned; Unity
        /// rotates the box by that angle.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Colliders().FirstOrDefault(c => InMask(c, layerMask) && Overlap(c.Box(), (point - size / 2f, point + size / 2f)));

        /// <summary>Nearest box on the mask along the ray; a ray starting inside a box hits it at once.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            foreach (Collider2D c in Colliders().Where(c => InMask(c, layerMask)))
            {
                var (min, max) = c.Box();
                // The direction is not normalised in this stub, so distance and enter are measured
                // in multiples of the direction's length; Unity normalises the direction, so its
                // distance is in world units.
                float enter = 0f, exit = distance;
                if (!Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) ||
                    !Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit) || enter >= best.distance) continue;
                best = new RaycastHit2D { collider = c, distance = enter, point = origin + direction * enter };
            }
            return best.collider != null ? best : default;
        }

        static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-8f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        /// <summary>One physics step: bodies move, then the boxes that start or stop overlapping get Enter or Exit.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D rb in Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
            {
                if (!rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                Vector2 move = rb.pendingMove.HasValue ? rb.pendingMove.Value - rb.position : rb.linearVelocity * dt;
                rb.pendingMove = null;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) move.x = 0f;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) move.y = 0f;
                rb.transform.position += (Vector3)move;
                if ((rb.constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && rb.angularVelocity != 0f)
                    rb.transform.rotation = Quaternion.Euler(0f, 0f, rb.angularVelocity * dt) * rb.transform.rotation;
            }

            List<Collider2D> colliders = Colliders();
            var boxes = colliders.ConvertAll(c => c.Box());
            var simulated = colliders.ConvertAll(c => c.attachedBody is Rigidbody2D rb && rb.simulated);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || ignored.Contains(Pair(a, b)) ||
                        ignoredLayers.Contains(Layers(a.gameObject.layer, b.gameObject.layer))) continue;
                    if (!simulated[i] && !simulated[j]) continue;
                    if (Overlap(boxes[i], boxes[j])) now.Add(Pair(a, b));
                }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList()) Report(a, b, "Enter");
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList())
                if (a && b) Report(a, b, "Exit");
            touching = now;
        }

        static void Report(Collider2D a, Collider2D b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                // Messages go only to each collider's own GameObject in this stub; Unity also
                // sends them to the GameObject of the attached Rigidbody2D.
                Host.SendToObject(a.gameObject, "OnTrigger" + phase + "2D", b);
                Host.SendToObject(b.gameObject, "OnTrigger" + phase + "2D", a);
                return;
            }
            Host.SendToObject(a.gameObject, "OnCollision" + phase + "2D", Contact(a, b));
            Host.SendToObject(b.gameObject, "OnCollision" + phase + "2D", Contact(b, a));
        }

        // The normal points from the other box toward this one, along the axis of least overlap.
        static Collision2D Contact(Collider2D self, Collider2D other)
        {
            var (sMin, sMax) = self.Box();
            var (oMin, oMax) = other.Box();
            float overlapX = Math.Min(sMax.x, oMax.x) - Math.Max(sMin.x, oMin.x);
            float overlapY = Math.Min(sMax.y, oMax.y) - Math.Max(sMin.y, oMin.y);
            Vector2 d = (sMin + sMax) / 2f - (oMin + oMax) / 2f;
            Vector2 normal = overlapX < overlapY ? new Vector2(Mathf.Sign(d.x), 0f) : new Vector2(0f, Mathf.Sign(d.y));
            return new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { normal = normal } } };
        }
    }
}

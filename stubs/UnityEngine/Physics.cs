// A stand-in for Unity's engine: box colliders, rays and triggers, in plain geometry with no
// physics engine. Boxes are axis-aligned; rotation is ignored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Vector3 Size { get { return transform.localScale; } }
    }

    /// <summary>Centred on the object; its size is the object's scale times size.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Only local scale counts, so a parent's scale is ignored, unlike Unity, whose box takes
        /// the world scale.
        /// </summary>
        internal override Vector3 Size { get { return Vector3.Scale(transform.localScale, size); } }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        static IEnumerable<Collider> Colliders()
        {
            return Engine.Live().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();
        }

        /// <summary>
        /// Hits come back sorted nearest first, while Unity's RaycastAll gives them in no set
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray) { return Cast(ray.origin, ray.direction, float.MaxValue).ToArray(); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return RaycastAll(new Ray(origin, direction)); }

        /// <summary>The nearest collider crossed between the two points.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit)
        {
            hit = Cast(start, (end - start).normalized, Vector3.Distance(start, end)).FirstOrDefault();
            return hit.collider != null;
        }

        /// <summary>Every collider crossed, nearest first; one holding the origin is not hit.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float length)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            foreach (Collider c in Colliders())
            {
                Vector3 p = c.transform.position;
                Vector3 s = c.Size;
                float[] min = { p.x - Math.Abs(s.x) / 2, p.y - Math.Abs(s.y) / 2, p.z - Math.Abs(s.z) / 2 };
                float[] max = { p.x + Math.Abs(s.x) / 2, p.y + Math.Abs(s.y) / 2, p.z + Math.Abs(s.z) / 2 };
                float near = float.MinValue, far = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < min[i] || o[i] > max[i])
                        {
                            far = -1;
                        }
                        continue;
                    }
                    float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near >= 0 && near <= far && near <= length)
                {
                    hits.Add(new RaycastHit { point = origin + direction * near, distance = near, collider = c });
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 d = a.transform.position - b.transform.position;
            Vector3 s = (a.Size + b.Size) / 2;
            return Math.Abs(d.x) < Math.Abs(s.x) && Math.Abs(d.y) < Math.Abs(s.y) && Math.Abs(d.z) < Math.Abs(s.z);
        }

        /// <summary>Sends OnTriggerEnter and OnTriggerExit to both objects as overlaps start and end.</summary>
        internal static void CheckTriggers()
        {
            // Trigger messages go out with no Rigidbody on either object, unlike Unity, which
            // needs a Rigidbody on one of them before it sends OnTriggerEnter or OnTriggerExit.
            List<Collider> all = Colliders().ToList();
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider t in all.Where(c => c.isTrigger))
            {
                foreach (Collider other in all.Where(c => c.gameObject != t.gameObject && Overlap(t, c)))
                {
                    now.Add(new KeyValuePair<Collider, Collider>(t, other));
                }
            }
            foreach (KeyValuePair<Collider, Collider> pair in now.Where(p => !touching.Contains(p)))
            {
                Tell(pair, "OnTriggerEnter");
            }
            foreach (KeyValuePair<Collider, Collider> pair in touching.Where(p => !now.Contains(p) && p.Key && p.Value))
            {
                Tell(pair, "OnTriggerExit");
            }
            touching = now;
        }

        static void Tell(KeyValuePair<Collider, Collider> pair, string message)
        {
            foreach (MonoBehaviour b in pair.Key.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Send(b, message, pair.Value);
            }
            foreach (MonoBehaviour b in pair.Value.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Send(b, message, pair.Key);
            }
        }
    }
}

// Stand-in for the Unity engine: 2D physics with axis-aligned boxes only (gravity, push-out, one-way platforms,
// triggers, raycasts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Static
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep,
        StartAwake,
        StartAsleep
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public RigidbodySleepMode2D sleepMode;
        public RigidbodyType2D bodyType;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal virtual Vector2 Half => Vector2.zero;
        internal Vector2 Center => (Vector2)transform.position + offset;
        internal bool Dynamic => GetComponent<Rigidbody2D>() is Rigidbody2D body && body.bodyType == RigidbodyType2D.Dynamic;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 Half => size * 0.5f;
    }

    /// <summary>Makes its collider one-way: solid only for a body moving against its surface normal.</summary>
    public class PlatformEffector2D : Behaviour
    {
        public float rotationalOffset;
    }

    public class Collision2D
    {
        public readonly GameObject gameObject;
        public readonly Collider2D collider;

        internal Collision2D(Collider2D other)
        {
            gameObject = other.gameObject;
            collider = other;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Rigidbody2D rigidbody => collider ? collider.GetComponent<Rigidbody2D>() : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        /// <summary>The nearest box on a layer in the mask that the segment touches; an origin inside a box hits it.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (Collider2D box in Colliders())
            {
                float enter = 0f, exit = distance;
                if ((layerMask & (1 << box.gameObject.layer)) != 0
                    && Slab(origin.x, direction.x, box.Center.x, box.Half.x, ref enter, ref exit)
                    && Slab(origin.y, direction.y, box.Center.y, box.Half.y, ref enter, ref exit)
                    && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = box;
                }
            }
            return hit;
        }

        private static bool Slab(float origin, float direction, float center, float half, ref float enter, ref float exit)
        {
            if (direction == 0)
            {
                return Math.Abs(origin - center) <= half;
            }
            float a = (center - half - origin) / direction, b = (center + half - origin) / direction;
            enter = Math.Max(enter, Math.Min(a, b));
            exit = Math.Min(exit, Math.Max(a, b));
            return enter <= exit;
        }

        private static List<Collider2D> Colliders() => Host.Live<Collider2D>().Where(c => c.enabled).ToList();

        private static Vector2 Overlap(Collider2D a, Collider2D b)
        {
            Vector2 apart = a.Center - b.Center;
            return new Vector2(a.Half.x + b.Half.x - Math.Abs(apart.x), a.Half.y + b.Half.y - Math.Abs(apart.y));
        }

        /// <summary>Moves the Dynamic bodies, pushes them out of solid boxes and sends the collision and trigger messages.</summary>
        internal static void Step()
        {
            List<Collider2D> colliders = Colliders();
            foreach (Rigidbody2D body in Host.Live<Rigidbody2D>().Where(b => b.bodyType == RigidbodyType2D.Dynamic))
            {
                body.velocity.y -= 9.81f * body.gravityScale * Time.deltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
                foreach (Collider2D own in colliders.Where(c => c.gameObject == body.gameObject && !c.isTrigger))
                {
                    foreach (Collider2D solid in colliders.Where(c => !c.isTrigger && !c.Dynamic && !ignored.Contains((own, c))))
                    {
                        Push(body, own, solid);
                    }
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Vector2 overlap = Overlap(a, b);
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && (a.Dynamic || b.Dynamic)
                        && overlap.x > 0 && overlap.y > 0)
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach ((Collider2D a, Collider2D b) in now)
            {
                if (!touching.Contains((a, b)))
                {
                    Both(a, b, "OnTriggerEnter2D");
                }
                Both(a, b, "OnTriggerStay2D");
            }
            foreach ((Collider2D a, Collider2D b) in touching.Where(pair => !now.Contains(pair)))
            {
                Both(a, b, "OnTriggerExit2D");
            }
            touching = now;
        }

        private static void Both(Collider2D a, Collider2D b, string message)
        {
            Host.SendTo(a.gameObject, message, b);
            Host.SendTo(b.gameObject, message, a);
        }

        private static void Push(Rigidbody2D body, Collider2D own, Collider2D solid)
        {
            Vector2 overlap = Overlap(own, solid), apart = own.Center - solid.Center;
            if (overlap.x <= 0 || overlap.y <= 0)
            {
                return;
            }
            PlatformEffector2D effector = solid.GetComponent<PlatformEffector2D>();
            if (effector)
            {
                double angle = effector.rotationalOffset * Math.PI / 180;
                if (-Math.Sin(angle) * body.velocity.x + Math.Cos(angle) * body.velocity.y >= 0)
                {
                    return;
                }
            }
            if (overlap.x < overlap.y)
            {
                body.transform.position += new Vector3(apart.x < 0 ? -overlap.x : overlap.x, 0);
                body.velocity.x = 0;
            }
            else
            {
                body.transform.position += new Vector3(0, apart.y < 0 ? -overlap.y : overlap.y);
                body.velocity.y = 0;
            }
            Host.SendTo(body.gameObject, "OnCollisionStay2D", new Collision2D(solid));
            Host.SendTo(solid.gameObject, "OnCollisionStay2D", new Collision2D(own));
        }
    }
}

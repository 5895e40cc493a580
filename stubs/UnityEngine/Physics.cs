// Stand-in for Unity's physics (colliders, ray and sphere casts, CharacterController): plain geometry
// so the game builds and runs without the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Collider collider => hitCollider;
        public Transform transform => hitCollider != null ? hitCollider.transform : null;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    // A collider's shape in world space: an oriented box, or a "round" shape (every point within r of
    // the segment a-b: a sphere when a == b, else a capsule).
    internal struct Shape
    {
        public bool valid, box;
        public Vector3 c, ax, ay, az, e;   // box: centre, unit axes, half extents
        public Vector3 a, b;               // round: segment
        public float r;

        public static Shape Box(Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 e) =>
            new Shape { valid = true, box = true, c = c, ax = ax, ay = ay, az = az, e = e };
        public static Shape Round(Vector3 a, Vector3 b, float r) =>
            new Shape { valid = true, a = a, b = b, c = (a + b) * 0.5f, r = r };

        public void Extent(out Vector3 min, out Vector3 max)
        {
            if (box)
            {
                var h = new Vector3(
                    MathF.Abs(ax.x) * e.x + MathF.Abs(ay.x) * e.y + MathF.Abs(az.x) * e.z,
                    MathF.Abs(ax.y) * e.x + MathF.Abs(ay.y) * e.y + MathF.Abs(az.y) * e.z,
                    MathF.Abs(ax.z) * e.x + MathF.Abs(ay.z) * e.y + MathF.Abs(az.z) * e.z);
                min = c - h; max = c + h;
            }
            else
            {
                min = new Vector3(MathF.Min(a.x, b.x) - r, MathF.Min(a.y, b.y) - r, MathF.Min(a.z, b.z) - r);
                max = new Vector3(MathF.Max(a.x, b.x) + r, MathF.Max(a.y, b.y) + r, MathF.Max(a.z, b.z) + r);
            }
        }

        public Vector3 ToLocal(Vector3 p) { Vector3 d = p - c; return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)); }
        public Vector3 FromLocal(Vector3 l) => c + ax * l.x + ay * l.y + az * l.z;
        public Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;

        // The point of the (solid) shape nearest to p; p itself when p is inside.
        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 l = ToLocal(p);
                return FromLocal(new Vector3(Math.Clamp(l.x, -e.x, e.x), Math.Clamp(l.y, -e.y, e.y), Math.Clamp(l.z, -e.z, e.z)));
            }
            Vector3 q = Geo.ClosestOnSegment(p, a, b), d = p - q;
            float len = d.magnitude;
            return len <= r ? p : q + d * (r / len);
        }

        public float Distance(Vector3 p) => (p - Closest(p)).magnitude;
    }

    internal static class Geo
    {
        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
        }

        // Closest points between segments p1-q1 and p2-q2.
        public static void ClosestSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
            if (a < 1e-12f && e < 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a < 1e-12f) { s = 0f; t = Math.Clamp(f / e, 0f, 1f); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                    else if (t > 1f) { t = 1f; s = Math.Clamp((b - c) / a, 0f, 1f); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        // Ray (unit direction d) against a sphere; the origin is outside.
        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = MathF.Max(0f, -b - MathF.Sqrt(disc));
            return true;
        }

        // Ray against the capsule around a-b; the origin is outside.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 n = ab / len, m = o - a;
                float dn = Vector3.Dot(d, n), mn = Vector3.Dot(m, n);
                Vector3 dp = d - n * dn, mp = m - n * mn;
                float A = dp.sqrMagnitude;
                if (A > 1e-12f)
                {
                    float B = Vector3.Dot(mp, dp), C = mp.sqrMagnitude - r * r, disc = B * B - A * C;
                    if (disc >= 0f)
                    {
                        float tt = (-B - MathF.Sqrt(disc)) / A, s = mn + dn * tt;
                        if (tt >= 0f && s >= 0f && s <= len) t = tt;
                    }
                }
            }
            if (RaySphere(o, d, a, r, out float ta) && ta < t) t = ta;
            if (len > 1e-6f && RaySphere(o, d, b, r, out float tb) && tb < t) t = tb;
            return !float.IsPositiveInfinity(t);
        }

        // Slab test against the box with half extents e; false when the origin is inside or it misses.
        public static bool RayBox(Vector3 o, Vector3 d, in Shape s, Vector3 e, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 lo = s.ToLocal(o);
            Vector3 ld = new Vector3(Vector3.Dot(d, s.ax), Vector3.Dot(d, s.ay), Vector3.Dot(d, s.az));
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z, ei = i == 0 ? e.x : i == 1 ? e.y : e.z;
                if (MathF.Abs(di) < 1e-9f) { if (MathF.Abs(oi) > ei) return false; continue; }
                float t1 = (-ei - oi) / di, t2 = (ei - oi) / di, sg = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sg = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmax < 0f || tmin < 0f) return false;
            t = tmin; normal = s.Axis(axis) * sign;
            return true;
        }

        // First contact of a sphere of radius R swept from o along d with the shape (o is farther
        // than R from it). R = 0 is a plain ray.
        public static bool Sweep(in Shape s, Vector3 o, Vector3 d, float R, out float t, out Vector3 normal)
        {
            normal = Vector3.zero;
            if (!s.box)
            {
                if (!RayCapsule(o, d, s.a, s.b, s.r + R, out t)) return false;
            }
            else if (R <= 0f)
            {
                return RayBox(o, d, s, s.e, out t, out normal);
            }
            else
            {
                // The box grown by R is the union of three boxes each grown along one axis and
                // twelve capsules of radius R around its edges.
                t = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 grown = s.e + new Vector3(i == 0 ? R : 0f, i == 1 ? R : 0f, i == 2 ? R : 0f);
                    if (RayBox(o, d, s, grown, out float tb, out _) && tb < t) t = tb;
                }
                for (int i = 0; i < 3; i++)
                    for (int k = 0; k < 4; k++)
                    {
                        float s1 = (k & 1) == 0 ? -1f : 1f, s2 = (k & 2) == 0 ? -1f : 1f;
                        Vector3 l = i == 0 ? new Vector3(0f, s1 * s.e.y, s2 * s.e.z) : i == 1 ? new Vector3(s1 * s.e.x, 0f, s2 * s.e.z) : new Vector3(s1 * s.e.x, s2 * s.e.y, 0f);
                        Vector3 mid = s.FromLocal(l), half = s.Axis(i) * (i == 0 ? s.e.x : i == 1 ? s.e.y : s.e.z);
                        if (RayCapsule(o, d, mid - half, mid + half, R, out float tc) && tc < t) t = tc;
                    }
                if (float.IsPositiveInfinity(t)) return false;
            }
            Vector3 at = o + d * t, n = at - s.Closest(at);
            normal = n.sqrMagnitude > 1e-12f ? n.normalized : d * -1f;
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds
        {
            get
            {
                Shape s = WorldShape();
                if (!s.valid) return new Bounds(transform.position, Vector3.zero);
                s.Extent(out Vector3 min, out Vector3 max);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal virtual Shape WorldShape() => default;

        internal static float MaxAbs(float a, float b) => MathF.Max(MathF.Abs(a), MathF.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, z = size;
            return Shape.Box(t.TransformPoint(center), t.right, t.up, t.forward,
                new Vector3(MathF.Abs(s.x * z.x), MathF.Abs(s.y * z.y), MathF.Abs(s.z * z.z)) * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            return Shape.Round(c, c, radius * MaxAbs(MaxAbs(s.x, s.y), s.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, c = t.TransformPoint(center);
            Vector3 axis = direction == 0 ? t.right : direction == 2 ? t.forward : t.up;
            float along = MathF.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            float across = direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z);
            float r = radius * across, half = MathF.Max(0f, height * along * 0.5f - r);
            return Shape.Round(c - axis * half, c + axis * half, r);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// UseGlobal is treated like Collide here, so triggers are hit. Unity instead follows
        /// Physics.queriesHitTriggers, which is true by default. Only Ignore skips triggers in this
        /// stub.
        /// </summary>
        static bool Takes(Collider c, int layerMask, QueryTriggerInteraction query) =>
            c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // The nearest collider the ray enters within maxDistance; colliders that hold the origin are
        // not hit, as in the engine.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            float len = direction.magnitude;
            if (len < 1e-9f) return false;
            Vector3 d = direction / len;
            float best = float.PositiveInfinity;
            foreach (Collider c in Engine.Live<Collider>())
            {
                if (!Takes(c, layerMask, queryTriggerInteraction)) continue;
                Shape s = c.WorldShape();
                if (!s.valid || s.Distance(origin) <= 0f) continue;
                if (!Geo.Sweep(s, origin, d, 0f, out float t, out Vector3 n) || t > maxDistance || t >= best) continue;
                best = t;
                Vector3 p = origin + d * t;
                if (!s.box) n = (p - Geo.ClosestOnSegment(p, s.a, s.b)).normalized;
                hitInfo = new RaycastHit { hitCollider = c, point = p, normal = n, distance = t };
            }
            return best < float.PositiveInfinity;
        }

        // Every collider the swept sphere touches within maxDistance, nearest first. One that the
        // sphere overlaps at the start is reported at distance 0 with the zero point and the normal
        // against the sweep, as the engine documents.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            float len = direction.magnitude;
            if (results == null || len < 1e-9f) return 0;
            Vector3 d = direction / len;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Engine.Live<Collider>())
            {
                if (!Takes(c, layerMask, queryTriggerInteraction)) continue;
                Shape s = c.WorldShape();
                if (!s.valid) continue;
                if (s.Distance(origin) <= radius)
                    hits.Add(new RaycastHit { hitCollider = c, point = Vector3.zero, normal = d * -1f, distance = 0f });
                else if (Geo.Sweep(s, origin, d, radius, out float t, out Vector3 n) && t <= maxDistance)
                    hits.Add(new RaycastHit { hitCollider = c, point = s.Closest(origin + d * t), normal = n, distance = t });
            }
            // Sorting by distance goes beyond Unity. Its non-allocating casts return hits in no
            // guaranteed order.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }
    }

    // An upright capsule moved by Move: sideways first (pushed out of what it runs into, stepping up
    // onto tops no higher than stepOffset above its feet), then up or down (resting on the highest
    // surface under its footprint, or stopping under a ceiling). Slopes are not modelled.
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float stepOffset { get; set; } = 0.3f;
        /// <summary>
        /// Move never reads slopeLimit in this stub. Unity uses it to stop the controller from
        /// climbing surfaces steeper than this angle.
        /// </summary>
        public float slopeLimit { get; set; } = 45f;
        /// <summary>
        /// Move never reads skinWidth in this stub. Unity uses it to keep a small gap between the
        /// controller and what it touches.
        /// </summary>
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        void Dimensions(out Vector3 middle, out float h, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = radius * MaxAbs(s.x, s.z);
            h = MathF.Max(height * MathF.Abs(s.y), 2f * r);
            middle = transform.TransformPoint(center);
        }

        internal override Shape WorldShape()
        {
            Dimensions(out Vector3 m, out float h, out float r);
            Vector3 half = Vector3.up * (h * 0.5f - r);
            return Shape.Round(m - half, m + half, r);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || IsDestroyed || !gameObject.activeInHierarchy) return CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) return CollisionFlags.None;
            Vector3 start = transform.position;
            Dimensions(out Vector3 middle, out float h, out float r);
            Vector3 offset = middle - start;
            float x = middle.x, z = middle.z, feet = middle.y - h * 0.5f;
            var solids = new List<Shape>();
            // Solids are taken from every enabled non-trigger collider whatever its layer. Unity
            // also leaves out layers that the physics layer collision matrix sets to ignore the
            // controller's layer.
            foreach (Collider c in Engine.Live<Collider>())
                if (c != this && c.enabled && !c.isTrigger)
                {
                    Shape s = c.WorldShape();
                    if (s.valid) solids.Add(s);
                }

            CollisionFlags flags = CollisionFlags.None;
            float hx = motion.x, hz = motion.z, hlen = MathF.Sqrt(hx * hx + hz * hz);
            if (hlen > 0f)
            {
                int steps = Math.Clamp((int)MathF.Ceiling(hlen / MathF.Max(r * 0.5f, 0.01f)), 1, 256);
                for (int i = 0; i < steps; i++)
                {
                    x += hx / steps; z += hz / steps;
                    flags |= ResolveSides(solids, ref x, ref feet, ref z, h, r, hx / hlen, hz / hlen);
                }
            }

            if (motion.y < 0f)
            {
                float target = feet + motion.y, from = feet + MathF.Max(stepOffset, 0.02f);
                float ground = float.NegativeInfinity;
                foreach (Shape s in solids)
                    if (InColumn(s, x, z, r, target, from)) ground = MathF.Max(ground, TopUnder(s, x, z, r, from, from - target));
                if (ground >= target) { feet = ground; flags |= CollisionFlags.Below; }
                else feet = target;
            }
            else if (motion.y > 0f)
            {
                float head = feet + h, from = head - MathF.Min(0.05f, h * 0.5f), reach = head + motion.y;
                float ceiling = float.PositiveInfinity;
                foreach (Shape s in solids)
                    if (InColumn(s, x, z, r, from, reach)) foreach (Vector3 p in Footprint(x, z, r, from))
                        if (s.Distance(p) > 0f && Geo.Sweep(s, p, Vector3.up, 0f, out float t, out _)) ceiling = MathF.Min(ceiling, from + t);
                if (ceiling < reach) { feet = MathF.Max(feet, ceiling - h); flags |= CollisionFlags.Above; }
                else feet += motion.y;
            }

            transform.position = new Vector3(x, feet + h * 0.5f, z) - offset;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            // Unity sends OnControllerColliderHit for each contact during Move. This stub sends no
            // such message.
            return flags;
        }

        // Whether the shape's box reaches into the column over the footprint between heights y0 and y1.
        static bool InColumn(in Shape s, float x, float z, float r, float y0, float y1)
        {
            s.Extent(out Vector3 min, out Vector3 max);
            return max.x >= x - r && min.x <= x + r && max.z >= z - r && min.z <= z + r && max.y >= y0 && min.y <= y1;
        }

        // The centre and eight points around the capsule's footprint, at height y.
        static IEnumerable<Vector3> Footprint(float x, float z, float r, float y)
        {
            yield return new Vector3(x, y, z);
            for (int i = 0; i < 8; i++)
            {
                float angle = i * MathF.PI / 4f;
                yield return new Vector3(x + MathF.Cos(angle) * r * 0.9f, y, z + MathF.Sin(angle) * r * 0.9f);
            }
        }

        // The highest top of the shape under the footprint, looking down from y over depth; -inf if none.
        static float TopUnder(in Shape s, float x, float z, float r, float y, float depth)
        {
            float top = float.NegativeInfinity;
            foreach (Vector3 p in Footprint(x, z, r, y)) top = MathF.Max(top, TopAt(s, p, depth));
            return top;
        }

        static float TopAt(in Shape s, Vector3 p, float depth) =>
            s.Distance(p) > 0f && Geo.Sweep(s, p, Vector3.down, 0f, out float t, out _) && t <= depth ? p.y - t : float.NegativeInfinity;

        // Pushes the capsule out of every solid it overlaps, or lifts it onto a low enough top.
        CollisionFlags ResolveSides(List<Shape> solids, ref float x, ref float feet, ref float z, float h, float r, float dirX, float dirZ)
        {
            CollisionFlags flags = CollisionFlags.None;
            for (int pass = 0; pass < 4; pass++)
            {
                bool moved = false;
                foreach (Shape s in solids)
                {
                    if (!InColumn(s, x, z, r, feet, feet + h)) continue;
                    Vector3 a = new Vector3(x, feet + r, z), b = new Vector3(x, feet + h - r, z);
                    if (!Contact(s, a, b, r, out Vector3 normal, out float depth, out Vector3 touch) || depth <= 1e-4f) continue;
                    float nx = normal.x, nz = normal.z, flat = MathF.Sqrt(nx * nx + nz * nz), above = feet + h + 0.01f;
                    // A step: the top of the shape under the footprint or just inside the touching
                    // edge is no higher than stepOffset above the feet.
                    float top = TopUnder(s, x, z, r, above, h + 0.01f);
                    if (flat > 1e-3f) top = MathF.Max(top, TopAt(s, new Vector3(touch.x - nx / flat * 0.02f, above, touch.z - nz / flat * 0.02f), h + 0.01f));
                    if (top > feet && top <= feet + stepOffset + 1e-4f) { feet = top; moved = true; continue; }
                    if (flat < 0.2f)
                    {
                        // Touching from above or below only: the vertical pass deals with it,
                        // unless the contact is deep, then go back against the motion.
                        if (depth < r * 0.5f) continue;
                        nx = -dirX; nz = -dirZ; flat = 1f;
                    }
                    float push = MathF.Min(depth / flat, 2f * r + depth) + 1e-3f;
                    x += nx / flat * push; z += nz / flat * push;
                    flags |= CollisionFlags.Sides; moved = true;
                }
                if (!moved) break;
            }
            return flags;
        }

        // How deep the capsule a-b (radius r) goes into the shape, and the direction out of it.
        static bool Contact(in Shape s, Vector3 a, Vector3 b, float r, out Vector3 normal, out float depth, out Vector3 touch)
        {
            normal = Vector3.zero; depth = 0f; touch = Vector3.zero;
            if (!s.box)
            {
                Geo.ClosestSegments(a, b, s.a, s.b, out Vector3 mine, out Vector3 theirs);
                Vector3 n = mine - theirs;
                float dist = n.magnitude;
                depth = r + s.r - dist;
                if (depth <= 0f) return false;
                normal = dist > 1e-6f ? n / dist : Vector3.zero;
                touch = theirs + normal * s.r;
                return true;
            }
            // Distance from the segment to the box is convex along the segment: golden-section search.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) * 0.382f, m2 = lo + (hi - lo) * 0.618f;
                if (s.Distance(a + (b - a) * m1) <= s.Distance(a + (b - a) * m2)) hi = m2; else lo = m1;
            }
            Vector3 p = a + (b - a) * ((lo + hi) * 0.5f), q = s.Closest(p), off = p - q;
            float gap = off.magnitude;
            if (gap > 1e-5f)
            {
                depth = r - gap;
                if (depth <= 0f) return false;
                normal = off / gap; touch = q;
                return true;
            }
            // The segment is inside the box: leave through the nearest side face.
            Vector3 l = s.ToLocal(p);
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = s.Axis(i);
                if (MathF.Abs(axis.y) > 0.9f) continue;
                float li = i == 0 ? l.x : i == 1 ? l.y : l.z, ei = i == 0 ? s.e.x : i == 1 ? s.e.y : s.e.z;
                if (ei - li < best) { best = ei - li; normal = axis; }
                if (ei + li < best) { best = ei + li; normal = axis * -1f; }
            }
            if (float.IsPositiveInfinity(best)) return false;
            depth = best + r; touch = p;
            return true;
        }
    }
}

// Stand-in for the Unity engine's physics, not PhysX: queries computed for real on box colliders,
// each seen as the axis-aligned world box around it once its transform is applied.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public struct RaycastHit
{
    public Collider collider;
    public float distance;
}

public abstract class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;

    public Rigidbody attachedRigidbody
    {
        get
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var body = t.GetComponent<Rigidbody>();
                if (body != null)
                    return body;
            }
            return null;
        }
    }

    public Bounds bounds => WorldBox(transform.position, transform.rotation);

    // The world box with this collider's transform at the given place.
    internal abstract Bounds WorldBox(Vector3 position, Quaternion rotation);
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;

    internal override Bounds WorldBox(Vector3 position, Quaternion rotation) =>
        Physics.WorldBox(position, rotation, transform.lossyScale, new Bounds(center, size));
}

public static class Physics
{
    // Transforms are read live here, so there is nothing to sync.
    public static void SyncTransforms() { }

    // As in the engine's default settings, every layer collides with every other.
    public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;

    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction query)
    {
        var box = new Bounds(center, Reach(orientation, halfExtents) * 2f);
        return Candidates(layerMask, query).Where(c => Overlap(box, c.Box)).Select(c => c.Collider).ToArray();
    }

    // The shortest move along one axis that takes the first box out of the second.
    public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
        Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
    {
        var a = colliderA.WorldBox(positionA, rotationA);
        var b = colliderB.WorldBox(positionB, rotationB);
        direction = Vector3.zero;
        distance = 0f;
        if (!Overlap(a, b))
            return false;

        distance = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            float plus = b.max[axis] - a.min[axis], minus = a.max[axis] - b.min[axis], depth = Math.Min(plus, minus);
            if (depth >= distance)
                continue;
            distance = depth;
            var unit = new Vector3(axis == 0 ? 1f : 0f, axis == 1 ? 1f : 0f, axis == 2 ? 1f : 0f);
            direction = plus < minus ? unit : unit * -1f;
        }
        return true;
    }

    // As in the engine, a box the ray starts in is not hit.
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query) =>
        Cast(origin, direction, Vector3.zero, maxDistance, layerMask, query, startInside: false);

    // A box already overlapped at the start is hit at distance 0.
    public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation,
        float maxDistance, int layerMask, QueryTriggerInteraction query) =>
        Cast(center, direction, Reach(orientation, halfExtents), maxDistance, layerMask, query, startInside: true);

    // A box swept along a ray is the ray against each box grown by the swept box's half size.
    private static RaycastHit[] Cast(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance, int layerMask,
        QueryTriggerInteraction query, bool startInside)
    {
        var hits = new List<RaycastHit>();
        foreach (var (collider, box) in Candidates(layerMask, query))
        {
            var grown = new Bounds(box.center, box.size + grow * 2f);
            if (Inside(grown, origin))
            {
                if (startInside)
                    hits.Add(new RaycastHit { collider = collider, distance = 0f });
            }
            else if (Enter(grown, origin, direction, out float t) && t <= maxDistance)
            {
                hits.Add(new RaycastHit { collider = collider, distance = t });
            }
        }
        return hits.ToArray();
    }

    // Slab test: where the ray enters the box, if it does.
    private static bool Enter(Bounds box, Vector3 origin, Vector3 direction, out float t)
    {
        float near = 0f, far = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            float o = origin[axis], d = direction[axis];
            if (MathF.Abs(d) < 1e-7f)
            {
                if (o < box.min[axis] || o > box.max[axis])
                    near = float.MaxValue;
                continue;
            }
            float t1 = (box.min[axis] - o) / d, t2 = (box.max[axis] - o) / d;
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
        }
        t = near;
        return near <= far && far > 0f;
    }

    private static bool Inside(Bounds box, Vector3 p) => Overlap(box, new Bounds(p, Vector3.zero));

    // Overlapping with some volume between them; boxes that only touch do not overlap.
    private static bool Overlap(Bounds a, Bounds b)
    {
        for (int axis = 0; axis < 3; axis++)
        {
            if (a.min[axis] >= b.max[axis] || a.max[axis] <= b.min[axis])
                return false;
        }
        return true;
    }

    // Colliders a query can find: enabled, on an active object, on a layer in the mask, triggers
    // unless they are ignored.
    private static IEnumerable<(Collider Collider, Bounds Box)> Candidates(int layerMask, QueryTriggerInteraction query) =>
        Resources.FindObjectsOfTypeAll<Collider>()
            .Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0
                        && !(c.isTrigger && query == QueryTriggerInteraction.Ignore))
            .Select(c => (c, c.bounds));

    // The world box around a local box once it is scaled, rotated and placed.
    internal static Bounds WorldBox(Vector3 position, Quaternion rotation, Vector3 scale, Bounds local) =>
        new(position + rotation * Vector3.Scale(scale, local.center), Reach(rotation, Vector3.Scale(scale, local.extents)) * 2f);

    // How far a rotated box reaches along each world axis.
    private static Vector3 Reach(Quaternion rotation, Vector3 extents)
    {
        var x = rotation * new Vector3(extents.x, 0f, 0f);
        var y = rotation * new Vector3(0f, extents.y, 0f);
        var z = rotation * new Vector3(0f, 0f, extents.z);
        return new Vector3(
            MathF.Abs(x.x) + MathF.Abs(y.x) + MathF.Abs(z.x),
            MathF.Abs(x.y) + MathF.Abs(y.y) + MathF.Abs(z.y),
            MathF.Abs(x.z) + MathF.Abs(y.z) + MathF.Abs(z.z));
    }
}

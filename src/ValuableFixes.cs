using HarmonyLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace EchoholdFixPlus;

[HarmonyPatch(typeof(ValuableObject), "Start")]
internal static class ValuableFixes
{
    // The level's own valuables carry a standalone "EH" token in their name,
    // for example "Valuable Nice Artifact EH" or "Valuable Ruby (EH)".
    private static readonly Regex EchoholdValuableName = new(@"(^|[\s\-_(])EH([\s\-_)]|$)", RegexOptions.Compiled);
    /// <summary>
    /// Instantiated copies carry "(Clone)". It is stripped so clones match the same type name and
    /// log key.
    /// </summary>
    internal static string TypeName(Component valuable) => valuable.name.Replace("(Clone)", string.Empty).Trim();
    internal static bool IsEchoholdValuable(Component valuable) => EchoholdValuableName.IsMatch(TypeName(valuable));

    /// <summary>
    /// Runs for every valuable on every level. The level check applies only to laying down.
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    private static void Postfix(ValuableObject __instance)
    {
        try
        {
            if (__instance == null)
                return;

            // Computed once and reused for the collider fix, the log key and the coroutine.
            var typeName = TypeName(__instance);
            var echoholdValuable = IsEchoholdValuable(__instance);

            // Default-layer colliders are moved to the PhysGrabObject layer so drones can target the valuable.
            if (echoholdValuable && Plugin.FixDroneTargeting.Value)
                FixSelfBlockingColliders(__instance, typeName);

            // All unsticks every valuable, EchoholdOnly unsticks only the level's own. Any other
            // mode unsticks none.
            var mode = Plugin.UnstickValuables.Value;
            bool wantUnstick = mode == Plugin.UnstickMode.All ||
                               (mode == Plugin.UnstickMode.EchoholdOnly && echoholdValuable);
            bool wantLayDown = Plugin.LayDownUnderLowCeiling.Value && Plugin.IsEchoholdLevel();
            if (!wantUnstick && !wantLayDown)
                return;

            // The level is not generated yet at this point.
            __instance.StartCoroutine(PlaceWhenLevelReady(__instance, typeName, wantUnstick, wantLayDown));
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning("Valuable fix failed: " + e.Message);
        }
    }

    private static void FixSelfBlockingColliders(ValuableObject valuable, string name)
    {
        int defaultLayer = LayerMask.NameToLayer("Default");
        int grabLayer = LayerMask.NameToLayer("PhysGrabObject");
        // If either layer is missing, nothing is changed.
        if (defaultLayer < 0 || grabLayer < 0)
            return;

        int changed = 0;
        foreach (var c in valuable.GetComponentsInChildren<Collider>(true))
        {
            // Triggers stay on their layer; only solid Default colliders are moved.
            if (c == null || c.isTrigger || c.gameObject.layer != defaultLayer)
                continue;

            c.gameObject.layer = grabLayer;
            changed++;
        }

        // The HashSet logs each valuable type once, however many copies spawn.
        if (changed > 0 && LoggedLayerFix.Add(name))
            Plugin.Log.LogDebug($"{name}: {changed} collider(s) moved from Default to PhysGrabObject layer (drones can target it)");
    }

    private static readonly HashSet<string> LoggedLayerFix = new(System.StringComparer.OrdinalIgnoreCase);

    private static IEnumerator PlaceWhenLevelReady(ValuableObject valuable, string name, bool unstick, bool layDown)
    {
        // Waits one frame at a time until generation is finished, so level geometry exists for the
        // overlap tests.
        while (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
            yield return null;

        // Only the master client or a single player moves valuables; other clients get the result
        // through the grab object.
        if (valuable == null || !SemiFunc.IsMasterClientOrSingleplayer())
            yield break;

        try
        {
            ValuablePlacement.Fix(valuable, name, unstick, layDown);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning($"{name}: placement fix failed: {e.Message}");
        }
    }
}

// --- Moves valuables out of walls and floors, and lays tall valuables down under low ceilings ---
internal static class ValuablePlacement
{
    // Penetration shallower than this is ignored.
    private const float Tolerance = 0.03f;
    // Pushed out past the wall, otherwise the next overlap test catches the surface again.
    private const float Margin = 0.01f;
    // Longer than that and the valuable probably belongs somewhere else entirely.
    private const float MaxMove = 1.5f;
    // Only valuables at least this tall are laid down.
    private const float TallHeight = 1.2f;
    // Shrunk a touch so boxes that sit exactly on a surface do not count as a collision.
    private const float BoxShrink = 0.03f;

    // Nearby spots (0.1 m apart), closest first.
    private static readonly Vector3[] Offsets = BuildOffsets();

    // Collision masks per layer, cached.
    private static readonly Dictionary<int, int> LayerMasks = new();

    /// <summary>
    /// Six heights times 81 spots (the centre plus 10 rings of 8 directions) give 486 offsets.
    /// Rings reach out to 1.0 m.
    /// </summary>
    private static Vector3[] BuildOffsets()
    {
        var list = new List<Vector3>();
        foreach (float y in new[] { 0f, 0.05f, 0.1f, 0.2f, 0.3f, 0.5f })
        {
            list.Add(Vector3.up * y);
            for (int ring = 1; ring <= 10; ring++)
            {
                float radius = ring * 0.1f;
                for (int i = 0; i < 8; i++)
                {
                    float angle = i * 45f * Mathf.Deg2Rad;
                    list.Add(new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius));
                }
            }
        }
        // Sorting by length puts the zero offset first and the farthest ring corners last, so a
        // search can stop at the first hit.
        return list.OrderBy(v => v.magnitude).ToArray();
    }

    internal static void Fix(ValuableObject valuable, string name, bool unstick, bool layDown)
    {
        var shape = BuildShape(valuable);
        if (shape == null)
            return;

        Physics.SyncTransforms();   // otherwise a just placed piece of level geometry can be missed

        // The identity pose (no rotation, no offset) checks the valuable exactly where it spawned.
        var identity = new Pose(Quaternion.identity, shape.Box.center, Vector3.zero, string.Empty, 0f);
        var state = Evaluate(shape, identity);

        bool stuck = unstick && !state.Ok;
        float gap = CeilingGap(shape);
        // The height uses colliders only; renderers sticking out do not make a valuable count as
        // tall.
        bool underLowCeiling = layDown && shape.ColliderBox.size.y >= TallHeight && gap < Plugin.LowCeilingGap.Value;
        if (!stuck && !underLowCeiling)
            return;

        var pivot = shape.Box.center;
        var transform = valuable.transform;

        // Laid down on one of its sides
        var layOnSide = new List<Pose>
        {
            new Pose(Quaternion.AngleAxis(90f, transform.right),   pivot, Vector3.zero, "laid down", 0f),
            new Pose(Quaternion.AngleAxis(-90f, transform.right),  pivot, Vector3.zero, "laid down", 0f),
            new Pose(Quaternion.AngleAxis(90f, transform.forward), pivot, Vector3.zero, "laid down", 0.05f),
            new Pose(Quaternion.AngleAxis(-90f, transform.forward),pivot, Vector3.zero, "laid down", 0.05f),
        };

        // Upright, as placed or turned around the vertical axis
        var upright = new List<Pose>
        {
            identity,
            new Pose(Quaternion.AngleAxis(180f, Vector3.up), pivot, Vector3.zero, "turned 180", 0.25f),
            new Pose(Quaternion.AngleAxis(90f, Vector3.up),  pivot, Vector3.zero, "turned 90", 0.3f),
            new Pose(Quaternion.AngleAxis(-90f, Vector3.up), pivot, Vector3.zero, "turned 90", 0.3f),
        };

        Pose? chosen = null;
        // A laid-down pose is tried first against a low ceiling. Upright poses come next, and only
        // if the valuable is stuck.
        if (underLowCeiling) chosen = SearchFree(shape, layOnSide) ?? Resolve(shape, layOnSide);
        if (!chosen.HasValue && stuck) { chosen = SearchFree(shape, upright) ?? Resolve(shape, upright); }

        if (!chosen.HasValue)
        {
            Plugin.Log.LogDebug($"{name}: no free spot found (depth {state.Depth:F2} m, hidden parts {state.Hidden}, ceiling gap {gap:F2} m)");
            return;
        }

        // Settle returns the pose unchanged when lowering would make it collide again.
        var pose = Settle(shape, chosen.Value);
        // Nothing is moved when the chosen pose does no rotation and no move.
        if (pose.IsIdentity)
            return;

        // Both rotation and offset are applied around the box centre, not the transform origin.
        var point = pose.Point(transform.position);
        var rotation = pose.Rotation * transform.rotation;
        // How far the transform ends up from where it was.
        float moved = (point - transform.position).magnitude;

        // Moved through the grab object when there is one.
        var grab = valuable.GetComponent<PhysGrabObject>();
        // Teleport moves the physics body as well, so the rigidbody does not snap back to the old
        // spot.
        if (grab != null)
            grab.Teleport(point, rotation);
        else
            transform.SetPositionAndRotation(point, rotation);

        string reason = pose.Label == "laid down"
            ? $"only {gap:F2} m to the ceiling"
            : $"{state.Depth:F2} m inside a wall/floor" + (state.Hidden > 0 ? $", {state.Hidden} part(s) through a wall" : string.Empty);
        string how = string.IsNullOrEmpty(pose.Label) ? string.Empty : pose.Label + ", ";
        Plugin.Log.LogDebug($"{name}: {reason} -> {how}moved {moved:F2} m");
    }

    // The collider and renderer boxes of one valuable
    private sealed class Shape
    {
        public Collider[] Own;
        public HashSet<Collider> OwnSet;
        /// <summary>
        /// Lifted 0.05 m so lines of sight start above the floor the valuable rests on.
        /// </summary>
        public Vector3 Origin;
        public Bounds Box;
        public Bounds ColliderBox;
        /// <summary>
        /// The full box centre plus each collider and renderer centre; each one counts once toward
        /// Hidden.
        /// </summary>
        public Vector3[] Points;
        public int Mask;
    }

    private static Shape BuildShape(ValuableObject valuable)
    {
        // Only enabled, non-trigger colliders count. Without any, the valuable is left alone.
        var colliders = valuable.GetComponentsInChildren<Collider>()
            .Where(c => c != null && c.enabled && !c.isTrigger).ToArray();
        if (colliders.Length == 0)
            return null;

        // Only visible mesh renderers.
        var renderers = valuable.GetComponentsInChildren<Renderer>()
            .Where(r => r != null && r.enabled && r.gameObject.activeInHierarchy &&
                (r is MeshRenderer || r is SkinnedMeshRenderer)).ToArray();

        // Starts from the first collider's bounds so the empty default box at the origin is not
        // encapsulated.
        var collider = colliders[0].bounds;
        foreach (var c in colliders) collider.Encapsulate(c.bounds);

        // The full box also takes in the renderers
        var full = collider;
        foreach (var r in renderers) full.Encapsulate(r.bounds);

        var points = new List<Vector3> { full.center };
        points.AddRange(colliders.Select(c => c.bounds.center));
        points.AddRange(renderers.Select(r => r.bounds.center));

        return new Shape
        {
            Own = colliders,
            OwnSet = new HashSet<Collider>(colliders),
            Origin = valuable.transform.position + Vector3.up * 0.05f,
            Box = full,
            ColliderBox = collider,
            Points = points.ToArray(),
            Mask = CollidingLayers(colliders[0].gameObject.layer),
        };
    }

    // The best free position over all rotations, trying the offsets closest first.
    private static Pose? SearchFree(Shape shape, List<Pose> rotations)
    {
        Pose? best = null;
        foreach (var rotation in rotations)
        {
            foreach (var offset in Offsets)
            {
                var pose = rotation.WithOffset(offset);
                // Stops options that score no better than a spot already found.
                if (best.HasValue && pose.Score >= best.Value.Score)
                    break;
                if (!BoxFree(shape, pose))
                    continue;
                if (Evaluate(shape, pose).Ok)
                {
                    best = pose;
                    break;
                }
            }
        }
        return best;
    }

    // Pushed back the same way the eject direction of ComputePenetration says, just past the wall.
    private static Pose? Resolve(Shape shape, List<Pose> rotations)
    {
        // Rotations are tried in list order, and the first one that works is returned.
        foreach (var rotation in rotations)
        {
            var state = Evaluate(shape, rotation);
            if (state.Ok)
                return rotation;

            var move = Vector3.zero;
            // At most 12 pushes, each one the deepest penetration plus 0.01 m, and never past 1.5
            // m in total.
            for (int i = 0; i < 12 && state.Depth >= Tolerance && move.magnitude <= MaxMove; i++)
            {
                move += state.Direction * (state.Depth + Margin);
                state = Evaluate(shape, rotation.WithOffset(move));
            }
            if (state.Ok && move.magnitude <= MaxMove)
                return rotation.WithOffset(move);

            // Otherwise lifted straight up
            for (float up = 0.1f; up <= MaxMove + 0.001f; up += 0.1f)
            {
                var pose = rotation.WithOffset(Vector3.up * up);
                if (Evaluate(shape, pose).Ok)
                    return pose;
            }
        }
        return null;
    }

    private readonly struct Pose
    {
        public readonly Quaternion Rotation;
        public readonly Vector3 Pivot;
        public readonly Vector3 Offset;
        public readonly string Label;
        public readonly float Penalty;

        public Pose(Quaternion rotation, Vector3 pivot, Vector3 offset, string label, float penalty)
        {
            Rotation = rotation;
            Pivot = pivot;
            Offset = offset;
            Label = label;
            Penalty = penalty;
        }

        public Pose WithOffset(Vector3 offset) => new(Rotation, Pivot, offset, Label, Penalty);
        // How far the pose moves plus its penalty; lower is better.
        public float Score => Offset.magnitude + Penalty;
        public bool IsIdentity => Rotation == Quaternion.identity && Offset == Vector3.zero;
        /// <summary>
        /// Rotates p about Pivot, then adds Offset. With no rotation, Point(p) is p + Offset.
        /// </summary>
        public Vector3 Point(Vector3 p) => Pivot + Rotation * (p - Pivot) + Offset;
    }

    private struct Check
    {
        public float Depth;
        public Vector3 Direction;
        public int Hidden;
        /// <summary>
        /// Shallow overlaps under 0.03 m are allowed, but any point behind a wall fails the check.
        /// </summary>
        public bool Ok => Depth < Tolerance && Hidden == 0;
    }

    private static Check Evaluate(Shape shape, Pose pose)
    {
        // Starts at depth 0 facing up, so a valuable with no overlap is pushed upward when it is
        // moved at all.
        var check = new Check { Direction = Vector3.up };

        foreach (var c in shape.Own)
        {
            int mask = CollidingLayers(c.gameObject.layer);
            var center = pose.Point(c.bounds.center);
            // The axis-aligned query box has to grow to fit the rotated collider bounds.
            var extents = RotatedExtents(pose.Rotation, c.bounds.extents);
            var position = pose.Point(c.transform.position);
            var rotation = pose.Rotation * c.transform.rotation;

            // The box is padded by Margin so surfaces just touching the collider are still found.
            foreach (var other in Physics.OverlapBox(center, extents + Vector3.one * Margin, Quaternion.identity, mask, QueryTriggerInteraction.Ignore))
            {
                if (!IsLevel(other, shape.OwnSet) ||
                    !Physics.ComputePenetration(c, position, rotation, other, other.transform.position, other.transform.rotation,
                        out var direction, out float depth))
                    continue;

                if (depth > check.Depth)
                {
                    check.Depth = depth;
                    check.Direction = direction;
                }
            }
        }

        foreach (var p in shape.Points)
        {
            if (LineBlocked(shape, shape.Origin, pose.Point(p)))
                check.Hidden++;
        }
        return check;
    }

    private static bool BoxFree(Shape shape, Pose pose)
    {
        // Shrunk by 0.03 m per side but never below 0.01 m, so flat valuables still have a box.
        var extents = Vector3.Max(shape.Box.extents - Vector3.one * BoxShrink, Vector3.one * Margin);
        foreach (var other in Physics.OverlapBox(pose.Point(shape.Box.center), extents, pose.Rotation, shape.Mask, QueryTriggerInteraction.Ignore))
        {
            if (IsLevel(other, shape.OwnSet))
                return false;
        }
        return true;
    }

    // True when level geometry lies between the two points.
    private static bool LineBlocked(Shape shape, Vector3 from, Vector3 to)
    {
        var delta = to - from;
        float length = delta.magnitude;
        // Points closer than 0.01 m to the origin are never counted as hidden.
        if (length < Margin)
            return false;

        foreach (var hit in Physics.RaycastAll(from, delta / length, length, shape.Mask, QueryTriggerInteraction.Ignore))
        {
            if (IsLevel(hit.collider, shape.OwnSet))
                return true;
        }
        return false;
    }

    // Shrunk around the edges, the box corners otherwise rest against the walls next to a low ceiling.
    private static float CeilingGap(Shape shape)
    {
        var bounds = shape.ColliderBox;
        var extents = new Vector3(
            Mathf.Max(Margin, bounds.extents.x - 0.05f),
            Margin,
            Mathf.Max(Margin, bounds.extents.z - 0.05f));
        // A thin slab (half-height 0.01 m) just under the top of the colliders is cast up. A 0.3 m
        // x extent becomes 0.25 m.
        var center = new Vector3(bounds.center.x, bounds.max.y - 0.02f, bounds.center.z);

        // When nothing is hit within 10 m, the gap stays 10 m and the valuable counts as not under
        // a ceiling.
        float gap = 10f;
        foreach (var hit in Physics.BoxCastAll(center, extents, Vector3.up, Quaternion.identity, 10f, shape.Mask, QueryTriggerInteraction.Ignore))
        {
            // A zero distance means the cast started inside geometry; such hits are skipped rather
            // than read as a 0 m gap.
            if (hit.distance <= 0f || !IsLevel(hit.collider, shape.OwnSet))
                continue;
            gap = Mathf.Min(gap, hit.distance);
        }
        return gap;
    }

    // Lowers a moved valuable onto the floor below it, at most MaxMove down,
    // but only when the lowered pose is still free.
    private static Pose Settle(Shape shape, Pose pose)
    {
        if (pose.IsIdentity)
            return pose;

        var extents = Vector3.Max(shape.ColliderBox.extents - Vector3.one * 0.02f, Vector3.one * Margin);
        var center = pose.Point(shape.ColliderBox.center);
        float drop = float.MaxValue;
        foreach (var hit in Physics.BoxCastAll(center, extents, Vector3.down, pose.Rotation, MaxMove, shape.Mask, QueryTriggerInteraction.Ignore))
        {
            if (hit.distance <= 0f || !IsLevel(hit.collider, shape.OwnSet))
                continue;
            drop = Mathf.Min(drop, hit.distance);
        }

        // Stops just above the floor
        drop -= BoxShrink;
        if (drop == float.MaxValue || drop <= Margin * 2f)
            return pose;

        var lowered = pose.WithOffset(pose.Offset + Vector3.down * drop);
        return Evaluate(shape, lowered).Ok ? lowered : pose;
    }

    // Solid colliders without a rigidbody that are not part of the valuable itself.
    private static bool IsLevel(Collider other, HashSet<Collider> ownSet) =>
        other != null && !other.isTrigger && other.attachedRigidbody == null && !ownSet.Contains(other);

    // How far a box reaches from its centre when rotated, so the overlap test covers the tilted valuable.
    private static Vector3 RotatedExtents(Quaternion rotation, Vector3 extents)
    {
        // Each rotated axis adds its absolute reach per world axis. A 90 degree turn about up
        // turns (0.2, 1, 0.5) into (0.5, 1, 0.2).
        var x = rotation * new Vector3(extents.x, 0f, 0f);
        var y = rotation * new Vector3(0f, extents.y, 0f);
        var z = rotation * new Vector3(0f, 0f, extents.z);
        return new Vector3(
            Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
            Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
            Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
    }

    // Same layer collision matrix as Unity would use, cached so the valuable tests stay cheap.
    private static int CollidingLayers(int layer)
    {
        if (LayerMasks.TryGetValue(layer, out int mask))
            return mask;

        mask = 0;
        // Bit i is set when the layer collides with layer i in the physics settings. The result is
        // cached per layer for the session.
        for (int i = 0; i < 32; i++)
        {
            if (!Physics.GetIgnoreLayerCollision(layer, i))
                mask |= 1 << i;
        }
        LayerMasks[layer] = mask;
        return mask;
    }
}

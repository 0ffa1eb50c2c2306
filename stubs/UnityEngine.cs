// Stand-in for the Unity engine (UnityEngine), not the engine itself: objects, game objects with a
// transform hierarchy, components, MonoBehaviour messages and coroutines, and the math types, with
// only the members the plugin and the example's host part call. The physics is in Physics.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    // Every object alive, for Resources.FindObjectsOfTypeAll and the physics queries.
    internal static readonly List<Object> Alive = new();

    public Object() => Alive.Add(this);

    public virtual string name { get; set; }

    // Destroys at once; a game object takes its components and children with it.
    public static void DestroyImmediate(Object obj)
    {
        Alive.Remove(obj);
        if (obj is Component component)
            component.gameObject.components.Remove(component);
        if (obj is not GameObject go)
            return;
        foreach (var child in go.transform.children.ToList())
            DestroyImmediate(child.gameObject);
        go.transform.SetParent(null, false);
        foreach (var c in go.components)
            Alive.Remove(c);
    }
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Alive.OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
    }

    public Transform transform { get; }
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes here: unlike Unity, activating an object for the first time sends no
    /// Awake to its components, though Frame still gives them Start.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // As in the engine, a component added to an active object gets its Awake at once.
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        if (activeInHierarchy)
            EngineHost.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    // Depth first from this object; inactive objects only when asked for.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Below(transform, includeInactive).OfType<T>().ToArray();

    private static IEnumerable<Component> Below(Transform t, bool includeInactive) =>
        !includeInactive && !t.gameObject.activeInHierarchy
            ? Enumerable.Empty<Component>()
            : t.gameObject.components.Concat(t.children.SelectMany(c => Below(c, includeInactive)));
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();
    private Transform parentTransform;

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent => parentTransform;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        var (p, r) = (position, rotation);
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        // Only position and rotation are kept; Unity also adjusts localScale so the world scale
        // stays, which this stub leaves unchanged.
        if (worldPositionStays)
            SetPositionAndRotation(p, r);
    }

    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Vector3 right => rotation * Vector3.right;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

    private Vector3 InverseTransformPoint(Vector3 p)
    {
        var local = Quaternion.Inverse(rotation) * (p - position);
        var s = lossyScale;
        return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
    }

    public void SetPositionAndRotation(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }
}

public class MonoBehaviour : Component
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
}

/// <summary>
/// The engine's part that a host drives: Start for each behaviour before its first frame, and the
/// coroutines stepped once a frame. Messages are called by reflection, as the engine calls them.
/// </summary>
public static class EngineHost
{
    private static readonly List<(MonoBehaviour Owner, IEnumerator Routine)> Routines = new();

    internal static void Send(Component target, string message) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);

    // As in the engine, a coroutine runs to its first yield at once.
    internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine.MoveNext())
            Routines.Add((owner, routine));
    }

    /// <summary>
    /// Unlike Unity, a frame sends no Update or other per-frame message; it only starts new
    /// behaviours and steps coroutines.
    /// </summary>
    public static void Frame()
    {
        foreach (var b in Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(b => !b.started && b.gameObject.activeInHierarchy))
        {
            b.started = true;
            Send(b, "Start");
        }
        // A destroyed owner stops its coroutines.
        foreach (var r in Routines.ToList())
        {
            // The value a coroutine yields is not read, so a yield of WaitForSeconds or null alike
            // resumes next frame; and, unlike Unity, deactivating the owner's object does not stop
            // its coroutines.
            if (!Object.Alive.Contains(r.Owner) || !r.Routine.MoveNext())
                Routines.Remove(r);
        }
    }
}

public static class LayerMask
{
    // The layers the plugin names.
    private static readonly Dictionary<string, int> Layers = new() { ["Default"] = 0, ["PhysGrabObject"] = 16 };

    /// <summary>
    /// Only these two names resolve; any other gives -1, as Unity gives for a name that has no
    /// layer.
    /// </summary>
    public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Max(float a, float b) => MathF.Max(a, b);
}

public record struct Vector2(float x, float y);

public record struct Vector4(float x, float y, float z, float w);

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => default;
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 down => new(0f, -1f, 0f);
    public static Vector3 right => new(1f, 0f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);

    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
    internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        float half = angle * Mathf.Deg2Rad / 2f;
        var v = axis * (MathF.Sin(half) / axis.magnitude);
        return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
    }

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2f;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public struct Bounds
{
    public Vector3 center;
    public Vector3 extents;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        extents = size / 2f;
    }

    public Vector3 size => extents * 2f;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public void Encapsulate(Bounds other)
    {
        var lo = Vector3.Min(min, other.min);
        var hi = Vector3.Max(max, other.max);
        this = new Bounds((lo + hi) / 2f, hi - lo);
    }
}

public class Material : Object { }

/// <summary>
/// No simulation: unlike Unity, a body never falls or moves by itself, so only code that sets a
/// transform moves it.
/// </summary>
public class Rigidbody : Component { }

public class Renderer : Component
{
    public bool enabled = true;
    public Bounds localBounds;
    public Bounds bounds => Physics.WorldBox(transform.position, transform.rotation, transform.lossyScale, localBounds);
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer { }

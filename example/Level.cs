using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The hosts' part of a small level, as the game builds one: the game's own prefabs, loaded but
/// inactive, and the level's objects, made of box colliders. The example and the tests build with it.
/// </summary>
public static class Level
{
    public static GameObject Make(string name, Vector3 position, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    // Solid level geometry: a box collider with no rigidbody.
    public static BoxCollider Box(string name, Vector3 center, Vector3 size)
    {
        var box = Make(name, center).AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    public static LevelGenerator Generator(string levelName)
    {
        var generator = Make("Level Generator", Vector3.zero).AddComponent<LevelGenerator>();
        generator.levelName = levelName;
        return generator;
    }

    // An extraction point whose twelve texts, three screens and area all carry the given style.
    public static ExtractionPoint Point(string name, string style, bool prefab, float areaSize)
    {
        var point = Make(name, Vector3.zero, active: !prefab).AddComponent<ExtractionPoint>();
        foreach (var field in typeof(ExtractionPoint).GetFields().Where(f => f.FieldType == typeof(LocalizedAsset)))
            field.SetValue(point, new LocalizedAsset { name = field.Name, text = $"{style}: {field.Name}" });

        var font = new TMP_FontAsset { name = style + " font" };
        var material = new Material { name = style + " material" };
        TMP_Text Screen(string screen, float size)
        {
            var text = Make(screen, Vector3.zero, point.transform).AddComponent<TMP_Text>();
            (text.font, text.fontSharedMaterial, text.fontSize, text.margin) = (font, material, size, new Vector4(size, 0f, 0f, 0f));
            text.rectTransform.sizeDelta = new Vector2(size, size);
            return text;
        }
        point.haulGoalScreen = Screen("Haul Goal", prefab ? 48f : 20f);
        point.tubeScreenText = Screen("Tube Screen", prefab ? 32f : 10f);
        point.emojiScreen = Screen("Emoji Screen", 12f);
        point.emojiScreen.spriteAsset = new TMP_SpriteAsset { name = "emojis Extraction Point" };
        Make("Extraction Area", Vector3.up * areaSize / 2f, point.transform).transform.localScale = Vector3.one * areaSize;
        return point;
    }

    public static ChargingStation Station(string name, Transform parent, bool prefab, float range)
    {
        var station = Make(name, Vector3.zero, parent, !prefab).AddComponent<ChargingStation>();
        Make("Charge Area", Vector3.up * range / 2f, station.transform).transform.localScale = Vector3.one * range;
        return station;
    }

    // A valuable as the game spawns it: a rigidbody, a grab object and one solid box on the Default
    // layer, with the transform at the bottom of the box.
    public static ValuableObject Valuable(string name, Vector3 position, Vector3 size)
    {
        var go = Make(name, position);
        go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObject>();
        var mesh = Make("Mesh", Vector3.zero, go.transform);
        var box = mesh.AddComponent<BoxCollider>();
        (box.center, box.size) = (Vector3.up * size.y / 2f, size);
        mesh.AddComponent<MeshRenderer>().localBounds = new Bounds(box.center, size);
        return go.AddComponent<ValuableObject>();
    }

    // As the game runs a level: everything starts, generation finishes, then frames go on.
    public static void Run(LevelGenerator generator)
    {
        EngineHost.Frame();
        generator.Generated = true;
        EngineHost.Frame();
        EngineHost.Frame();
    }
}

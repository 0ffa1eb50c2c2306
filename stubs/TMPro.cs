// Stand-in for TextMeshPro (TMPro), not the text renderer: a text component with the settings the
// plugin copies, and the font and sprite assets. Nothing is drawn.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { Left, Center, Right }

public enum TextWrappingModes { NoWrap, Normal }

public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

public class TMP_FontAsset : Object { }

public class TMP_SpriteAsset : Object { }

public class RectTransform : Component
{
    public Vector2 sizeDelta;
    public Vector2 pivot = new(0.5f, 0.5f);
}

public class TMP_Text : MonoBehaviour
{
    public string text;
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public bool enableAutoSizing;
    public float fontSize = 36f;
    public float fontSizeMin;
    public float fontSizeMax;
    public TextAlignmentOptions alignment;
    public float characterSpacing;
    public float wordSpacing;
    public float lineSpacing;
    public TextWrappingModes textWrappingMode;
    public TextOverflowModes overflowMode;
    public Vector4 margin;
    public TMP_SpriteAsset spriteAsset;

    // A text's object is laid out by its rect transform.
    public RectTransform rectTransform => GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
}

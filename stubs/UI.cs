// Stand-in for UnityEngine.UI: the graphics, selectables and layout parts the plugin touches.
// They hold their values; nothing is drawn or laid out here.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>Nothing is drawn here, so there is no mesh to rebuild.</summary>
        public void SetAllDirty() { }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
    }

    public class RawImage : Graphic { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public struct SpriteState { }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }
        public ColorBlock colors { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Selectable { }
    public class Mask : MonoBehaviour { }
    public class RectMask2D : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>The stand-in has no layout groups, so there is nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

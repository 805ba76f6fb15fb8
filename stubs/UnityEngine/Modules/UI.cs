// Stand-in for UnityEngine.UI: the UI components the game reads and writes, as plain state.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f) };
        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float min, max = 1, current;
        bool whole;

        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }
        public bool wholeNumbers { get { return whole; } set { whole = value; this.value = current; } }

        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Kept within [minValue, maxValue], rounded when wholeNumbers is set; a change is told to onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, min, max), before = current;
                current = whole ? Mathf.Round(v) : v;
                if (current != before) onValueChanged.Invoke(current);
            }
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        /// <summary>Told the normalized scroll position when a drag moves the content (the host's drag invokes it).</summary>
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }

        public void StopMovement() { velocity = Vector2.zero; }
    }

    /// <summary>
    /// Places the active children in a row from the rect's left edge, each its own width plus spacing after the one
    /// before, at the end of each frame as the canvas rebuilds its layout before drawing.
    /// </summary>
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }

        void LateUpdate()
        {
            float x = ((RectTransform)transform).rect.x;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform rect)) continue;
                rect.anchoredPosition = new Vector2(x + rect.sizeDelta.x / 2, rect.anchoredPosition.y);
                x += rect.sizeDelta.x + spacing;
            }
        }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

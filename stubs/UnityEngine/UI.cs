// Stand-in for uGUI (UnityEngine.UI, UnityEngine.Events), TextMeshPro's text and the render
// pipeline's Volume with its ColorAdjustments: layout groups stack their children, Slider clamps,
// Toggle raises its event, and the texts and images hold their values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        /// <summary>Lays out every enabled LayoutGroup of the scene, then raises willRenderCanvases.</summary>
        internal static void RenderAll()
        {
            foreach (GameObject go in World.sceneObjects.ToArray())
            {
                if (go.isAsset || !go.activeInHierarchy) continue;
                foreach (LayoutGroup g in go.components.OfType<LayoutGroup>().ToArray())
                {
                    if (!g.enabled || g.destroyed) continue;
                    g.CalculateLayoutInputHorizontal();
                    g.SetLayoutHorizontal();
                    g.CalculateLayoutInputVertical();
                    g.SetLayoutVertical();
                }
            }
            willRenderCanvases?.Invoke();
        }
        internal static void Clear() => willRenderCanvases = null;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Runtime listeners only; they are not serialized.</summary>
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Text : MonoBehaviour { public string text; }
    public class Image : MonoBehaviour { public Sprite sprite; }

    /// <summary>value stays within [minValue, maxValue], also when the range changes.</summary>
    public class Slider : MonoBehaviour
    {
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        // Each copy keeps its own event: runtime listeners are not copied by Instantiate.
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        /// <summary>Raises onValueChanged when the value changes.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public RectTransform rectTransform => (RectTransform)transform;
        public float preferredWidth { get; protected set; }
        public float preferredHeight { get; protected set; }
        /// <summary>The active RectTransform children, gathered by CalculateLayoutInputHorizontal.</summary>
        [NonSerialized] internal List<RectTransform> rectChildren = new List<RectTransform>();

        public virtual void CalculateLayoutInputHorizontal() =>
            rectChildren = transform.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
    }

    /// <summary>Stacks the children along its axis with padding and spacing; they keep their sizes.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;

        /// <summary>The preferred size on axis (0 width, 1 height): padding plus the children's sum along the layout axis, their largest across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float size = axis == 0 ? padding.left + padding.right : padding.top + padding.bottom;
            if (axis == (isVertical ? 1 : 0))
                size += rectChildren.Sum(c => Size(c, axis)) + spacing * Mathf.Max(0, rectChildren.Count - 1);
            else
                size += rectChildren.Select(c => Size(c, axis)).DefaultIfEmpty(0f).Max();
            if (axis == 0) preferredWidth = size;
            else preferredHeight = size;
        }

        /// <summary>Places the children on axis: stacked from the left or top edge along the layout axis, at the padding across it.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            Rect r = rectTransform.rect;
            float pos = axis == 0 ? padding.left : padding.top;
            foreach (RectTransform c in rectChildren)
            {
                Vector3 p = c.localPosition;
                float size = Size(c, axis);
                if (axis == 0) p.x = r.xMin + pos + c.pivot.x * size;
                else p.y = r.yMax - pos - (1f - c.pivot.y) * size;
                c.localPosition = p;
                if (axis == (isVertical ? 1 : 0)) pos += size + spacing;
            }
        }

        static float Size(RectTransform c, int axis) => axis == 0 ? c.sizeDelta.x : c.sizeDelta.y;
    }

    /// <summary>Holds its settings; the cells are not laid out.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public int constraintCount = 2;
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    /// <summary>Reports the preferred size of a LayoutGroup on the object, else 0.</summary>
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => rect.GetComponent<LayoutGroup>()?.preferredWidth ?? 0f;
        public static float GetPreferredHeight(RectTransform rect) => rect.GetComponent<LayoutGroup>()?.preferredHeight ?? 0f;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour { public string text; }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public bool overrideState;
        public virtual T value { get; set; }
    }

    /// <summary>A float kept within [min, max].</summary>
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false)
        {
            this.min = min;
            this.max = max;
            this.value = value;
            this.overrideState = overrideState;
        }
        public override float value { get => base.value; set => base.value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent
    {
        public bool active = true;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Finds the profile's component of type T.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
    }
}

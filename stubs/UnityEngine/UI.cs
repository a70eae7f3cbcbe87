// Stand-in for the Unity engine: RectTransform, Canvas, the UI components and the event system.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Position and size relative to the parent's rect through anchors and pivot.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        /// <summary>
        /// Anchors and pivot stay at the centre, with no public setter, and change only through
        /// CopyFrom; Unity exposes anchorMin, anchorMax and pivot as settable properties.
        /// </summary>
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _anchoredPosition, _sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

        Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        // The point between the anchors, interpolated by the pivot, in the parent's local space.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x) * pr.width,
                                   pr.y + Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y) * pr.height);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var a = AnchorReference + _anchoredPosition;
                return new Vector3(a.x, a.y, _localPosition.z);
            }
            set
            {
                _anchoredPosition = (Vector2)value - AnchorReference;
                _localPosition.z = value.z;
            }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(pr.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x,
                                       pr.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                var change = value - offsetMin;
                _sizeDelta -= change;
                _anchoredPosition += Vector2.Scale(change, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                var change = value - offsetMax;
                _sizeDelta += change;
                _anchoredPosition += Vector2.Scale(change, _pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            if (axis == Axis.Horizontal)
                _sizeDelta.x = size - pr.width * (_anchorMax.x - _anchorMin.x);
            else
                _sizeDelta.y = size - pr.height * (_anchorMax.y - _anchorMin.y);
        }

        /// <summary>
        /// Empty, since rect and localPosition are computed afresh on each read; in Unity it forces
        /// the pending rect calculation.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        // The four corners in world space: bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is RectTransform r)
            {
                _anchorMin = r._anchorMin;
                _anchorMax = r._anchorMax;
                _pivot = r._pivot;
                _anchoredPosition = r._anchoredPosition;
                _sizeDelta = r._sizeDelta;
            }
            else
                localPosition = src._localPosition;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    // Keeps the alpha that a graphic is drawn with; nothing is drawn.
    public sealed class CanvasRenderer
    {
        internal float alpha = 1f;
        public void SetAlpha(float alpha) => this.alpha = alpha;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored and not kept, unlike Unity's BaseEventData, which
        /// stores it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in m_Delegates.ToArray())
                if (e.eventID == id)
                    e.callback?.Invoke(data);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }

    // Sends pointer events to the UI: each frame it raycasts the mouse position against the
    // active graphics of the canvases, sends enter/exit as the hovered object changes, and
    // down/up/click for the left mouse button.
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        GameObject _hover, _press;

        public static EventSystem current
        {
            get => s_current != null && s_current.isActiveAndEnabled ? s_current : null;
            set => s_current = value;
        }

        void OnEnable()
        {
            if (s_current == null)
                s_current = this;
        }

        void OnDisable()
        {
            if (s_current == this)
                s_current = null;
        }

        /// <summary>
        /// Raycasts at the moment of the call, while Unity answers from the input module's last
        /// pointer raycast.
        /// </summary>
        public bool IsPointerOverGameObject() => Raycast(Input.mousePosition).Count > 0;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (var g in Raycast(eventData.position))
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }

        // The graphics under a screen point, topmost (last drawn) first.
        static List<UI.Graphic> Raycast(Vector2 sp)
        {
            var hits = new List<UI.Graphic>();
            // Any active root object with a Canvas is searched. Unity needs a GraphicRaycaster on
            // the canvas before its graphics can be hit.
            foreach (var go in Engine.sceneObjects)
                if (!go._destroyed && go.transform._parent == null && go.activeInHierarchy && go.GetComponent<Canvas>() != null)
                    Collect(go.transform, sp, hits);
            hits.Reverse();
            return hits;
        }

        static void Collect(Transform t, Vector2 sp, List<UI.Graphic> hits)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (var c in t.gameObject._components)
                if (c is UI.Graphic g && g.enabled && g.raycastTarget && t is RectTransform rt && Contains(rt, sp) && Valid(t, sp))
                {
                    hits.Add(g);
                    break;
                }
            foreach (var child in t._children)
                Collect(child, sp, hits);
        }

        static bool Contains(RectTransform rt, Vector2 sp)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return sp.x >= corners[0].x && sp.x < corners[2].x && sp.y >= corners[0].y && sp.y < corners[2].y;
        }

        static bool Valid(Transform t, Vector2 sp)
        {
            for (; t != null; t = t._parent)
                foreach (var c in t.gameObject._components)
                    if (c is ICanvasRaycastFilter f && c is Behaviour b && b.enabled && !f.IsRaycastLocationValid(sp, null))
                        return false;
            return true;
        }

        void Update()
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            var hits = Raycast(data.position);
            var hover = hits.Count > 0 ? hits[0].gameObject : null;
            if (hover != _hover)
            {
                if (_hover != null)
                    Send<IPointerExitHandler>(_hover, h => h.OnPointerExit(data));
                _hover = hover;
                if (hover != null)
                    Send<IPointerEnterHandler>(hover, h => h.OnPointerEnter(data));
            }
            // Only the left mouse button gets down, up and click here; Unity's input module also
            // sends these for the right and middle buttons.
            if (Input.GetMouseButtonDown(0) && hover != null)
            {
                _press = Handler<IPointerClickHandler>(hover);
                Send<IPointerDownHandler>(hover, h => h.OnPointerDown(data));
            }
            if (Input.GetMouseButtonUp(0) && _press != null)
            {
                var press = _press;
                _press = null;
                Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                if (hover != null && Handler<IPointerClickHandler>(hover) == press)
                    Click(press, data);
            }
        }

        // The object itself or its nearest ancestor that handles T.
        internal static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go.transform; t != null; t = t._parent)
                foreach (var c in t.gameObject._components)
                    if (c is T && !(c is Behaviour b && !b.isActiveAndEnabled))
                        return t.gameObject;
            return null;
        }

        // Sends an event to the handlers of the object, or of its nearest ancestor that has one.
        internal static bool Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            var target = Handler<T>(go);
            if (target == null)
                return false;
            foreach (var c in target._components.ToArray())
                if (c is T h && !(c is Behaviour b && !b.isActiveAndEnabled))
                {
                    try { call(h); }
                    catch (Exception e) { Engine.Fail(e); }
                }
            return true;
        }

        // A click on the object as the event system makes it: pointer down, up and click.
        public static bool Click(GameObject go, PointerEventData data = null)
        {
            data ??= new PointerEventData(current);
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            return Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { }

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        // With none set, the graphic uses the default material that all graphics share.
        public virtual Material material { get => m_Material != null ? m_Material : s_defaultMaterial ??= new Material(); set => m_Material = value; }
        static Material s_defaultMaterial;
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // Fades the alpha at once; nothing is drawn.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        public CanvasRenderer canvasRenderer { get; } = new CanvasRenderer();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        /// <summary>
        /// Only the interactable flag counts; Unity also checks that no parent CanvasGroup blocks
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
        /// <summary>
        /// These are empty, so hover and press cause no colour transition or selection, unlike
        /// Unity's Selectable.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
                m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting a new value fires onValueChanged; in a group, turning one on turns the others off.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (value && m_Group != null)
                    m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.Unregister(this);
                m_Group = value;
                m_Group?.Register(this);
                if (m_IsOn && m_Group != null)
                    m_Group.NotifyToggleOn(this);
            }
        }

        // An enabled toggle belongs to its group.
        void OnEnable() => m_Group?.Register(this);
        void OnDisable() => m_Group?.Unregister(this);

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            // A toggle that is on in a group cannot be clicked off. This matches Unity with
            // allowSwitchOff false, and this stub's ToggleGroup has no allowSwitchOff setting.
            if (m_IsOn && m_Group != null)
                return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> _toggles = new List<Toggle>();

        internal void Register(Toggle t)
        {
            if (!_toggles.Contains(t))
                _toggles.Add(t);
        }

        internal void Unregister(Toggle t) => _toggles.Remove(t);

        internal void NotifyToggleOn(Toggle on)
        {
            foreach (var t in _toggles.ToArray())
                if (t != on)
                    t.isOn = false;
        }

        public bool AnyTogglesOn() => _toggles.Exists(t => t != null && t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }

        // Clamped to the range; a change fires onValueChanged.
        public float value { get => m_Value; set => Set(value, true); }

        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_Value == v)
                return;
            m_Value = v;
            if (notify)
                onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Elastic, Clamped }

        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_VerticalNormalizedPosition = 1f;

        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        /// <summary>
        /// Only stored; Unity computes it from the content's bounds, and setting it scrolls the
        /// content.
        /// </summary>
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        bool _focused;

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => _focused;

        public string text { get => m_Text; set => m_Text = value ?? ""; }

        /// <summary>
        /// No typed key ever reaches text, which changes only when set in code; Unity's InputField
        /// edits text from the keyboard while focused.
        /// </summary>
        public void ActivateInputField()
        {
            if (isActiveAndEnabled && IsInteractable())
                _focused = true;
        }

        public void DeactivateInputField()
        {
            if (!_focused)
                return;
            _focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        GameObject _list;

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // Clamped to the options; a change fires onValueChanged.
        public int value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
                if (m_Value == value)
                    return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options)
                m_Options.Add(new OptionData(o));
        }

        public void AddOptions(List<OptionData> options) => m_Options.AddRange(options);

        // Opening shows a child named "Dropdown List"; Hide removes it.
        public void Show()
        {
            if (_list != null || !isActiveAndEnabled || !IsInteractable())
                return;
            // The list is an empty child with no option items, unlike Unity, which builds it from
            // the dropdown's template with one item per option.
            _list = new GameObject("Dropdown List", typeof(RectTransform));
            _list.transform.SetParent(transform, false);
        }

        public void Hide()
        {
            if (_list != null)
                Object.Destroy(_list);
            _list = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        // The height the group needs for its active children, as it lays them out.
        public float preferredHeight
        {
            get
            {
                // Sums the heights of all active children for every group type, with no padding or
                // spacing. In Unity a horizontal group takes its tallest child, and padding and
                // spacing are added.
                float total = 0;
                foreach (Transform c in transform)
                    if (c.gameObject.activeSelf && c is RectTransform rt)
                        total += rt.rect.height;
                return total;
            }
        }

        // Where the child's top left corner goes from the group's top left (y down), given its index
        // among the active children and the summed width and height of those before it.
        protected abstract Vector2 Place(RectTransform child, int index, Vector2 before);

        // After the frame's updates, as the canvas does before it draws, each active child is placed
        // in order.
        void LateUpdate()
        {
            // No padding, spacing, child alignment or child size control is applied, although
            // Unity's layout groups support all of these.
            var group = ((RectTransform)transform).rect;
            var before = Vector2.zero;
            int index = 0;
            foreach (Transform c in transform)
                if (c.gameObject.activeSelf && c is RectTransform rt)
                {
                    var at = Place(rt, index++, before);
                    var r = rt.rect;
                    rt.localPosition = new Vector3(group.xMin + at.x - r.xMin, group.yMax - at.y - r.yMax, rt.localPosition.z);
                    before += new Vector2(r.width, r.height);
                }
        }
    }

    // Children in a row, left to right.
    public class HorizontalLayoutGroup : LayoutGroup
    {
        protected override Vector2 Place(RectTransform child, int index, Vector2 before) => new Vector2(before.x, 0);
    }

    // Children in a column, top to bottom.
    public class VerticalLayoutGroup : LayoutGroup
    {
        protected override Vector2 Place(RectTransform child, int index, Vector2 before) => new Vector2(0, before.y);
    }

    // Children in cells of cellSize, each taking a cell's size: rows as wide as the group (at least
    // one cell), top row first.
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }

        protected override Vector2 Place(RectTransform child, int index, Vector2 before)
        {
            int columns = Math.Max(1, (int)(((RectTransform)transform).rect.width / m_CellSize.x));
            child.sizeDelta = m_CellSize;
            return new Vector2(index % columns * m_CellSize.x, index / columns * m_CellSize.y);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;
        /// <summary>
        /// Only stored and never passed to a Canvas, unlike Unity, where the scaler sets its
        /// canvas's scale factor.
        /// </summary>
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing; layout here happens only in LayoutGroup.LateUpdate, while Unity rebuilds
        /// the layout under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

// Stand-in for Unity's EventSystem, the Input System UI module and the pointer event handlers:
// plain code so the game builds and runs without the engine.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    // Base of the UI components; the player loop finds these messages by reflection.
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Only OnEnable and OnDisable are declared in this stub. Unity's UIBehaviour also has
        /// protected virtual Awake, Start and OnDestroy and a public IsActive, which subclasses
        /// here cannot override or call.
        /// </summary>
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The constructor is internal here, unlike Unity's public BaseEventData and
        /// PointerEventData constructors, so only the stub's input module makes event data.
        /// </summary>
        internal BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        internal EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        internal PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 delta { get; set; }
        public int pointerId { get; set; }
        public bool useDragThreshold { get; set; }
        /// <summary>
        /// From position down to clickTime these members are internal in this stub, while Unity
        /// makes them public. Handlers here can read only button, delta, pointerId and
        /// useDragThreshold.
        /// </summary>
        internal Vector2 position { get; set; }
        internal Vector2 pressPosition { get; set; }
        internal Vector2 scrollDelta { get; set; }
        internal GameObject pointerEnter { get; set; }
        internal GameObject pointerPress { get; set; }
        internal GameObject lastPress { get; set; }
        internal GameObject rawPointerPress { get; set; }
        internal GameObject pointerClick { get; set; }
        internal GameObject pointerDrag { get; set; }
        internal bool dragging { get; set; }
        internal bool eligibleForClick { get; set; }
        internal int clickCount { get; set; }
        internal float clickTime { get; set; }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
        UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14,
        Submit = 15, Cancel = 16
    }

    // Runs its entries for the pointer events that reach its GameObject.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public class TriggerEvent : UnityEngine.Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData data)
        {
            if (triggers == null) return;
            foreach (Entry entry in triggers.ToArray())
                if (entry != null && entry.eventID == id && entry.callback != null) entry.callback.Invoke(data);
        }

        /// <summary>
        /// Only these ten pointer types reach the entries. Unity's EventTrigger also handles Drop,
        /// UpdateSelected, Select, Deselect, Move, Submit and Cancel, so entries with those IDs
        /// never run here.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData data) => Run(EventTriggerType.PointerEnter, data);
        void IPointerExitHandler.OnPointerExit(PointerEventData data) => Run(EventTriggerType.PointerExit, data);
        void IPointerDownHandler.OnPointerDown(PointerEventData data) => Run(EventTriggerType.PointerDown, data);
        void IPointerUpHandler.OnPointerUp(PointerEventData data) => Run(EventTriggerType.PointerUp, data);
        void IPointerClickHandler.OnPointerClick(PointerEventData data) => Run(EventTriggerType.PointerClick, data);
        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData data) => Run(EventTriggerType.InitializePotentialDrag, data);
        void IBeginDragHandler.OnBeginDrag(PointerEventData data) => Run(EventTriggerType.BeginDrag, data);
        void IDragHandler.OnDrag(PointerEventData data) => Run(EventTriggerType.Drag, data);
        void IEndDragHandler.OnEndDrag(PointerEventData data) => Run(EventTriggerType.EndDrag, data);
        void IScrollHandler.OnScroll(PointerEventData data) => Run(EventTriggerType.Scroll, data);
    }

    // The scene's UI input hub: the current one runs its enabled input module once a frame.
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s.IsDestroyed);
                return systems.Count > 0 ? systems[0] : null;
            }
            // An EventSystem not yet in the list is put at the front here, and null is ignored
            // silently. Unity logs an error for an unknown EventSystem and leaves current as it
            // was.
            set
            {
                if (value == null) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        /// <summary>
        /// currentSelectedGameObject and pixelDragThreshold are internal here; in Unity both are
        /// public and game code can set pixelDragThreshold.
        /// </summary>
        internal GameObject currentSelectedGameObject { get; private set; }
        internal int pixelDragThreshold { get; set; } = 10;

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only the field changes. Unity also sends OnDeselect to the old selection and
            // OnSelect to the new one, and refuses a selection made while another is in progress.
            if (selected == currentSelectedGameObject) return;
            currentSelectedGameObject = selected;
        }

        // Whether the mouse is over a raycast target: the hit the module found this frame, or a
        // fresh raycast at the mouse if the module has not run yet this frame.
        public bool IsPointerOverGameObject()
        {
            BaseInputModule module = ActiveModule();
            return module != null && module.IsPointerOverGameObject();
        }

        internal BaseInputModule ActiveModule()
        {
            foreach (BaseInputModule module in GetComponents<BaseInputModule>()) if (module.isActiveAndEnabled) return module;
            return null;
        }

        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() => systems.Remove(this);
        internal override void OnDestroyedByEngine() => systems.Remove(this);

        protected virtual void Update()
        {
            if (current != this) return;
            ActiveModule()?.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        internal EventSystem eventSystem => GetComponent<EventSystem>();
        /// <summary>
        /// Process and IsPointerOverGameObject are internal here, so no input module can be written
        /// outside the stub. In Unity, Process is public abstract and IsPointerOverGameObject is a
        /// public virtual method taking a pointer id.
        /// </summary>
        internal abstract void Process();
        internal abstract bool IsPointerOverGameObject();
    }

    // Sends events to the GameObjects that handle them, as the engine's ExecuteEvents does.
    internal static class ExecuteEvents
    {
        /// <summary>
        /// The whole class is internal here, and its calls take an Action&lt;T&gt; with no event
        /// data argument. Unity's ExecuteEvents is public, so game code there can send events
        /// itself through an EventFunction that receives the handler and the BaseEventData.
        /// </summary>
        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var found = new List<T>();
            if (go == null || !go.activeInHierarchy) return found;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(handler);
            return found;
        }

        internal static bool CanHandle<T>(GameObject go) where T : class => Handlers<T>(go).Count > 0;

        // Runs the call on every enabled handler on the GameObject (no bubbling).
        internal static bool Execute<T>(GameObject go, Action<T> call) where T : class
        {
            List<T> handlers = Handlers<T>(go);
            foreach (T handler in handlers)
            {
                try { call(handler); }
                catch (Exception e) { Engine.Errors.Add(e); Debug.LogError(e); }
            }
            return handlers.Count > 0;
        }

        // The first GameObject from root upwards with a handler for T.
        internal static GameObject GetEventHandler<T>(GameObject root) where T : class
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandle<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call) where T : class
        {
            GameObject handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, call);
            return handler;
        }
    }

    // Finds what the pointer is over on the overlay canvases.
    internal static class UIRaycast
    {
        // The graphics of one sorting canvas in draw order.
        internal sealed class Layer
        {
            internal Canvas canvas;
            internal int order, rootSerial, sequence;
            internal readonly List<Graphic> graphics = new List<Graphic>();
        }

        // Every active, enabled graphic on the enabled overlay canvases, as layers in draw order
        // (bottom first): canvases by sortingOrder (a nested canvas with overrideSorting is its
        // own layer), then creation; within a layer, hierarchy order (later siblings on top).
        internal static List<Layer> Layers()
        {
            var layers = new List<Layer>();
            int sequence = 0;
            foreach (Canvas root in Canvas.OverlayRoots())
            {
                var layer = new Layer { canvas = root, order = root.sortingOrder, rootSerial = root.serial, sequence = sequence++ };
                layers.Add(layer);
                Walk(root.transform, root, layer, layers, ref sequence);
            }
            layers.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order)
                : a.rootSerial != b.rootSerial ? a.rootSerial.CompareTo(b.rootSerial) : a.sequence.CompareTo(b.sequence));
            return layers;
        }

        static void Walk(Transform t, Canvas root, Layer layer, List<Layer> layers, ref int sequence)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf || go.IsDestroyed) return;
            foreach (Canvas nested in go.GetComponents<Canvas>())
                if (nested != root && nested.enabled && nested.overrideSorting)
                {
                    layer = new Layer { canvas = nested, order = nested.sortingOrder, rootSerial = root.serial, sequence = sequence++ };
                    layers.Add(layer);
                }
            foreach (Graphic g in go.GetComponents<Graphic>()) if (g.enabled) layer.graphics.Add(g);
            foreach (Transform child in t) Walk(child, root, layer, layers, ref sequence);
        }

        // The GameObject of the top-most graphic the point hits: a raycast target on a canvas with
        // an enabled GraphicRaycaster, whose rect contains the point, not clipped away by a
        // RectMask2D and not under a CanvasGroup that stops raycasts.
        internal static GameObject Raycast(Vector2 point)
        {
            Canvas.SyncOverlayCanvases();
            List<Layer> layers = Layers();
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                List<Graphic> graphics = layers[i].graphics;
                for (int j = graphics.Count - 1; j >= 0; j--)
                {
                    Graphic g = graphics[j];
                    if (!g.raycastTarget || !HasRaycaster(g) || !UIGeometry.Contains(g.rectTransform, point)) continue;
                    if (PassesFilters(g, point)) return g.gameObject;
                }
            }
            return null;
        }

        static bool HasRaycaster(Graphic g)
        {
            Canvas canvas = g.canvas;
            if (canvas == null) return false;
            foreach (GraphicRaycaster raycaster in canvas.GetComponents<GraphicRaycaster>()) if (raycaster.enabled) return true;
            return false;
        }

        /// <summary>
        /// Only RectMask2D and CanvasGroup are tested on the way up. Unity asks every
        /// ICanvasRaycastFilter, so an Image's alpha hit threshold or a Mask does not stop a hit
        /// here.
        /// </summary>
        static bool PassesFilters(Graphic g, Vector2 point)
        {
            bool ignoreParentGroups = false;
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    if (c is Canvas canvas && canvas.overrideSorting) stop = true;
                    else if (c is RectMask2D mask && mask.isActiveAndEnabled && t is RectTransform rt && !UIGeometry.Contains(rt, point)) return false;
                    else if (c is CanvasGroup group && group.enabled && !ignoreParentGroups)
                    {
                        if (!group.blocksRaycasts) return false;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                    }
                }
                if (stop) break;
            }
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;

    // Drives the pointer from Mouse.current: hover enter/exit, press, release and click, drag
    // past the threshold, and the wheel, each frame.
    public class InputSystemUIInputModule : BaseInputModule
    {
        const int MousePointerId = 1;
        PointerEventData[] buttons;
        readonly List<GameObject> hovered = new List<GameObject>();
        GameObject pointerEnter;
        GameObject lastHit;
        int lastProcessedFrame = -1;

        // Binds the module to the default UI actions; the stand-in's module reads the mouse directly.
        public void AssignDefaultActions() { }

        protected override void OnDisable()
        {
            // Like the engine, a module going away ends hovers and presses.
            if (buttons != null)
                foreach (PointerEventData data in buttons)
                {
                    if (data.pointerPress != null) ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                    if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
                    Reset(data);
                }
            if (buttons != null) ExitAndEnter(buttons[0], null);
            lastProcessedFrame = -1;
            lastHit = null;
        }

        internal override bool IsPointerOverGameObject()
        {
            if (lastProcessedFrame == Engine.FrameCount) return lastHit != null;
            Mouse mouse = Mouse.current;
            return mouse != null && UIRaycast.Raycast(mouse.position.ReadValue()) != null;
        }

        internal override void Process()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null) return;
            EventSystem system = eventSystem;
            if (buttons == null)
            {
                buttons = new PointerEventData[3];
                for (int i = 0; i < 3; i++) buttons[i] = new PointerEventData(system) { button = (PointerEventData.InputButton)i, pointerId = MousePointerId };
            }
            Vector2 position = mouse.position.ReadValue(), delta = mouse.delta.ReadValue(), scroll = mouse.scroll.ReadValue();
            GameObject over = UIRaycast.Raycast(position);
            lastHit = over;
            lastProcessedFrame = Engine.FrameCount;
            foreach (PointerEventData data in buttons)
            {
                data.position = position;
                data.delta = delta;
                data.scrollDelta = Vector2.zero;
            }

            ExitAndEnter(buttons[0], over);
            ProcessButton(buttons[0], mouse.leftButton, over, system);
            ProcessButton(buttons[1], mouse.rightButton, over, system);
            ProcessButton(buttons[2], mouse.middleButton, over, system);

            if (scroll.sqrMagnitude > 0f)
            {
                PointerEventData data = buttons[0];
                // The mouse reports 120 per wheel notch; UI scrolling counts notches.
                data.scrollDelta = scroll / 120f;
                ExecuteEvents.ExecuteHierarchy<IScrollHandler>(over, h => h.OnScroll(data));
            }
        }

        void ProcessButton(PointerEventData data, ButtonControl control, GameObject over, EventSystem system)
        {
            if (control == null) return;
            if (control.wasPressedThisFrame) Press(data, over, system);
            if (control.isPressed || control.wasReleasedThisFrame) Drag(data, system);
            if (control.wasReleasedThisFrame) Release(data, over);
        }

        void Press(PointerEventData data, GameObject over, EventSystem system)
        {
            data.eligibleForClick = true;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            // Pressing somewhere else drops the selection.
            if (system != null)
            {
                GameObject selectable = SelectableAbove(over);
                if (selectable != system.currentSelectedGameObject) system.SetSelectedGameObject(null);
            }
            GameObject pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data));
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (pressed == null) pressed = click;
            float now = Time.unscaledTime;
            data.clickCount = pressed == data.lastPress && now - data.clickTime < .3f ? data.clickCount + 1 : 1;
            data.clickTime = now;
            data.pointerPress = pressed;
            data.lastPress = pressed;
            data.rawPointerPress = over;
            data.pointerClick = click;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (data.pointerDrag != null) ExecuteEvents.Execute<IInitializePotentialDragHandler>(data.pointerDrag, h => h.OnInitializePotentialDrag(data));
        }

        void Drag(PointerEventData data, EventSystem system)
        {
            if (data.pointerDrag == null || data.delta.sqrMagnitude <= 0f) return;
            if (!data.dragging)
            {
                float threshold = system != null ? system.pixelDragThreshold : 10f;
                if (data.useDragThreshold && (data.pressPosition - data.position).sqrMagnitude < threshold * threshold) return;
                ExecuteEvents.Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }
            // A drag taken over by another object ends the press without a click.
            if (data.pointerPress != data.pointerDrag)
            {
                if (data.pointerPress != null) ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        void Release(PointerEventData data, GameObject over)
        {
            if (data.pointerPress != null) ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (data.pointerClick != null && data.pointerClick == click && data.eligibleForClick)
                ExecuteEvents.Execute<IPointerClickHandler>(data.pointerClick, h => h.OnPointerClick(data));
            // No drop event is sent. On a release while dragging, Unity also sends OnDrop to the
            // IDropHandler above the object under the pointer before OnEndDrag.
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
            Reset(data);
        }

        static void Reset(PointerEventData data)
        {
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;
            data.pointerDrag = null;
            data.dragging = false;
        }

        // Exit for the objects the pointer left (up to the common ancestor), enter for the new ones.
        void ExitAndEnter(PointerEventData data, GameObject target)
        {
            if (target == null || pointerEnter == null)
            {
                foreach (GameObject go in hovered.ToArray()) ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                hovered.Clear();
                if (target == null) { SetEnter(null); return; }
            }
            if (pointerEnter == target && target != null) return;
            GameObject common = CommonRoot(pointerEnter, target);
            if (pointerEnter != null)
                for (Transform t = pointerEnter.transform; t != null; t = t.parent)
                {
                    if (common != null && common.transform == t) break;
                    GameObject go = t.gameObject;
                    ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                    hovered.Remove(go);
                }
            SetEnter(target);
            for (Transform t = target.transform; t != null && t.gameObject != common; t = t.parent)
            {
                GameObject go = t.gameObject;
                ExecuteEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                hovered.Add(go);
            }
        }

        void SetEnter(GameObject target)
        {
            pointerEnter = target;
            if (buttons != null) foreach (PointerEventData data in buttons) data.pointerEnter = target;
        }

        static GameObject CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform t = a.transform; t != null; t = t.parent)
                for (Transform u = b.transform; u != null; u = u.parent)
                    if (t == u) return t.gameObject;
            return null;
        }

        static GameObject SelectableAbove(GameObject go)
        {
            if (go == null) return null;
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (Selectable s in t.gameObject.GetComponents<Selectable>()) if (s.isActiveAndEnabled) return t.gameObject;
            return null;
        }
    }
}

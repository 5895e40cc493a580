// Stand-in for Unity's uGUI (Canvas, CanvasGroup, graphics, text, buttons, scroll views) and
// UnityEvents: plain code so the game builds and runs without the engine.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's uGUI canvases, graphics, text, selectables, scroll views and UnityEvent in
    /// plain C#, drawing nothing to the screen. Each sync places every root overlay canvas at the
    /// screen centre and scales it by its scale factor, so rect corners read as screen pixels.
    /// UIGeometry uses those corners for hit tests, RectMask2D clipping and screen rects.
    /// Graphic.RebuildDirtyGraphics fills each dirty graphic's VertexHelper once and then applies
    /// any Shadow effects, keeping only vertex and index counts. UIQuery walks UIRaycast layers to
    /// list or locate the Text that is shown, and Selectable, Button and ScrollRect respond to
    /// pointer event data.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    // A canvas lays out its RectTransform children. An overlay root canvas (ScreenSpaceCamera is
    // treated the same) keeps its transform at the screen centre scaled by scaleFactor, so a UI
    // point's world x,y are its screen pixels.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> All = new List<Canvas>();
        static int created;
        internal readonly int serial = ++created;
        float scaleFactorValue = 1f;

        public Canvas() { All.Add(this); }
        internal override void OnDestroyedByEngine() => All.Remove(this);

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }

        // A CanvasScaler on the root canvas decides the scale; nested canvases share their root's.
        public float scaleFactor
        {
            get
            {
                Canvas root = rootCanvas;
                if (root != this) return root.scaleFactor;
                if (renderMode != RenderMode.WorldSpace)
                {
                    CanvasScaler scaler = GetComponent<CanvasScaler>();
                    if (scaler != null && scaler.enabled) return scaler.ComputeScaleFactor(scaleFactorValue);
                }
                return scaleFactorValue;
            }
            set => scaleFactorValue = value;
        }

        internal bool isOverlay => renderMode != RenderMode.WorldSpace;
        internal bool isRootCanvas => ParentCanvas() == null;
        internal Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas up = ParentCanvas(); up != null; up = up.ParentCanvas()) root = up;
                return root;
            }
        }

        internal Canvas ParentCanvas()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
                foreach (Canvas c in t.gameObject.GetComponents<Canvas>()) if (c.enabled) return c;
            return null;
        }

        // Size of a root canvas: the screen in canvas units for overlay, else its own sizeDelta.
        internal Vector2 RootSize()
        {
            if (!isOverlay) return ((RectTransform)transform).sizeDelta;
            float s = scaleFactor;
            if (s <= 0f) s = 1f;
            return new Vector2(Screen.width / s, Screen.height / s);
        }

        internal void SyncOverlay()
        {
            if (!isOverlay || !isRootCanvas) return;
            var rt = (RectTransform)transform;
            float s = scaleFactor;
            Vector3 parentScale = rt.parent != null ? rt.parent.lossyScale : Vector3.one;
            rt.rotation = Quaternion.identity;
            rt.localScale = new Vector3(Divide(s, parentScale.x), Divide(s, parentScale.y), Divide(s, parentScale.z));
            rt.pivot = new Vector2(.5f, .5f);
            rt.position = new Vector3(Screen.width * .5f, Screen.height * .5f, 0f);
        }
        static float Divide(float a, float b) => b == 0f ? a : a / b;

        // Live, enabled root canvases that draw over the screen, in creation order.
        internal static List<Canvas> OverlayRoots()
        {
            var roots = new List<Canvas>();
            foreach (Canvas c in All.ToArray())
                if (!c.IsDestroyed && c.enabled && c.gameObject.activeInHierarchy && c.isOverlay && c.isRootCanvas) roots.Add(c);
            return roots;
        }

        internal static void SyncOverlayCanvases()
        {
            foreach (Canvas c in OverlayRoots()) c.SyncOverlay();
        }
    }

    // Fades, blocks raycasts for or disables interaction with everything under it.
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        internal bool ignoreParentGroups { get; set; }

        // Product of the enabled groups' alpha from t up, stopping after one that ignores its parents.
        internal static float EffectiveAlpha(Transform t)
        {
            float alpha = 1f;
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    alpha *= g.alpha;
                    if (g.ignoreParentGroups) return alpha;
                }
            return alpha;
        }

        internal static bool AllowsInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public sealed class CanvasRenderer : Component { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255) };
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            Canvas root = null;
            for (Transform t = rect; t != null; t = t.parent) { Canvas c = t.gameObject.GetComponent<Canvas>(); if (c != null && c.enabled) root = c; }
            if (root != null) root.SyncOverlay();
            return UIGeometry.Contains(rect, screenPoint);
        }
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        internal Font font;
        internal FontStyle fontStyle;
        internal bool richText;
        internal float scaleFactor;
        internal float lineSpacing;
        internal Vector2 generationExtents;
    }

    // Measures text with a plain per-character estimate (the stand-in has no glyphs): Hangul, CJK
    // and other wide symbols are one em, a space 0.3 em, anything else 0.56 em; bold is 5% wider.
    // Results are in pixels, i.e. scaled by the settings' scaleFactor, like the engine's generator.
    public class TextGenerator
    {
        internal TextGenerator() { }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float width = 0f;
            foreach (string line in Lines(str, settings.richText)) width = Math.Max(width, LineWidth(line, settings.fontSize, settings.fontStyle));
            return width * Scale(settings);
        }

        internal float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int lines = Lines(str, settings.richText).Length;
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return lines * settings.fontSize * 1.15f * spacing * Scale(settings);
        }

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0f ? s.scaleFactor : 1f;
        static string[] Lines(string str, bool richText) => Text.Displayed(str ?? "", richText).Split('\n');

        internal static float LineWidth(string line, int fontSize, FontStyle style)
        {
            float em = 0f;
            foreach (char c in line) em += c == ' ' ? .3f : c >= 0x1100 ? 1f : .56f;
            float bold = style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 1.05f : 1f;
            return em * fontSize * bold;
        }
    }

    // Screen-space geometry shared by the raycaster, the queries and RectTransformUtility.
    internal static class UIGeometry
    {
        static readonly Vector3[] corners = new Vector3[4];

        internal static Vector3[] Corners(RectTransform rt)
        {
            var four = new Vector3[4];
            rt.GetWorldCorners(four);
            return four;
        }

        // Whether the point is inside the quad of the rect's world corners (x,y = screen pixels on
        // overlay canvases); a collapsed quad contains nothing.
        internal static bool Contains(RectTransform rt, Vector2 p)
        {
            rt.GetWorldCorners(corners);
            float sign = 0f;
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = corners[i], b = corners[(i + 1) % 4];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (Math.Abs(cross) < 1e-6f) continue;
                if (sign == 0f) sign = Math.Sign(cross);
                else if (Math.Sign(cross) != sign) return false;
            }
            float area = (corners[2].x - corners[0].x) * (corners[1].y - corners[3].y) - (corners[1].x - corners[3].x) * (corners[2].y - corners[0].y);
            return Math.Abs(area) > 1e-6f;
        }

        internal static Rect ScreenRect(RectTransform rt)
        {
            rt.GetWorldCorners(corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Vector3 c in corners) { xMin = Math.Min(xMin, c.x); yMin = Math.Min(yMin, c.y); xMax = Math.Max(xMax, c.x); yMax = Math.Max(yMax, c.y); }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        internal static Rect Intersect(Rect a, Rect b)
        {
            float xMin = Math.Max(a.xMin, b.xMin), yMin = Math.Max(a.yMin, b.yMin);
            float xMax = Math.Min(a.xMax, b.xMax), yMax = Math.Min(a.yMax, b.yMax);
            return new Rect(xMin, yMin, Math.Max(0f, xMax - xMin), Math.Max(0f, yMax - yMin));
        }

        // The screen area left by the enabled RectMask2Ds above t (itself included).
        internal static Rect ClipRect(Transform t, Rect area)
        {
            for (; t != null; t = t.parent)
                foreach (RectMask2D mask in t.gameObject.GetComponents<RectMask2D>())
                    if (mask.enabled && t is RectTransform rt) area = Intersect(area, ScreenRect(rt));
            return area;
        }
    }
}

namespace UnityEngine.UI
{
    // Scales an overlay root canvas with the screen.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // ScaleWithScreenSize matches width or height: 2^lerp(log2(w/refW), log2(h/refH), match).
        internal float ComputeScaleFactor(float constant)
        {
            // ConstantPhysicalSize always gives 1 here, while Unity works it out from the screen
            // DPI. ConstantPixelSize returns the canvas's own scale factor, while Unity uses a
            // scale factor set on the scaler. ScaleWithScreenSize only ever matches width or
            // height, because the stub has no Expand or Shrink screen match mode.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return uiScaleMode == ScaleMode.ConstantPixelSize ? constant : 1f;
            Vector2 reference = referenceResolution;
            if (reference.x <= 0f || reference.y <= 0f || Screen.width <= 0 || Screen.height <= 0) return 1f;
            double logWidth = Math.Log(Screen.width / reference.x, 2), logHeight = Math.Log(Screen.height / reference.y, 2);
            double match = Mathf.Clamp01(matchWidthOrHeight);
            return (float)Math.Pow(2, logWidth + (logHeight - logWidth) * match);
        }
    }

    // Marks a canvas as one the pointer is raycast against.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    public class VertexHelper
    {
        internal readonly List<UIVertex> vertices = new List<UIVertex>();
        internal readonly List<int> indices = new List<int>();

        internal VertexHelper() { }

        public int currentVertCount => vertices.Count;
        internal int currentIndexCount => indices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }

    // Anything drawn on a canvas. Dirty graphics rebuild their mesh once a frame, after LateUpdate.
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> enabledGraphics = new HashSet<Graphic>(ReferenceEqualityComparer.Instance);
        Color colorValue = Color.white;
        bool dirty = true;
        Rect builtRect;
        // What the last rebuild produced.
        internal int rebuildCount, builtVertexCount, builtIndexCount;

        public virtual Color color
        {
            get => colorValue;
            set { if (colorValue.Equals(value)) return; colorValue = value; SetVerticesDirty(); }
        }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // The nearest enabled canvas at or above this graphic.
        internal Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (Canvas c in t.gameObject.GetComponents<Canvas>()) if (c.enabled) return c;
                return null;
            }
        }

        internal virtual void SetVerticesDirty() => dirty = true;
        internal virtual void SetAllDirty() => dirty = true;

        protected override void OnEnable() { enabledGraphics.Add(this); SetAllDirty(); }
        protected override void OnDisable() => enabledGraphics.Remove(this);
        internal override void OnDestroyedByEngine() => enabledGraphics.Remove(this);

        // The plain mesh: one quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            Color32 c = color;
            vh.AddVert(new UIVertex { position = new Vector3(r.xMin, r.yMin, 0f), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMin, r.yMax, 0f), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMax, r.yMax, 0f), color = c });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMax, r.yMin, 0f), color = c });
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Called by the player loop: every active, enabled graphic under a canvas that is dirty, or
        // whose rect changed since its last build, gets one OnPopulateMesh, then its mesh effects.
        internal static void RebuildDirtyGraphics()
        {
            Canvas.SyncOverlayCanvases();
            var graphics = new Graphic[enabledGraphics.Count];
            enabledGraphics.CopyTo(graphics);
            foreach (Graphic g in graphics)
            {
                if (g.IsDestroyed) { enabledGraphics.Remove(g); continue; }
                if (!g.isActiveAndEnabled || g.rectTransform == null || g.canvas == null) continue;
                Rect r = g.rectTransform.rect;
                if (!g.dirty && r == g.builtRect) continue;
                g.dirty = false;
                g.builtRect = r;
                var vh = new VertexHelper();
                try
                {
                    if (r.width >= 0f && r.height >= 0f) g.OnPopulateMesh(vh);
                    foreach (Shadow effect in g.GetComponents<Shadow>()) if (effect.enabled) effect.ModifyMesh(vh, g);
                }
                catch (Exception e) { Engine.Errors.Add(e); Debug.LogError(e); }
                g.rebuildCount++;
                g.builtVertexCount = vh.currentVertCount;
                g.builtIndexCount = vh.currentIndexCount;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Image builds no mesh from its sprite. It draws the plain quad inherited from Graphic,
    /// whatever its sprite, type or preserveAspect are set to. Unity builds simple, sliced, tiled
    /// or filled geometry from the sprite instead.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        Sprite spriteValue;
        Type typeValue;
        bool preserveAspectValue;

        public Sprite sprite { get => spriteValue; set { if (spriteValue == value) return; spriteValue = value; SetAllDirty(); } }
        public Type type { get => typeValue; set { if (typeValue == value) return; typeValue = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => preserveAspectValue; set { if (preserveAspectValue == value) return; preserveAspectValue = value; SetVerticesDirty(); } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture textureValue;
        public Texture texture { get => textureValue; set { if (textureValue == value) return; textureValue = value; SetAllDirty(); } }
    }

    /// <summary>
    /// Text makes no glyph quads. Its mesh is the single quad from Graphic, and its size comes only
    /// from TextGenerator's per-character estimate. Unity's Text builds one quad per visible
    /// character from the font.
    /// </summary>
    public class Text : MaskableGraphic
    {
        static readonly Regex RichTags = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?( [^>]*)?>", RegexOptions.IgnoreCase);
        string textValue = "";
        Font fontValue;
        int fontSizeValue = 14;
        FontStyle fontStyleValue;
        TextAnchor alignmentValue;
        HorizontalWrapMode horizontalOverflowValue;
        VerticalWrapMode verticalOverflowValue;
        bool supportRichTextValue = true;
        TextGenerator layoutGenerator;

        public virtual string text
        {
            get => textValue;
            set { value = value ?? ""; if (textValue == value) return; textValue = value; SetVerticesDirty(); }
        }
        public Font font { get => fontValue; set { if (fontValue == value) return; fontValue = value; SetAllDirty(); } }
        public int fontSize { get => fontSizeValue; set { if (fontSizeValue == value) return; fontSizeValue = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get => fontStyleValue; set { if (fontStyleValue == value) return; fontStyleValue = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get => alignmentValue; set { if (alignmentValue == value) return; alignmentValue = value; SetVerticesDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get => horizontalOverflowValue; set { if (horizontalOverflowValue == value) return; horizontalOverflowValue = value; SetVerticesDirty(); } }
        public VerticalWrapMode verticalOverflow { get => verticalOverflowValue; set { if (verticalOverflowValue == value) return; verticalOverflowValue = value; SetVerticesDirty(); } }
        public bool supportRichText { get => supportRichTextValue; set { if (supportRichTextValue == value) return; supportRichTextValue = value; SetVerticesDirty(); } }
        /// <summary>
        /// Best fit is stored here but nothing reads it, so text never shrinks between the min and
        /// max sizes as Unity's Text does when this is on.
        /// </summary>
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        internal float lineSpacing { get; set; } = 1f;

        public TextGenerator cachedTextGeneratorForLayout => layoutGenerator ?? (layoutGenerator = new TextGenerator());

        // Dynamic fonts render at the canvas scale.
        public float pixelsPerUnit
        {
            get { Canvas c = canvas; return c != null ? c.scaleFactor : 1f; }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, fontSize = fontSize, fontStyle = fontStyle, richText = supportRichText, scaleFactor = pixelsPerUnit,
            lineSpacing = lineSpacing, generationExtents = extents, horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow,
        };

        // Plain estimates in canvas units, from the font size and the characters.
        internal float preferredWidth
        {
            get { TextGenerationSettings s = GetGenerationSettings(Vector2.zero); s.horizontalOverflow = HorizontalWrapMode.Overflow; return cachedTextGeneratorForLayout.GetPreferredWidth(text, s) / pixelsPerUnit; }
        }
        internal float preferredHeight
        {
            get { TextGenerationSettings s = GetGenerationSettings(Vector2.zero); return cachedTextGeneratorForLayout.GetPreferredHeight(text, s) / pixelsPerUnit; }
        }

        // The characters shown: rich-text tags removed when rich text is on.
        internal static string Displayed(string value, bool richText) => richText ? RichTags.Replace(value, "") : value;
        internal string displayedText => Displayed(text, supportRichText);
    }

    // Mesh effect that adds an offset copy of the graphic's vertices beneath it.
    public class Shadow : UIBehaviour
    {
        Color effectColorValue = new Color(0f, 0f, 0f, .5f);
        Vector2 effectDistanceValue = new Vector2(1f, -1f);
        bool useGraphicAlphaValue = true;

        public Color effectColor { get => effectColorValue; set { effectColorValue = value; Touch(); } }
        public Vector2 effectDistance { get => effectDistanceValue; set { effectDistanceValue = value; Touch(); } }
        public bool useGraphicAlpha { get => useGraphicAlphaValue; set { useGraphicAlphaValue = value; Touch(); } }

        void Touch() { Graphic g = GetComponent<Graphic>(); if (g != null) g.SetVerticesDirty(); }
        protected override void OnEnable() => Touch();
        protected override void OnDisable() => Touch();

        internal void ModifyMesh(VertexHelper vh, Graphic graphic)
        {
            int count = vh.vertices.Count, indexCount = vh.indices.Count;
            for (int i = 0; i < count; i++)
            {
                UIVertex v = vh.vertices[i];
                Color32 c = effectColor;
                if (useGraphicAlpha) c.a = (byte)(c.a * v.color.a / 255);
                vh.vertices.Add(new UIVertex { position = v.position + new Vector3(effectDistance.x, effectDistance.y, 0f), color = c });
            }
            // The shadow copy is drawn first, beneath the original.
            var shadowIndices = new List<int>(indexCount);
            for (int i = 0; i < indexCount; i++) shadowIndices.Add(vh.indices[i] + count);
            vh.indices.InsertRange(0, shadowIndices);
        }
    }

    // Clips its children (for drawing and for the pointer) to its own rect.
    public class RectMask2D : UIBehaviour { }

    // A scroll view: the wheel over it moves content within the viewport.
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        internal bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;

        RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        void IScrollHandler.OnScroll(PointerEventData data)
        {
            if (!isActiveAndEnabled || content == null) return;
            Vector2 delta = data.scrollDelta;
            // Wheel down is negative, and moves the content up to show what is below.
            delta.y *= -1f;
            if (vertical && !horizontal) { if (Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (horizontal && !vertical) { if (Math.Abs(delta.y) > Math.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Vector2 start = content.anchoredPosition;
            Vector2 position = start + delta * scrollSensitivity;
            // Elastic is clamped here right away, the same as Clamped. Unity's OnScroll only
            // clamps Clamped content, and Elastic content is pulled back by a spring over later
            // frames.
            if (movementType != MovementType.Unrestricted) position += Offset(position - start);
            if (!horizontal) position.x = start.x;
            if (!vertical) position.y = start.y;
            content.anchoredPosition = position;
        }

        // How far the content, moved by delta, must shift back to stay within the view (content
        // smaller than the view is held at its pivot side). Measured in the content's parent space.
        Vector2 Offset(Vector2 delta)
        {
            Transform frame = content.parent;
            if (frame == null) return Vector2.zero;
            Bounds2(frame, content, out Vector2 min, out Vector2 max);
            Bounds2(frame, viewRect, out Vector2 viewMin, out Vector2 viewMax);
            Vector2 size = max - min, viewSize = viewMax - viewMin, centre = (min + max) * .5f;
            Vector2 pivot = content.pivot;
            if (viewSize.x > size.x) { centre.x -= (viewSize.x - size.x) * (pivot.x - .5f); size.x = viewSize.x; }
            if (viewSize.y > size.y) { centre.y -= (viewSize.y - size.y) * (pivot.y - .5f); size.y = viewSize.y; }
            min = centre - size * .5f + delta;
            max = centre + size * .5f + delta;
            Vector2 offset = Vector2.zero;
            if (horizontal)
            {
                if (viewMin.x - min.x < -0.001f) offset.x = viewMin.x - min.x;
                else if (viewMax.x - max.x > 0.001f) offset.x = viewMax.x - max.x;
            }
            if (vertical)
            {
                if (viewMax.y - max.y > 0.001f) offset.y = viewMax.y - max.y;
                else if (viewMin.y - min.y < -0.001f) offset.y = viewMin.y - min.y;
            }
            return offset;
        }

        static void Bounds2(Transform frame, RectTransform rt, out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in UIGeometry.Corners(rt))
            {
                Vector3 p = frame.InverseTransformPoint(corner);
                min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
            }
        }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float fadeDuration { get; set; }

        internal static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(.9608f, .9608f, .9608f, 1f),
            pressedColor = new Color(.7843f, .7843f, .7843f, 1f),
            selectedColor = new Color(.9608f, .9608f, .9608f, 1f),
            disabledColor = new Color(.7843f, .7843f, .7843f, .502f),
            fadeDuration = .1f,
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        internal static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    // Something the pointer can press. Interaction also needs every CanvasGroup above to allow it.
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        bool interactableValue = true;
        internal bool isPointerInside, isPointerDown;

        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                EventSystem system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject) system.SetSelectedGameObject(null);
            }
        }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        /// <summary>
        /// The transition and colors are stored but never applied. No graphic is ever tinted or
        /// swapped here. Unity changes targetGraphic's colour, sprite or animation on normal,
        /// highlighted, pressed, selected and disabled states.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;

        internal bool IsInteractable() => interactable && CanvasGroup.AllowsInteraction(transform);

        protected override void OnDisable() { isPointerInside = isPointerDown = false; }

        void IPointerDownHandler.OnPointerDown(PointerEventData data)
        {
            if (data.button != PointerEventData.InputButton.Left) return;
            EventSystem system = EventSystem.current;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && system != null) system.SetSelectedGameObject(gameObject);
            isPointerDown = true;
        }
        void IPointerUpHandler.OnPointerUp(PointerEventData data) { if (data.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        void IPointerEnterHandler.OnPointerEnter(PointerEventData data) => isPointerInside = true;
        void IPointerExitHandler.OnPointerExit(PointerEventData data) => isPointerInside = false;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void IPointerClickHandler.OnPointerClick(PointerEventData data)
        {
            if (data.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !IsInteractable()) return;
            onClick?.Invoke();
        }
    }

    // What the host reads and clicks: the texts shown on the overlay canvases.
    internal static class UIQuery
    {
        // Every shown Text, grouped per canvas, top-most canvas first; within a canvas in
        // hierarchy order. A text is shown when it is active and enabled on an enabled overlay
        // canvas, has characters, is not faded out (its colour or its CanvasGroups), is not wholly
        // clipped by a RectMask2D and is at least partly on screen.
        internal static List<(string canvas, string text, Rect screenRect)> VisibleTexts()
        {
            var found = new List<(string, string, Rect)>();
            foreach (var (canvas, text, rect, _) in Shown(topFirst: false)) found.Add((canvas.gameObject.name, text.displayedText, rect));
            return found;
        }

        // The centre of the top-most shown Text reading the label (trimmed, tags removed), else of
        // one containing it.
        internal static Vector2? FindLabel(string label)
        {
            if (label == null) return null;
            string wanted = label.Trim();
            if (wanted.Length == 0) return null;
            var shown = Shown(topFirst: true);
            foreach (var (_, text, _, visible) in shown)
                if (text.displayedText.Trim() == wanted) return visible.center;
            foreach (var (_, text, _, visible) in shown)
                if (text.displayedText.Contains(wanted)) return visible.center;
            return null;
        }

        static List<(Canvas canvas, Text text, Rect rect, Rect visible)> Shown(bool topFirst)
        {
            Canvas.SyncOverlayCanvases();
            var screen = new Rect(0f, 0f, Screen.width, Screen.height);
            var result = new List<(Canvas, Text, Rect, Rect)>();
            List<UIRaycast.Layer> layers = UIRaycast.Layers();
            layers.Reverse();
            foreach (UIRaycast.Layer layer in layers)
            {
                var graphics = new List<Graphic>(layer.graphics);
                if (topFirst) graphics.Reverse();
                foreach (Graphic g in graphics)
                {
                    if (!(g is Text text) || string.IsNullOrWhiteSpace(text.displayedText)) continue;
                    if (text.color.a <= .01f || CanvasGroup.EffectiveAlpha(text.transform) <= .01f) continue;
                    Rect rect = UIGeometry.ScreenRect(text.rectTransform);
                    Rect area = UIGeometry.ClipRect(text.transform, screen);
                    Rect visible;
                    if (rect.width > 0f && rect.height > 0f)
                    {
                        visible = UIGeometry.Intersect(rect, area);
                        if (visible.width <= 0f || visible.height <= 0f) continue;
                    }
                    else
                    {
                        if (!area.Contains(rect.center)) continue;
                        visible = rect;
                    }
                    result.Add((layer.canvas, text, rect, visible));
                }
            }
            return result;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) calls.Add(call); }
        internal void RemoveListener(UnityAction call) => calls.Remove(call);
        internal void RemoveAllListeners() => calls.Clear();
        internal void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) calls.Add(call); }
        internal void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        internal void RemoveAllListeners() => calls.Clear();
        internal void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

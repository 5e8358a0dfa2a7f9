// Stand-in for the Unity engine: RectTransform (UI layout by anchors, pivot and size) and RectTransformUtility.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The UI rectangle. Layout as in Unity: a child's rect size = parent rect size * (anchorMax - anchorMin)
    /// + sizeDelta; its pivot sits, in the parent's local space, at parentRect.min + parentRect.size *
    /// Lerp(anchorMin, anchorMax, pivot) + anchoredPosition. A RectTransform holding a root screen-space
    /// Canvas (no Canvas above it) covers the screen (1920x1080 divided by the canvas scale factor) with its
    /// pivot at the screen centre, so a UI element's world position is its screen position.
    /// </summary>
    public sealed class RectTransform : Transform
    {

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin
        {
            get
            {
                return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x,
                                   anchoredPosition.y - sizeDelta.y * pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x),
                                                anchoredPosition.y + dy * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x),
                                   anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x,
                                                anchoredPosition.y + dy * pivot.y);
            }
        }

        /// <summary>The rectangle in this transform's own local space, the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// With a RectTransform parent, x and y come from the layout and z is the stored value; the setter
        /// moves anchoredPosition to match. A root screen-space canvas sits at the screen centre, under any parent.
        /// </summary>
        public override Vector3 localPosition
        {
            get
            {
                Vector3 stored = base.localPosition;
                if (ScreenCanvas() != null)
                {
                    Vector3 centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                    return parent != null ? parent.InverseTransformPoint(centre) : centre;
                }
                Vector2 reference = AnchorReference();
                return new Vector3(reference.x + anchoredPosition.x, reference.y + anchoredPosition.y, stored.z);
            }
            set
            {
                base.localPosition = value;
                if (ScreenCanvas() != null) return;
                Vector2 reference = AnchorReference();
                anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            }
        }

        /// <summary>
        /// The root screen-space canvas on this transform, which covers the screen wherever its object
        /// hangs, or null. A canvas with another Canvas among its ancestors is nested, not a root.
        /// </summary>
        internal Canvas ScreenCanvas()
        {
            if (gameObject == null) return null;
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null) return null;
            for (Transform p = parent; p != null; p = p.parent)
                if (p.GetComponent<Canvas>() != null) return null;
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.renderMode == RenderMode.ScreenSpaceCamera)
                return canvas;
            return null;
        }

        /// <summary>Width and height of the rect.</summary>
        internal Vector2 Size()
        {
            Canvas canvas = ScreenCanvas();
            if (canvas != null)
            {
                float scale = canvas.ScaleFactor;
                if (scale <= 0f) scale = 1f;
                return new Vector2(Screen.width / scale, Screen.height / scale);
            }
            RectTransform p = parent as RectTransform;
            Vector2 parentSize = p != null ? p.Size() : new Vector2(0f, 0f);
            return new Vector2(parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                               parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
        }

        /// <summary>
        /// Where anchoredPosition (0,0) puts the pivot, in the parent's local space: parentRect.min +
        /// parentRect.size * Lerp(anchorMin, anchorMax, pivot). Without a RectTransform parent it is the origin.
        /// </summary>
        private Vector2 AnchorReference()
        {
            RectTransform p = parent as RectTransform;
            if (p == null) return new Vector2(0f, 0f);
            Vector2 size = p.Size();
            float minX = -p.pivot.x * size.x;
            float minY = -p.pivot.y * size.y;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(minX + size.x * ax, minY + size.y * ay);
        }

        /// <summary>The rect's corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        internal Vector3[] WorldCorners()
        {
            Vector2 size = Size();
            float x0 = -pivot.x * size.x;
            float y0 = -pivot.y * size.y;
            float x1 = x0 + size.x;
            float y1 = y0 + size.y;
            return new Vector3[]
            {
                TransformPoint(new Vector3(x0, y0, 0f)),
                TransformPoint(new Vector3(x0, y1, 0f)),
                TransformPoint(new Vector3(x1, y1, 0f)),
                TransformPoint(new Vector3(x1, y0, 0f)),
            };
        }

        /// <summary>
        /// A screen point as fractions (a along the bottom edge, b along the left edge) of the rect seen
        /// from the screen; false when the rect has no area on screen.
        /// </summary>
        internal bool ScreenFractions(Vector2 screenPoint, out float a, out float b)
        {
            Vector3[] c = WorldCorners();
            float ux = c[3].x - c[0].x, uy = c[3].y - c[0].y;
            float vx = c[1].x - c[0].x, vy = c[1].y - c[0].y;
            float det = ux * vy - uy * vx;
            if (Math.Abs(det) < 1e-12f)
            {
                a = 0f;
                b = 0f;
                return false;
            }
            float px = screenPoint.x - c[0].x, py = screenPoint.y - c[0].y;
            a = (px * vy - py * vx) / det;
            b = (ux * py - uy * px) / det;
            return true;
        }
    }

    /// <summary>Screen-point tests on RectTransforms. Overlay canvases only: the camera is not used.</summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            if (!rect.ScreenFractions(screenPoint, out float a, out float b)) return false;
            return a >= 0f && a <= 1f && b >= 0f && b <= 1f;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            if (rect == null) return false;
            if (!rect.ScreenFractions(screenPoint, out float a, out float b)) return false;
            Vector2 size = rect.Size();
            Vector2 pivot = rect.pivot;
            localPoint = new Vector2((a - pivot.x) * size.x, (b - pivot.y) * size.y);
            return true;
        }
    }
}

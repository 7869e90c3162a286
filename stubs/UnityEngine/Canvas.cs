// Stand-in for UnityEngine: Canvas, CanvasGroup, CanvasRenderer, RenderMode, RectTransformUtility.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public bool overrideSorting;
        public int sortingOrder;
        public int sortingLayerID;
        public float planeDistance = 100f;
        public float scaleFactor = 1f;
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }

        public bool isRootCanvas { get { for (Transform t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) top = c; }
                return top;
            }
        }

        public static event Action willRenderCanvases;
        public static void ForceUpdateCanvases() { UpdateCanvases(); }

        // The engine's canvas pass: root canvases placed on the screen or before their camera, then the layout groups.
        internal static void UpdateCanvases()
        {
            foreach (Canvas c in FindObjectsOfType<Canvas>()) if (c.enabled && c.isRootCanvas) c.Place();
            UI.LayoutRebuilder.LayoutAll(null);
            willRenderCanvases?.Invoke();
        }

        private void Place()
        {
            if (renderMode == RenderMode.WorldSpace || !(transform is RectTransform rt)) return;
            float k = scaleFactor > 0f ? scaleFactor : 1f;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / k, Screen.height / k);
            Camera cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            float s = k;
            if (cam == null)
            {
                // overlay: one unit a pixel, the origin at the screen's bottom-left corner
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
            else
            {
                // camera: the plane planeDistance before the camera, exactly filling its view
                float h = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                s = h / Screen.height * k;
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
            }
            Vector3 ps = rt.parent != null ? rt.parent.lossyScale : Vector3.one;
            rt.localScale = new Vector3(s / ps.x, s / ps.y, s / ps.z);
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public partial class CanvasRenderer : Component { }

    public static partial class RectTransformUtility
    {
        // Where a screen point falls on the rect's plane, in its local space; a null camera means an overlay canvas.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            // a rect scaled to nothing has no area to hit
            Vector3 ls = rect.lossyScale;
            if (Math.Abs(ls.x) < 1e-6f || Math.Abs(ls.y) < 1e-6f) return false;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -1000f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(normal, ray.direction);
            if (Math.Abs(denom) < 1e-6f) return false;
            // Unlike Unity, which returns false when the rect's plane lies behind the ray's
            // origin, this stub also counts a negative d as a hit and returns true with the point
            // behind the camera or screen.
            float d = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(d));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p) && rect.rect.Contains(p);

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

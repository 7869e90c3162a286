// Stand-in for UnityEngine.Camera: screen <-> world conversions for orthographic and perspective cameras.
using System;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        /// <summary>
        /// A camera here starts orthographic, unlike Unity, where a new camera is perspective.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / Math.Max(1, pixelHeight);

        // half extents of the view at distance z
        private Vector2 Half(float z)
        {
            float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 half = Half(p.z);
            var local = new Vector3((p.x / pixelWidth * 2f - 1f) * half.x, (p.y / pixelHeight * 2f - 1f) * half.y, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Vector2 half = Half(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * pixelWidth, (local.y / half.y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
            // The perspective ray starts at the camera's position here, while Unity's starts on
            // the near plane; the direction is the same.
            Vector3 o = transform.position;
            return new Ray(o, ScreenToWorldPoint(new Vector3(p.x, p.y, 1f)) - o);
        }
    }
}

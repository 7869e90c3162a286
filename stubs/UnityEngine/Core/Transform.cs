// Stand-in for UnityEngine: Transform (hierarchy and space conversions) and RectTransform (anchored layout rects).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentRaw;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionRaw;
        private Quaternion localRotationRaw = Quaternion.identity;
        private Vector3 localScaleRaw = Vector3.one;

        public virtual Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; } }
        public Quaternion localRotation { get { return localRotationRaw; } set { localRotationRaw = value.normalized; } }
        public Vector3 localScale { get { return localScaleRaw; } set { localScaleRaw = value; } }
        public Vector3 localEulerAngles { get { return localRotationRaw.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentRaw != null ? parentRaw.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentRaw != null ? parentRaw.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { Quaternion q = localRotationRaw; for (Transform t = parentRaw; t != null; t = t.parentRaw) q = t.localRotationRaw * q; return q; }
            set { localRotation = parentRaw != null ? Quaternion.Inverse(parentRaw.rotation) * value : value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { Vector3 s = localScaleRaw; for (Transform t = parentRaw; t != null; t = t.parentRaw) s = Vector3.Scale(t.localScaleRaw, s); return s; } }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; t != null; t = t.parentRaw) p = t.localPosition + t.localRotationRaw * Vector3.Scale(t.localScaleRaw, p);
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var chain = new List<Transform>();
            for (Transform t = this; t != null; t = t.parentRaw) chain.Add(t);
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Transform t = chain[i];
                p = Div(Quaternion.Inverse(t.localRotationRaw) * (p - t.localPosition), t.localScaleRaw);
            }
            return p;
        }

        private static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        // ---- hierarchy

        public Transform parent { get { return parentRaw; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root transform always reports index 0 here, and SetSiblingIndex leaves a root where it
        /// is; Unity orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentRaw != null ? parentRaw.children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            if (parentRaw == null) return;
            List<Transform> l = parentRaw.children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRaw) if (t == p) return true; return false; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform hit = null;
                foreach (Transform c in t.children) if (!c.destroyed && c.name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRaw) return;
            SetParentRaw(p, worldPositionStays);
            Engine.Sync(gameObject);
        }

        // Reparents without waking or sleeping anything; the caller syncs.
        internal void SetParentRaw(Transform p, bool worldPositionStays)
        {
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform under its own child."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (parentRaw != null) parentRaw.children.Remove(this);
            parentRaw = p;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            localRotation = p != null ? Quaternion.Inverse(p.rotation) * wr : wr;
            localScale = p != null ? Div(ws, p.lossyScale) : ws;
            position = wp;
        }

        internal virtual void CopyLocalTo(Transform to)
        {
            to.localPositionRaw = localPositionRaw;
            to.localRotationRaw = localRotationRaw;
            to.localScaleRaw = localScaleRaw;
        }

        // Adding a RectTransform to a plain object swaps its Transform in place, as the engine does.
        internal void SwapForRect()
        {
            var rt = new RectTransform { gameObject = gameObject };
            rt.localRotationRaw = localRotationRaw;
            rt.localScaleRaw = localScaleRaw;
            rt.parentRaw = parentRaw;
            if (parentRaw != null) parentRaw.children[parentRaw.children.IndexOf(this)] = rt;
            rt.children.AddRange(children);
            foreach (Transform c in children) c.parentRaw = rt;
            children.Clear();
            gameObject.components[0] = rt;
            rt.localPosition = localPositionRaw;
            destroyed = true;
        }
    }

    public partial class RectTransform : Transform
    {
        private Vector2 anchorMinRaw = new Vector2(0.5f, 0.5f), anchorMaxRaw = new Vector2(0.5f, 0.5f), pivotRaw = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaRaw = new Vector2(100f, 100f), anchoredRaw;

        public Vector2 anchorMin { get { return anchorMinRaw; } set { anchorMinRaw = value; } }
        public Vector2 anchorMax { get { return anchorMaxRaw; } set { anchorMaxRaw = value; } }
        public Vector2 pivot { get { return pivotRaw; } set { pivotRaw = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaRaw; } set { sizeDeltaRaw = value; } }
        public Vector2 anchoredPosition { get { return anchoredRaw; } set { anchoredRaw = value; } }

        private Rect ParentRect => parentRaw is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point the anchored position is measured from, in the parent's local space.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = anchorMinRaw + Vector2.Scale(anchorMaxRaw - anchorMinRaw, pivotRaw);
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 r = AnchorReference + anchoredRaw; return new Vector3(r.x, r.y, localPositionRaw.z); }
            set { anchoredRaw = (Vector2)value - AnchorReference; localPositionRaw.z = value.z; }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect.size, anchorMaxRaw - anchorMinRaw) + sizeDeltaRaw;
                return new Rect(-pivotRaw.x * size.x, -pivotRaw.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredRaw - Vector2.Scale(sizeDeltaRaw, pivotRaw); }
            set { Vector2 d = value - offsetMin; sizeDeltaRaw -= d; anchoredRaw += Vector2.Scale(d, Vector2.one - pivotRaw); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredRaw + Vector2.Scale(sizeDeltaRaw, Vector2.one - pivotRaw); }
            set { Vector2 d = value - offsetMax; sizeDeltaRaw += d; anchoredRaw += Vector2.Scale(d, pivotRaw); }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal override void CopyLocalTo(Transform to)
        {
            base.CopyLocalTo(to);
            if (!(to is RectTransform r)) return;
            r.anchorMinRaw = anchorMinRaw; r.anchorMaxRaw = anchorMaxRaw; r.pivotRaw = pivotRaw;
            r.sizeDeltaRaw = sizeDeltaRaw; r.anchoredRaw = anchoredRaw;
        }
    }
}

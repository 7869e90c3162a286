// Stand-in for UnityEngine.UI layout: LayoutElement, LayoutGroup, grid and vertical groups, ContentSizeFitter, LayoutRebuilder.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();

        // Places the children it drives; run by the canvas pass.
        internal virtual void SetLayout() { }

        // The active children that take part in the layout.
        protected List<RectTransform> Driven()
        {
            var l = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                LayoutElement le = t.GetComponent<LayoutElement>();
                if (t.gameObject.activeSelf && t is RectTransform rt && !(le != null && le.enabled && le.ignoreLayout)) l.Add(rt);
            }
            return l;
        }
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        // Cells from the top-left corner, row by row; the block sits in the rect by childAlignment.
        internal override void SetLayout()
        {
            List<RectTransform> kids = Driven();
            if (kids.Count == 0) return;
            Rect r = ((RectTransform)transform).rect;
            Vector2 step = cellSize + spacing;
            int n = kids.Count;
            int cols = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(n / (float)Math.Max(1, constraintCount))
                : Mathf.FloorToInt((r.width - padding.horizontal + spacing.x + 0.001f) / step.x);
            cols = Mathf.Clamp(cols, 1, n);
            int rows = Mathf.CeilToInt(n / (float)cols);
            Vector2 need = new Vector2(cols * step.x - spacing.x, rows * step.y - spacing.y);
            int a = (int)childAlignment;
            float x0 = padding.left + (r.width - padding.horizontal - need.x) * (a % 3) * 0.5f;
            float y0 = padding.top + (r.height - padding.vertical - need.y) * (a / 3) * 0.5f;
            for (int i = 0; i < n; i++)
            {
                RectTransform c = kids[i];
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                c.sizeDelta = cellSize;
                c.anchoredPosition = new Vector2(x0 + i % cols * step.x + cellSize.x * c.pivot.x, -(y0 + i / cols * step.y + cellSize.y * (1f - c.pivot.y)));
            }
        }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// These settings are only stored: no vertical group here overrides SetLayout, so its
        /// children stay where they are, unlike Unity's VerticalLayoutGroup, which sizes and places
        /// them.
        /// </summary>
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class ContentSizeFitter : UIBehaviour { }

    public static partial class LayoutRebuilder
    {
        // Hook for the layout pass: set by whoever lays groups out.
        public static Action<RectTransform> Rebuild;
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { LayoutAll(layoutRoot); Rebuild?.Invoke(layoutRoot); }

        // Every active group (under root, or everywhere), parents before children.
        internal static void LayoutAll(Transform root)
        {
            LayoutGroup[] groups = root != null ? root.GetComponentsInChildren<LayoutGroup>() : Object.FindObjectsOfType<LayoutGroup>();
            var order = new List<(int, LayoutGroup)>();
            foreach (LayoutGroup g in groups)
            {
                int depth = 0;
                for (Transform t = g.transform; t != null; t = t.parent) depth++;
                if (g.enabled) order.Add((depth, g));
            }
            order.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            foreach (var (_, g) in order) g.SetLayout();
        }
    }
}

namespace UnityEngine
{
    [Serializable]
    public partial class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

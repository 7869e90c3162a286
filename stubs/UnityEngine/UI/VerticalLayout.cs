// Stand-in for UnityEngine.UI: VerticalLayoutGroup's layout (children stacked top to bottom).
using System.Collections.Generic;
using TMPro;

namespace UnityEngine.UI
{
    public partial class VerticalLayoutGroup
    {
        // Each driven child in a row of its own: heights preferred (plus an even share of the
        // room left when force-expanded), widths the inner width or preferred; the stack sits in
        // the rect by childAlignment.
        internal override void SetLayout()
        {
            List<RectTransform> kids = Driven();
            if (kids.Count == 0) return;
            Rect r = ((RectTransform)transform).rect;
            float innerW = r.width - padding.horizontal, innerH = r.height - padding.vertical;
            var h = new float[kids.Count];
            float total = spacing * (kids.Count - 1);
            for (int i = 0; i < kids.Count; i++)
            {
                h[i] = childControlHeight ? Preferred(kids[i], 1) : kids[i].rect.height;
                total += h[i];
            }
            if (childControlHeight && childForceExpandHeight && total < innerH)
            {
                for (int i = 0; i < h.Length; i++) h[i] += (innerH - total) / h.Length;
                total = innerH;
            }
            int a = (int)childAlignment;
            float y = padding.top + (innerH - total) * (a / 3) * 0.5f;
            for (int i = 0; i < kids.Count; i++)
            {
                RectTransform c = kids[i];
                float w = !childControlWidth ? c.rect.width : childForceExpandWidth ? innerW : Preferred(c, 0);
                float x = padding.left + (innerW - w) * (a % 3) * 0.5f;
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                Vector2 size = c.sizeDelta;
                if (childControlWidth) size.x = w;
                if (childControlHeight) size.y = h[i];
                c.sizeDelta = size;
                c.anchoredPosition = new Vector2(x + w * c.pivot.x, -(y + h[i] * (1f - c.pivot.y)));
                y += h[i] + spacing;
            }
        }

        // A LayoutElement's preferred size when set, else a text's, else none (axis 0 = width).
        private static float Preferred(RectTransform c, int axis)
        {
            LayoutElement le = c.GetComponent<LayoutElement>();
            float set = le == null || !le.enabled ? -1f : axis == 0 ? le.preferredWidth : le.preferredHeight;
            if (set >= 0f) return set;
            TMP_Text t = c.GetComponent<TMP_Text>();
            return t == null ? 0f : axis == 0 ? t.preferredWidth : t.preferredHeight;
        }
    }
}

/*
 * Gives a button-like control hover and press feedback. Init records the colours, the rest scale
 * and a configured ScaleShake. Pointer events then move the shake's target or push it. Update
 * fades the background between the normal and hover colours and dims everything while the button
 * is not interactable. Init must run first, because bg and shake stay null until then and the fade
 * and scale feedback do nothing without them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Customizations
{
    internal class ToolFx : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        ScaleShake shake;
        float baseScale = 1f;
        Button button;
        Graphic bg;
        TMP_Text[] texts;

        Color normal, hover;
        float hoverT;
        bool over;

        public bool Inited { get; private set; }
        public float BaseScale => baseScale;

        public void Init(Graphic bg, Color normal, Color hover)
        {
            this.bg = bg;
            this.normal = normal;
            this.hover = hover;

            button = GetComponent<Button>();
            texts = GetComponentsInChildren<TMP_Text>(true);

            // the rest scale is discovered once and kept after that
            if (!Inited)
            {
                // Abs keeps a mirrored (negative x) scale usable, and a near-zero scale falls back
                // to 1.
                float s = Mathf.Abs(transform.localScale.x);
                baseScale = s > 0.0001f ? s : 1f;
                Inited = true;
            }

            shake = GetComponent<ScaleShake>();
            if (shake == null) shake = gameObject.AddComponent<ScaleShake>();
            shake.useTimeScale = false;
            shake.spring = 1.1f;
            shake.drag = 1f;
            shake.multiplier = -0.12f;
            shake.SetTarget(baseScale);
        }

        /// <summary>
        /// A control without a Button always counts as live.
        /// </summary>
        bool Live => button == null || button.interactable;

        public void OnPointerEnter(PointerEventData e)
        {
            over = true;
            if (Live && shake != null) shake.SetTarget(baseScale * 1.06f);
        }

        public void OnPointerExit(PointerEventData e)
        {
            over = false;
            if (shake != null) shake.SetTarget(baseScale);
        }

        public void OnPointerDown(PointerEventData e)
        {
            if (e.button == PointerEventData.InputButton.Left && Live && shake != null)
                shake.AddForce(baseScale);
        }

        private void Update()
        {
            // Reaches full hover in 0.12 s of unscaled time, so the fade keeps running when the
            // time scale is zero.
            hoverT = Mathf.MoveTowards(hoverT, over && Live ? 1f : 0f, Time.unscaledDeltaTime / 0.12f);
            if (bg != null)
            {
                Color c = Color.Lerp(normal, hover, hoverT);
                if (!Live) c.a *= 0.45f;
                if (bg.color != c) bg.color = c;
            }
            // A non-interactable control shows its texts at 45% alpha, matching the dimmed
            // background.
            float a = Live ? 1f : 0.45f;
            if (texts != null) foreach (TMP_Text t in texts)
            {
                if (t != null && t.alpha != a) t.alpha = a; // skip-if-unchanged
            }
        }

        private void OnDisable()
        {
            // back to a clean resting tile
            over = false;
            hoverT = 0f;
            if (shake != null) shake.SetTarget(baseScale);
        }
    }
}

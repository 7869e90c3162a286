using UnityEngine;

namespace Customizations
{
    // Pop-in: a control grows from zero to its target size with a slight
    // overshoot, then hands itself back to the shared ScaleShake so the
    // press/hover overshoot stays alive.
    internal class Pop : MonoBehaviour
    {
        float duration = 0.45f;

        float delay, t;
        Vector3 target;
        bool hasTarget, running;
        ScaleShake shake;

        // another Pop may be mid-flight on the same control: never read its
        // animated localScale back as a rest.
        public static Vector3 RestScale(GameObject go)
        {
            Pop p = go != null ? go.GetComponent<Pop>() : null;
            if (p != null && p.running && p.hasTarget) return p.target;
            return go != null ? go.transform.localScale : Vector3.one;
        }

        public static void Run(GameObject go, float delay, float duration = 0.45f,
                               Vector3? rest = null)
        {
            if (go == null) return;
            // One Pop per object; running again restarts it rather than adding a second.
            Pop p = go.GetComponent<Pop>();
            if (p == null) p = go.AddComponent<Pop>();
            p.shake = go.GetComponent<ScaleShake>();
            // this pop OWNS the scale: a shake still ticking from a previous
            // tenant would fight it, so it is gated for the whole pop (cheap,
            // Unity skips disabled behaviours) and hands back real ownership
            // once the pop has settled
            if (p.shake != null) p.shake.enabled = false;
            // Rest priority: an explicit rest, then one when ScaleShake drives the scale, then the
            // rest kept from an earlier run, so a rerun mid-flight never captures a shrunken
            // scale.
            if (rest != null)
            {
                p.target = rest.Value;
                p.hasTarget = true;
            }
            else if (p.shake != null)
            {
                p.target = Vector3.one;
                p.hasTarget = true;
            }
            else if (!p.hasTarget)
            {
                p.target = go.transform.localScale;
                p.hasTarget = true;
            }
            p.delay = delay;
            p.duration = duration;
            p.t = 0f;
            p.running = true;
            p.enabled = true;
            // Zeroed now so the control does not flash at full size before the first Update.
            go.transform.localScale = Vector3.zero;
        }

        private void Update()
        {
            if (!running) return;
            float dt = EditorStyle.Dt;
            if (delay > 0f)
            {
                delay -= dt;
                transform.localScale = Vector3.zero;
                return;
            }
            // Linear progress that reaches 1 once the summed Dt equals duration; the ease adds the
            // overshoot.
            t = Mathf.MoveTowards(t, 1f, dt / duration);
            transform.localScale = target * EaseOutBack(t);
            if (t >= 1f)
            {
                running = false;
                transform.localScale = target;
                if (shake != null) shake.enabled = true;
            }
        }

        private void OnDisable()
        {
            if (!running) return;
            // aborted midway: never strand the control at scale 0
            running = false;
            transform.localScale = target;
            if (shake != null) shake.enabled = true;
        }

        // c1 = 1.2: slight overshoot that settles by t = 1
        internal static float EaseOutBack(float x)
        {
            const float c1 = 1.2f, c3 = c1 + 1f;
            float u = x - 1f;
            // Gives 0 at x = 0 and exactly 1 at x = 1, peaking near 1.053 at x ≈ 0.64.
            return 1f + c3 * u * u * u + c1 * u * u;
        }
    }
}

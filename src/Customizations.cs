using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Utils;
using UnboundLib.Utils.UI;
using UnboundLib.Networking;
using UnityEngine.UI;

namespace Customizations
{
    internal static class Visuals
    {
        // what a unit honestly is: the transform that defines the object, plus anything that draws itself
        private static bool IsVisual(Component c)
        {
            if (c == null) return true;
            if (c is Transform || c is Renderer || c is MeshFilter || c is ParticleSystem
                || c is SpriteMask || c is Canvas || c is CanvasRenderer || c is CanvasGroup) return true;
            // Raycasters and Selectables live in UnityEngine.UI but take input, so they are
            // removed before the namespace test below.
            if (c is UnityEngine.EventSystems.BaseRaycaster || c is UnityEngine.UI.Selectable) return false;
            var ns = c.GetType().Namespace ?? "";
            // Anything else from UnityEngine.UI or TMPro counts as drawing. A type with no
            // namespace does not match and gets stripped.
            return ns.StartsWith("UnityEngine.UI", StringComparison.Ordinal) || ns.StartsWith("TMPro", StringComparison.Ordinal);
        }

        // destroy script and really-unknown components; keep(c) guards what the caller still needs.
        // bounded passes: Destroy is deferred (a same-frame TextMeshProUGUI survives GetComponentsInChildren
        // and the LayoutRebuilder then NREs on its native half), DestroyImmediate removes dependents too,
        // so passes stop once nothing is left to remove
        internal static void Strip(GameObject root, Func<Component, bool> keep = null)
        {
            int prev = -1;
            for (int pass = 0; pass < 4; pass++)
            {
                var all = root.GetComponentsInChildren<Component>(true);
                int removed = 0;
                // Walking backwards reaches later components first, so one that needs an earlier
                // component on its object tends to be removed before that one.
                for (int i = all.Length - 1; i >= 0; i--)
                {
                    var c = all[i];
                    // A null here was already taken out this pass, because DestroyImmediate also
                    // removed it as a dependent.
                    if (c == null || IsVisual(c)) continue;
                    if (keep != null && keep(c)) continue;
                    removed++;
                    UnityEngine.Object.DestroyImmediate(c);
                }
                // The same count as the last pass means the remaining components resist removal,
                // so more passes would only repeat it.
                if (removed == 0 || removed == prev) break;
                prev = removed;
            }
        }

        // move a whole subtree onto one layer
        internal static void SetLayer(GameObject go, int layer)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
        }

        // drop the looping sounds that start inside an animation asset; they play before Destroy can catch them
        internal static void Silence(CurveAnimation anim)
        {
            var f = AccessTools.Field(typeof(CurveAnimation), "soundPlay");
            // An empty array of the field's own element type, so code reading the field still
            // finds an array. Nothing happens if the field is missing or not an array.
            if (f != null && f.FieldType.IsArray) f.SetValue(anim, Array.CreateInstance(f.FieldType.GetElementType(), 0));
        }

        internal struct ColorJob { public GameObject go; public SetTeamColor.ColorType type; }

        // gather before any stripping: the script holds its only link to the renderer it colors
        internal static List<ColorJob> TeamColorJobs(GameObject root)
        {
            var jobs = new List<ColorJob>();
            foreach (var t in root.GetComponentsInChildren<SetTeamColor>(true))
                jobs.Add(new ColorJob { go = t.gameObject, type = t.colorType });
            return jobs;
        }

        internal static void ApplyTeamColors(List<ColorJob> jobs, PlayerSkin skin)
        {
            if (skin == null) return;
            foreach (var j in jobs)
            {
                if (j.go == null) continue;
                // Any color type other than these three falls back to skin.color.
                Color c = j.type == SetTeamColor.ColorType.Background ? skin.backgroundColor
                    : j.type == SetTeamColor.ColorType.Effect ? skin.particleEffect
                    : j.type == SetTeamColor.ColorType.WinText ? skin.winText : skin.color;
                // One renderer per object is colored, tried in this order. A LineRenderer wins
                // over a SpriteRenderer on the same object.
                var lr = j.go.GetComponent<LineRenderer>();
                if (lr != null) { lr.startColor = c; lr.endColor = c; continue; }
                var sr = j.go.GetComponent<SpriteRenderer>();
                if (sr != null) { sr.color = c; continue; }
                var mr = j.go.GetComponent<MeshRenderer>();
                // Reading .material gives this renderer its own material instance, so the shared
                // material is left untouched.
                if (mr != null) { mr.material.color = c; continue; }
                var ps = j.go.GetComponent<ParticleSystem>();
                // main is a module handle, so setting startColor on the copy still changes the
                // system.
                if (ps != null) { var m = ps.main; m.startColor = c; }
            }
        }

        // drawn above the board: the subtree is put in Default sorting starting at 'from',
        // keeping its renderers' relative order (clamped to 20 steps); canvases sit one above 'from'
        internal static void DrawAbove(GameObject root, int from)
        {
            var rs = root.GetComponentsInChildren<Renderer>(true);
            if (rs.Length == 0) return;
            int lowest = int.MaxValue;
            foreach (var r in rs) lowest = Mathf.Min(lowest, r.sortingOrder);
            int layer = SortingLayer.NameToID("Default");
            foreach (var r in rs)
            {
                r.sortingLayerID = layer;
                // With orders 5, 7 and 40 and from = 100, the results are 100, 102 and 120,
                // because 35 is clamped to 20.
                r.sortingOrder = from + Mathf.Clamp(r.sortingOrder - lowest, 0, 20);
            }
            foreach (var c in root.GetComponentsInChildren<Canvas>(true))
            {
                c.overrideSorting = true;
                c.sortingLayerID = layer;
                // Every canvas gets the same order, tying with any renderer that sits one step
                // above its lowest.
                c.sortingOrder = from + 1;
            }
        }

        // a new gradient with every color key set to one color, alpha keys and mode kept
        internal static Gradient Tinted(Gradient g, Color color)
        {
            var g2 = new Gradient();
            // colorKeys hands back a copy, so editing it leaves g unchanged.
            var keys = g.colorKeys;
            for (int i = 0; i < keys.Length; i++) keys[i].color = color;
            g2.SetKeys(keys, g.alphaKeys);
            g2.mode = g.mode;
            return g2;
        }
    }

    // When TooMuchHud is installed its own settings are read by reflection.
    internal static class Mods
    {
        private static Type tmh;
        private static bool tmhLooked;

        private static Type Tmh
        {
            get
            {
                // A missing type is cached as null too, so the search runs only once.
                if (!tmhLooked)
                {
                    tmhLooked = true;
                    tmh = AccessTools.TypeByName("TooMuchHUD.StatusHUDMod");
                }
                return tmh;
            }
        }

        internal static bool TooMuchHud { get { return Tmh != null; } }

        internal static float TmhFloat(string field, float fallback)
        {
            // The fallback is returned when the mod, the static field or a ConfigEntry<float> in
            // it is absent.
            var f = Tmh != null ? AccessTools.Field(Tmh, field) : null;
            var c = f != null ? f.GetValue(null) as ConfigEntry<float> : null;
            return c != null ? c.Value : fallback;
        }

        internal static bool TmhBool(string field, bool fallback)
        {
            var f = Tmh != null ? AccessTools.Field(Tmh, field) : null;
            var c = f != null ? f.GetValue(null) as ConfigEntry<bool> : null;
            return c != null ? c.Value : fallback;
        }

        // HealthTicks.BarScale when present, positive and not 1; otherwise 1.
        internal static float JeusticeBarScale()
        {
            try
            {
                var t = AccessTools.TypeByName("HealthTicks");
                var f = t != null ? AccessTools.Field(t, "BarScale") : null;
                // Values within 0.001 of 1, zero and negatives all yield 1. Reflection errors are
                // swallowed below.
                if (f != null && f.GetValue(null) is float g && g > 0f && Mathf.Abs(g - 1f) > 0.001f) return g;
            }
            catch { }
            return 1f;
        }
    }

    // Slides the lobby's keybind hint rows out of sight while hidden and back home afterwards.
    internal static class LobbyHints
    {
        /// <summary>
        /// Seconds between neighbouring rows starting. The durations below are in seconds of
        /// unscaled time.
        /// </summary>
        private const float Stagger = 0.05f;
        private const float DropTime = 0.34f;
        private const float RiseTime = 0.42f;

        private static FieldInfo holderField;
        private static bool searched;
        private const string HolderType = "RWF.UI.KeybindHints";

        private class Line
        {
            public RectTransform rt;
            public TMP_Text text;
            public LayoutElement le;
            public bool hadIgnore;
            public float home, from, alphaFrom, alpha0;
            public int order;
        }

        private static readonly List<Line> lines = new List<Line>();
        private static bool settled = true;    // at rest at home: nothing to touch
        private static bool hidden;            // direction of travel
        private static RectTransform holder;
        private static float since;
        private static float drop;             // how far a row falls out of sight
        private static int errors;

        private static RectTransform Holder()
        {
            if (!searched)
            {
                searched = true;
                var t = AccessTools.TypeByName(HolderType);
                holderField = t != null ? AccessTools.Field(t, "_KeybindHintsHolder") : null;
            }
            // The type and field are looked up once, but the field is read on every call because
            // the holder object can change or be gone.
            var go = holderField != null ? holderField.GetValue(null) as GameObject : null;
            return go != null ? go.transform as RectTransform : null;
        }

        // call every frame while a round exists. hide = the player exists
        internal static void Tick(bool hide)
        {
            try
            {
                if (hide != hidden) Switch(hide);
                // While hidden, Animate keeps running even when settled, so rows added later are
                // still taken over.
                if (settled && !hidden) return;
                Animate();
            }
            catch (Exception e)
            {
                // Only the first three failures are logged. The rows are then given back and
                // animation stops until the next switch.
                if (errors++ < 3) CustomizationsPlugin.Log.LogWarning("Lobby hint animation failed: " + e.Message);
                // If giving back fails, the list is still emptied so no stale rows are kept.
                try { Release(); } catch { lines.Clear(); }
                settled = true;
            }
        }

        private static void Switch(bool hide)
        {
            hidden = hide;
            since = 0f;
            settled = false;
            holder = Holder();
            if (holder == null) { lines.Clear(); settled = true; return; }

            // Rows taken over here start visible at their current spot.
            if (hide) TakeOver(false);
            else FindHomes();       // settling back: read where the layout put things now
            foreach (var l in lines)
            {
                // from is the offset from home, so a reversal mid-flight continues from where the
                // row is.
                l.from = l.rt.localPosition.y - l.home;
                l.alphaFrom = l.text != null ? l.text.alpha : 1f;
            }
            drop = DropDistance();  // below the window, from where the rows are right now
        }

        // Leave the layout and animate ourselves; anything we had not taken over when
        // hiding is swept up by later passes, before the animation runs.
        private static void TakeOver(bool startHidden)
        {
            Prune();
            bool any = false;
            for (int i = 0; i < holder.childCount; i++)
            {
                var rt = holder.GetChild(i) as RectTransform;
                // Inactive rows and rows already held are skipped.
                if (rt == null || !rt.gameObject.activeSelf || Has(rt)) continue;
                var le = rt.GetComponent<LayoutElement>();
                if (le == null) le = rt.gameObject.AddComponent<LayoutElement>();
                var text = rt.GetComponent<TMP_Text>();
                // hadIgnore keeps the row's own setting to restore on release.
                var line = new Line { rt = rt, le = le, hadIgnore = le.ignoreLayout,
                    home = rt.localPosition.y, text = text, alpha0 = text != null ? text.alpha : 1f };
                le.ignoreLayout = true;
                // A row appearing while hidden starts already dropped and invisible, at least 1
                // below home even before drop is known.
                if (startHidden) { line.from = -Mathf.Max(drop, 1f); line.alphaFrom = 0f; if (text != null) text.alpha = 0f; }
                lines.Add(line);
                any = true;
            }
            if (any) Order();
        }

        // Returning: hand the rows back to the layout group, find each home position from where
        // the group places it, and put them back where the animation left them. No direct
        // KeybindHints call, so a changed method in a later RWF version cannot throw from here.
        private static void FindHomes()
        {
            Prune();
            if (lines.Count == 0) return;
            var saved = new List<Vector3>();
            foreach (var l in lines)
            {
                saved.Add(l.rt.localPosition);
                // The original flag is restored so the group places only the rows it placed
                // before.
                l.le.ignoreLayout = l.hadIgnore;
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(holder);
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                // A row that ignored layout on its own keeps its old home, since the group does
                // not move it.
                if (!l.hadIgnore) l.home = l.rt.localPosition.y;
                l.le.ignoreLayout = true;
                // The rows are put back where the animation left them.
                l.rt.localPosition = saved[i];
            }
            Order();
        }

        private static void Animate()
        {
            since += Time.unscaledDeltaTime;
            if (holder == null) holder = Holder();
            if (holder == null) { lines.Clear(); settled = true; return; }
            if (hidden) TakeOver(true);
            Prune();

            int n = lines.Count;
            bool done = true;
            foreach (var l in lines)
            {
                // rising: closest to home first; falling: furthest away goes first
                float delay = (hidden ? (n - 1 - l.order) : l.order) * Stagger;
                float t = Mathf.Clamp01((since - delay) / (hidden ? DropTime : RiseTime));
                if (t < 1f) done = false;
                // settling back uses the pop again; the fall starts slow and ends fast
                float offset = Mathf.LerpUnclamped(l.from, hidden ? -drop : 0f, hidden ? EaseInBack(t) : Pop.EaseOutBack(t));
                Vector3 p = l.rt.localPosition;
                p.y = l.home + offset;
                l.rt.localPosition = p;
                // The fade out starts at t = 0.35. The fade back reaches the row's original alpha
                // by t = 0.5.
                if (l.text != null) l.text.alpha = hidden ? Mathf.Lerp(l.alphaFrom, 0f, Mathf.Clamp01((t - 0.35f) / 0.65f))
                    : Mathf.Lerp(l.alphaFrom, l.alpha0, Mathf.Clamp01(t / 0.5f));
            }
            settled = done;
            // Only the return releases rows. Hidden rows stay held below the screen.
            if (done && !hidden) Release();
        }

        private static void Release()
        {
            foreach (var l in lines)
            {
                if (l.rt == null) continue;
                if (l.text != null) l.text.alpha = l.alpha0;
                var p = l.rt.localPosition; p.y = l.home; l.rt.localPosition = p;
                if (l.le != null) l.le.ignoreLayout = l.hadIgnore;
            }
            lines.Clear();
        }

        // distance from the highest row's top down past the screen's bottom edge, in the holder's local points
        private static float DropDistance()
        {
            float highest = 0f;
            foreach (var l in lines) highest = Mathf.Max(highest,
                l.home + (1f - l.rt.pivot.y) * l.rt.rect.height * Mathf.Abs(l.rt.localScale.y));
            float bottom = -10f;
            var canvas = holder.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                var root = canvas.rootCanvas;
                // An overlay canvas needs a null camera for the conversion.
                Camera cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null
                    : root.worldCamera != null ? root.worldCamera
                    : MainCam.instance != null ? MainCam.instance.cam : Camera.main;
                // The screen's bottom-left corner in the holder's space. It is used only if it
                // lies below the top row and above -2000, else -10 stands in.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(holder, Vector2.zero, cam, out var p)
                    && p.y < highest && p.y > -2000f) bottom = p.y;
            }
            // With top 65 and bottom -400, the drop is 485, which includes a 20-point margin.
            return (highest - bottom) + 20f;
        }

        private static bool Has(RectTransform rt)
        {
            foreach (var l in lines) if (l.rt == rt) return true;
            return false;
        }

        private static void Prune()
        {
            // Rows whose transform or LayoutElement was destroyed are dropped.
            lines.RemoveAll(l => l.rt == null || l.le == null);
        }

        private static void Order()
        {
            lines.Sort((a, b) => a.rt.GetSiblingIndex().CompareTo(b.rt.GetSiblingIndex()));
            // order is the sibling rank, where 0 is the first child.
            for (int i = 0; i < lines.Count; i++) lines[i].order = i;
        }

        // pulls back before falling, like a slide's EaseInBack
        private static float EaseInBack(float x) { return 2.2f * x * x * x - 1.2f * x * x; }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Customizations
{
    /// <summary>
    /// Remembers who last damaged each player.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class HealthHandler_DoDamage
    {
        internal static readonly Dictionary<Player, Player> LastAttacker = new Dictionary<Player, Player>();

        private static void Postfix(HealthHandler __instance, Player damagingPlayer)
        {
            // Only recorded when a damaging player is given, so damage without one keeps the
            // previous attacker.
            if (damagingPlayer == null || __instance == null) return;
            var victim = __instance.GetComponent<Player>();
            if (victim != null) LastAttacker[victim] = damagingPlayer;
        }
    }

    /// <summary>
    /// Repaints every player's health bar a few times a second with that player's style:
    /// BAR colors the fill, BAR DEPLETE the deplete overlay and BAR BACK every other image of
    /// the bar. Parts without a chosen color go back to the color captured when the bar was
    /// first seen.
    /// </summary>
    internal class HudColorApplier : MonoBehaviour
    {
        private class Bar
        {
            public UnityEngine.UI.Image hp, white;      // white = deplete overlay
            public Color hpC, whiteC;                   // captured color per part
            public UnityEngine.UI.Image[] back; public Color[] backC;
        }
        private readonly Dictionary<HealthBar, Bar> bars = new Dictionary<HealthBar, Bar>();
        private float next;
        private bool logged;

        private void Update()
        {
            // Runs every frame, before the throttle, so the half-second send delay isn't rounded
            // up to the next quarter-second pass.
            StyleNet.Tick();
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 0.25f;
            // Styles is refreshed first so a face change is painted in the same pass.
            Styles.Tick();
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (var p in pm.players)
            {
                if (p == null) continue;
                var hb = p.GetComponentInChildren<HealthBar>(true);
                if (hb == null || hb.hp == null) continue;
                var bar = GetBar(hb);
                var st = Styles.For(p);
                // A null style part returns to the captured color, so switching back to Default
                // undoes an earlier repaint.
                Set(bar.hp, st.Bar, bar.hpC);
                Set(bar.white, st.BarDeplete, bar.whiteC);
                for (int i = 0; i < bar.back.Length; i++) Set(bar.back[i], st.BarBack, bar.backC[i]);
            }
            // Destroyed bars compare equal to null in Unity. They are pruned only once more than
            // 64 bars are tracked.
            if (bars.Count > 64)
                foreach (var k in bars.Keys.Where(k => k == null).ToList())
                    bars.Remove(k);
        }

        /// <summary>Paints the part with ``want``, or with its captured default color (alpha kept).</summary>
        private static void Set(UnityEngine.UI.Image img, Color? want, Color original)
        {
            if (img == null) return;
            var c = original;
            // Keeps the image's own alpha, since palette colors always carry alpha 1, so a
            // translucent background stays translucent.
            if (want.HasValue) { c = want.Value; c.a = original.a; }
            if (img.color != c) img.color = c;
        }

        /// <summary>First sighting captures the part's current colors as its defaults.</summary>
        private Bar GetBar(HealthBar hb)
        {
            Bar bar;
            if (bars.TryGetValue(hb, out bar)) return bar;
            bar = new Bar { hp = hb.hp, white = hb.white };
            bar.hpC = hb.hp.color;
            // With no overlay this fallback is never painted, because Set skips a null image.
            bar.whiteC = hb.white != null ? hb.white.color : Color.white;
            // Every other image of the bar that isn't the fill, the overlay or under them.
            bar.back = hb.GetComponentsInChildren<UnityEngine.UI.Image>(true).Where(
                i => i != hb.hp && i != hb.white && !Under(i.transform, hb.hp) && !Under(i.transform, hb.white)).ToArray();
            bar.backC = bar.back.Select(i => i.color).ToArray();
            bars[hb] = bar;
            // Logged once, for the first bar this component sees.
            if (!logged)
            {
                logged = true;
                var msg = new System.Text.StringBuilder("Health bar parts: fill '" + hb.hp.name + "' #" + ColorUtility.ToHtmlStringRGBA(bar.hpC));
                if (hb.white != null) msg.Append(", deplete '" + hb.white.name + "' #" + ColorUtility.ToHtmlStringRGBA(bar.whiteC));
                for (int i = 0; i < bar.back.Length; i++) msg.Append(", background '" + bar.back[i].name + "' #" + ColorUtility.ToHtmlStringRGBA(bar.backC[i]));
                CustomizationsPlugin.Log.LogInfo(msg.ToString());
            }
            return bar;
        }

        /// <summary>
        /// False for the root itself and when the root is missing, so with no overlay only the fill
        /// check filters.
        /// </summary>
        private static bool Under(Transform t, Component root)
        { return root != null && t != root.transform && t.IsChildOf(root.transform); }
    }
}

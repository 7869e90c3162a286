/*
 * Hooks the TooMuchHUD mod at runtime through Harmony, finding its types by name, so that its
 * floating damage and heal numbers and its health text take per-player colors from Styles, and so
 * that this plugin's settings are added to its menu. Apply patches each target in its own try
 * block, so a missing or failing target disables only that piece and logs a warning. The reflected
 * health type and fields are kept in statics for HealthPostfix and RefreshHealthTexts to use
 * later. Failures inside the patches share one counter, so only the first three are logged.
 */
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using BepInEx.Logging;

namespace Customizations;

internal static class TooMuchHudHooks
{
    /// <summary>
    /// True when at least one color hook (damage/heal or health) was installed; the draw-order and
    /// menu patches don't affect it.
    /// </summary>
    internal static bool Hooked;
    private static Type healthType;
    private static FieldInfo lastHealthField, playerField, tmField;
    /// <summary>
    /// Shared by all three patch bodies that count errors, so only the first three failures in
    /// total are logged.
    /// </summary>
    private static int errors;
    // the settings are shown on TooMuchHUD's own settings page
    internal static bool MenuShared;

    internal static void Apply(Harmony harmony, ManualLogSource log)
    {
        bool dmg = false, health = false;
        try
        {
            MethodInfo spawn = AccessTools.Method(AccessTools.TypeByName("TooMuchHUD.StatusHUDMod"), "SpawnText");
            // If the method isn't found, nothing is patched and dmg stays false.
            if (spawn != null)
            {
                harmony.Patch(spawn, prefix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(SpawnTextPrefix)));
                dmg = true;
            }
        }
        catch (Exception e) { log.LogWarning("TooMuchHUD damage/heal color hook failed: " + e.Message); }

        try
        {
            healthType = AccessTools.TypeByName("TooMuchHUD.HealthBarText");
            MethodInfo update = AccessTools.Method(healthType, "Update");
            if (update != null)
            {
                // reach its private fields directly, so our tint is applied after its own update
                lastHealthField = AccessTools.Field(healthType, "lastHealth");
                playerField = AccessTools.Field(healthType, "player");
                tmField = AccessTools.Field(healthType, "tm");
                harmony.Patch(update, postfix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(HealthPostfix)));
                health = true;
            }
        }
        catch (Exception e) { log.LogWarning("TooMuchHUD health color hook failed: " + e.Message); }

        // record the health bar canvas's sorting before their health text starts,
        // and put it back afterwards
        try
        {
            // Looks the type up again when the health block failed before healthType was set.
            MethodInfo start = AccessTools.Method(healthType ?? AccessTools.TypeByName("TooMuchHUD.HealthBarText"), "Start");
            if (start != null)
            {
                harmony.Patch(start,
                    prefix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(TextStartPrefix)),
                    postfix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(TextStartPostfix)));
            }
        }
        catch (Exception e) { log.LogWarning("TooMuchHUD health bar draw-order fix failed: " + e.Message); }

        try
        {
            MethodInfo fill = AccessTools.Method(AccessTools.TypeByName("TooMuchHUD.StatusHUDMod"), "CreateSettingsMenu");
            if (fill != null)
            {
                harmony.Patch(fill, postfix: new HarmonyMethod(typeof(TooMuchHudHooks), nameof(MenuPostfix)));
                MenuShared = true;
            }
        }
        catch (Exception e) { log.LogWarning("TooMuchHUD menu hook failed: " + e.Message); }

        // Logged once, with each hook's state.
        Hooked = dmg || health;
        log.LogInfo("TooMuchHUD found: damage/heal colors " + (dmg ? "hooked" : "NOT hooked")
            + ", health colors " + (health ? "hooked" : "NOT hooked")
            + ", settings " + (MenuShared ? "on TooMuchHUD's page" : "on their own page") + ".");
    }

    // sorting of the health bar's canvas, saved before TooMuchHUD's health text starts
    private struct CanvasOrder { public Canvas canvas; public bool overrideSorting; public int order; public int layer; }

    /// <summary>
    /// Harmony hands the out value to TextStartPostfix for the same Start call; the default state
    /// has no canvas, so the postfix then does nothing.
    /// </summary>
    private static void TextStartPrefix(MonoBehaviour __instance, out CanvasOrder __state)
    {
        __state = default;
        try
        {
            // Looks for the HealthBar under the text's own object, then for the first Canvas under
            // that bar.
            var bar = __instance != null ? __instance.GetComponentInChildren<HealthBar>() : null;
            var c = bar != null ? bar.GetComponentInChildren<Canvas>() : null;
            if (c != null)
                __state = new CanvasOrder { canvas = c, overrideSorting = c.overrideSorting, order = c.sortingOrder, layer = c.sortingLayerID };
        }
        catch (Exception e) { if (errors++ < 3) CustomizationsPlugin.Log.LogWarning("Health bar draw order: " + e.Message); }
    }

    private static void TextStartPostfix(CanvasOrder __state)
    {
        var c = __state.canvas;
        // No canvas was saved, so there is nothing to restore.
        if (c == null) return;
        // put it exactly how it was
        c.overrideSorting = __state.overrideSorting;
        c.sortingOrder = __state.order;
        c.sortingLayerID = __state.layer;
    }

    private static void MenuPostfix(GameObject menu)
    {
        // Any exception is logged in full and doesn't reach TooMuchHUD's menu code.
        try { CustomizationsPlugin.BuildMenu(menu, true); }
        catch (Exception e) { CustomizationsPlugin.Log.LogWarning("Could not add settings to the TooMuchHUD page: " + e); }
    }

    /// <summary>
    /// c is taken by ref, so assigning it changes the color SpawnText uses. Heal numbers use the
    /// nearest player's style; damage numbers use the style of the last attacker recorded for that
    /// player. With no color found, the original stays.
    /// </summary>
    private static void SpawnTextPrefix(Vector3 pos, ref Color c, bool isHealing)
    {
        try
        {
            Player shown = Nearest(pos);
            if (shown == null) return;
            Color? tint = isHealing
                ? Styles.For(shown).Heal
                : (HealthHandler_DoDamage.LastAttacker.TryGetValue(shown, out Player attacker) && attacker != null
                    ? Styles.For(attacker).Damage : null);
            if (tint.HasValue) c = tint.Value;
        }
        catch (Exception e) { if (errors++ < 3) CustomizationsPlugin.Log.LogWarning("Damage number color failed: " + e.Message); }
    }

    private static Player Nearest(Vector3 pos)
    {
        var pm = PlayerManager.instance;
        if (pm == null || pm.players == null) return null;
        // Only players closer than 6 units count, measured in 2D with z dropped; with players at 2
        // and 5 units, the one at 2 wins, and with none under 6 the result is null.
        Player best = null; float bestD = 6f;
        foreach (var p in pm.players)
        {
            if (p == null) continue;
            float d = Vector2.Distance(p.transform.position, pos);
            if (d < bestD) { bestD = d; best = p; }
        }
        return best;
    }

    private static void HealthPostfix(object __instance)
    {
        try
        {
            // A missing field leaves player or tm null, and the method returns without changing
            // anything.
            var player = playerField?.GetValue(__instance) as Player;
            var tm = tmField?.GetValue(__instance) as TMPro.TextMeshProUGUI;
            if (player == null || tm == null) return;
            Color? c = Styles.For(player).Health;
            // Assigns only when the color differs, so a matching color isn't set again on every
            // Update.
            if (c.HasValue && tm.color != c.Value) tm.color = c.Value;
        }
        catch (Exception e) { if (errors++ < 3) CustomizationsPlugin.Log.LogWarning("Health number color failed: " + e.Message); }
    }

    // the health number only redraws when the health value changes, so make it look again
    internal static void RefreshHealthTexts()
    {
        // Needs Apply to have found the health type and its lastHealth field; otherwise this does
        // nothing.
        if (healthType == null || lastHealthField == null) return;
        try
        {
            // Writing -99999 into lastHealth makes it differ from the current health, so each
            // health text redraws, and its color is applied again by HealthPostfix. Failures here
            // are ignored without logging.
            foreach (var o in UnityEngine.Object.FindObjectsOfType(healthType))
                lastHealthField.SetValue(o, -99999f);
        }
        catch (Exception) { }
    }
}

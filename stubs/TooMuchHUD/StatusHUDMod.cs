// Stand-in for the optional mod TooMuchHUD: its plug-in, settings and page, and the floating damage and heal numbers.
using System.Globalization;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnboundLib;
using UnboundLib.Utils.UI;
using UnityEngine;

namespace TooMuchHUD
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin("com.Xomik.TooMuchHUD", "TooMuchHUD", "1.4.0")]
    public class StatusHUDMod : BaseUnityPlugin
    {
        public static ConfigEntry<bool> ShowDamageNumbers, ShowHealthNumbers, ShowPlayerName, ShowHealthBar;
        public static ConfigEntry<float> HealthTextSize, HealthTextHeight, HealthBarHeight, PlayerNameHeight;

        // its own colours for the floating numbers
        private static readonly Color DamageColor = new Color(1f, 0.92f, 0.3f);
        private static readonly Color HealColor = new Color(0.35f, 1f, 0.45f);
        private static float amount;

        private void Awake()
        {
            ShowDamageNumbers = Config.Bind("General", "Show Damage Numbers", true, "Floating numbers where damage or healing happens.");
            ShowHealthNumbers = Config.Bind("General", "Show Health Numbers", true, "Each player's health as a number over the bar.");
            ShowPlayerName = Config.Bind("General", "Show Player Name", true, "The player's name over the bar.");
            ShowHealthBar = Config.Bind("General", "Show Health Bar", true, "The health bar itself.");
            HealthTextSize = Config.Bind("Visuals", "Health Text Size", 17f, "Size of the health number.");
            HealthTextHeight = Config.Bind("Visuals", "Health Text Y-Offset", 55f, "Height of the health number over the bar.");
            HealthBarHeight = Config.Bind("Visuals", "Health Bar Y-Offset", 50f, "Height of the health bar.");
            PlayerNameHeight = Config.Bind("Visuals", "Player Name Y-Offset", -40f, "Height of the player name.");
            new Harmony("com.Xomik.TooMuchHUD").PatchAll(typeof(StatusHUDMod).Assembly);
        }

        private void Start()
        {
            Unbound.RegisterMenu("TooMuchHUD", () => { }, CreateSettingsMenu, null, true);
        }

        // every player's health bar gets its health text
        private void Update()
        {
            if (PlayerManager.instance == null) return;
            foreach (Player p in PlayerManager.instance.players)
            {
                HealthBar bar = p != null ? p.GetComponentInChildren<HealthBar>(true) : null;
                if (bar != null && bar.GetComponent<HealthBarText>() == null) bar.gameObject.AddComponent<HealthBarText>().player = p;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateSettingsMenu(GameObject menu)
        {
            Toggle("Show Damage Numbers", ShowDamageNumbers, menu);
            Toggle("Show Health Numbers", ShowHealthNumbers, menu);
            Toggle("Show Player Name", ShowPlayerName, menu);
            Toggle("Show Health Bar", ShowHealthBar, menu);
            Slider("Health Text Size", HealthTextSize, 5f, 40f, menu);
            Slider("Health Text Y-Offset", HealthTextHeight, -100f, 150f, menu);
            Slider("Health Bar Y-Offset", HealthBarHeight, -100f, 150f, menu);
            Slider("Player Name Y-Offset", PlayerNameHeight, -100f, 150f, menu);
        }

        private static void Toggle(string label, ConfigEntry<bool> e, GameObject menu)
        {
            MenuHandler.CreateToggle(e.Value, label, menu, v => e.Value = v, 30);
        }

        private static void Slider(string label, ConfigEntry<float> e, float min, float max, GameObject menu)
        {
            MenuHandler.CreateSlider(label, menu, 30, min, max, e.Value, v => e.Value = v, out _);
        }

        // a number that floats up from pos in colour c, then goes
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SpawnText(Vector3 pos, Color c, bool isHealing)
        {
            var go = new GameObject(isHealing ? "HealNumber" : "DamageNumber", typeof(RectTransform));
            go.transform.position = pos;
            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = (isHealing ? "+" : "") + Mathf.RoundToInt(amount).ToString(CultureInfo.InvariantCulture);
            t.color = c;
            t.fontSize = 30f;
            go.AddComponent<FloatingNumber>();
        }

        // A hit or heal that changed the health shows its number over the player.
        internal static void Changed(HealthHandler h, float before, bool isHealing)
        {
            CharacterData data = h.GetComponent<CharacterData>();
            if (data == null || !ShowDamageNumbers.Value) return;
            amount = Mathf.Abs(data.health - before);
            if (amount > 0f) SpawnText(h.transform.position + Vector3.up * 2f, isHealing ? HealColor : DamageColor, isHealing);
        }
    }

    // After the game's and the other mods' own handling of the hit (low priority), so the hit is complete.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    [HarmonyPriority(Priority.Low)]
    internal static class DamagePatch
    {
        private static void Prefix(HealthHandler __instance, out float __state) { __state = Health(__instance); }
        private static void Postfix(HealthHandler __instance, float __state) { StatusHUDMod.Changed(__instance, __state, false); }
        internal static float Health(HealthHandler h) { CharacterData d = h.GetComponent<CharacterData>(); return d != null ? d.health : 0f; }
    }

    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.Heal))]
    internal static class HealPatch
    {
        private static void Prefix(HealthHandler __instance, out float __state) { __state = DamagePatch.Health(__instance); }
        private static void Postfix(HealthHandler __instance, float __state) { StatusHUDMod.Changed(__instance, __state, true); }
    }

    internal class FloatingNumber : MonoBehaviour
    {
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            transform.position += Vector3.up * Time.deltaTime;
            if (age > 1f) Destroy(gameObject);
        }
    }
}

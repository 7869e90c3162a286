// Stand-in for the older ammo-number mod: a plug-in that patches GunAmmo.Start to give each gun a number label.
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace AmmoNumbers
{
    [BepInPlugin(Guid, "AmmoNumbers", "1.2.0")]
    public class AmmoNumbersPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.bravilin.rounds.ammonumbers";

        internal static ConfigEntry<float> TextScale;
        internal static ConfigEntry<string> AmmoColor;

        private void Awake()
        {
            TextScale = Config.Bind("Display", "TextScale", 1.5f, "Size of the number.");
            AmmoColor = Config.Bind("Colors", "AmmoNumber", "Default", "Color of the number: a name or #RRGGBB.");
            MethodInfo start = AccessTools.Method(typeof(GunAmmo), "Start");
            new Harmony(Guid).Patch(start, postfix: new HarmonyMethod(typeof(AmmoNumbersPlugin), nameof(StartPostfix)));
        }

        private static void StartPostfix(GunAmmo __instance)
        {
            if (__instance.transform.Find("AmmoNumbers.Label") != null) return;
            var go = new GameObject("AmmoNumbers.Label", typeof(RectTransform));
            go.transform.SetParent(__instance.transform, false);
            var text = go.AddComponent<TextMeshProUGUI>();
            text.text = __instance.maxAmmo.ToString();
            text.fontSize = 36f * TextScale.Value;
            text.color = ColorUtility.TryParseHtmlString(AmmoColor.Value, out Color c) ? c : Color.white;
        }
    }
}

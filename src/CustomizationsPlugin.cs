/*
 * Binds the mod's settings for the ammo number, reload ring, face editor drag range and modpack
 * title screen text, then starts the plugin: Harmony patches, a persistent host object with its
 * components, and an Unbound menu. It also runs one-time migrations, each guarded by an integer
 * entry in the "Internal" section. These copy AmmoNumbers' old values, set a starter TooMuchHUD
 * look, and move the old colour settings onto a face profile. The colour move is not run here:
 * MoveOldColors waits for other code to pass a CharacterCreatorHandler, and it only works when
 * Awake bound the old colour entries. Every later change to this config bumps SettingsVersion.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Utils.UI;

namespace Customizations
{
    /// <summary>
    /// Soft dependencies only order loading, so TooMuchHUD and AmmoNumbers load first when present.
    /// The plugin still runs without them, and their presence is checked at runtime through
    /// Chainloader.PluginInfos.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInDependency(TooMuchHudGuid, flags: BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(AmmoNumbersGuid, flags: BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("Rounds.exe")]
    [BepInPlugin(Guid, Name, Version)]
    public class CustomizationsPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.bravilin.rounds.customizations";
        public const string Name = "Customizations";
        public const string Version = "1.0.0";

        internal const string TooMuchHudGuid = "com.Xomik.TooMuchHUD";
        internal const string AmmoNumbersGuid = "com.bravilin.rounds.ammonumbers";

        /// <summary>
        /// Assigned at the start of Awake so that static code such as MoveOldColors can log. It is
        /// null before Awake runs.
        /// </summary>
        internal static ManualLogSource Log;

        // --- the ammo number (from AmmoNumbers)
        internal static ConfigEntry<bool> HideBlocks, ShowMax, HideWhenEmpty, Animate, HideForSwords;
        /// <summary>
        /// Config keys differ from these field names (FontSize is "TextScale", OffsetY is
        /// "NumberUpDown"). They match the keys in AmmoNumbers' "Display" section, which
        /// CopyAmmoNumbersSettings reads by name.
        /// </summary>
        internal static ConfigEntry<float> FontSize, OffsetY, OffsetX, CountDownStep;
        internal static ConfigEntry<Color> EmptyColor;

        // --- the ring, and whether it stays with the number
        internal static ConfigEntry<bool> MoveRing;
        /// <summary>
        /// Limited to 0.4–3 by its AcceptableValueRange, the same limits as its menu slider.
        /// </summary>
        internal static ConfigEntry<float> RingSize;

        // --- the old combined colour settings: moved onto face profiles, kept only until the move has run
        private static ConfigEntry<string> OldAmmoColor, OldBarColor, OldHealthColor, OldDamageColor, OldHealColor;

        // --- the character-select face editor
        internal static ConfigEntry<float> DragRange;

        // --- the modpack hook
        internal static ConfigEntry<string> MenuTitle;

        // --- internal guards, left alone by hand
        private static ConfigEntry<int> CopiedAmmoNumbers;       // settings already copied from AmmoNumbers
        private static ConfigEntry<int> StarterSettings;         // the starter TooMuchHUD look already applied
        private static ConfigEntry<int> ColorsMovedToFaces;      // the colour move has run

        /// <summary>
        /// Kept static so the static MoveOldColors can remove the old colour lines and save the
        /// file.
        /// </summary>
        private static ConfigFile cfg;

        /// <summary>
        /// Goes up by one each time a setting in this config changes. Code that stored an earlier
        /// value can compare to notice a change.
        /// </summary>
        internal static int SettingsVersion;

        /// <summary>
        /// Map entries to their menu widgets so the reset button can push defaults back into the
        /// UI. If BuildMenu runs again, the newer widget replaces the older one here, so reset only
        /// updates the latest build.
        /// </summary>
        private static readonly Dictionary<ConfigEntry<float>, Slider> sliders = new Dictionary<ConfigEntry<float>, Slider>();
        private static readonly Dictionary<ConfigEntry<bool>, Toggle> toggles = new Dictionary<ConfigEntry<bool>, Toggle>();

        private void Awake()
        {
            Log = Logger;

            // --- ammo number
            HideBlocks       = Config.Bind("Ammo Number", "HideBlocks", true, "Hide the vanilla ammo blocks.");
            ShowMax          = Config.Bind("Ammo Number", "ShowMax", false, "Show max ammo, e.g. 12 / 30 instead of 12.");
            CountDownStep    = Config.Bind("Ammo Number", "CountDownStep", 0.06f, "Seconds per tick when the number counts down (lower = faster).");
            FontSize         = Config.Bind("Ammo Number", "TextScale", 1.7f, "Size of the number. 1 = about twice the height of one vanilla ammo block.");
            OffsetY          = Config.Bind("Ammo Number", "NumberUpDown", 0.6f, "Move the number (and the reload ring) up (+) or down (-), in ammo-block heights.");
            OffsetX          = Config.Bind("Ammo Number", "NumberLeftRight", 0f, "Move the number (and the reload ring) left (-) or right (+), in ammo-block widths.");
            HideWhenEmpty    = Config.Bind("Ammo Number", "HideWhenEmpty", true, "Never show 0: the number fades out after your last bullet, leaving only the reload ring.");
            EmptyColor       = Config.Bind("Ammo Number", "EmptyColor", new Color(1f, 0.35f, 0.35f), "Color of the 0 while reloading (only used when HideWhenEmpty is off).");
            Animate          = Config.Bind("Ammo Number", "Animate", true, "Count-down animation and punch on each tick.");
            HideForSwords    = Config.Bind("Ammo Number", "HideWithSword", true, "Hide the ammo number and reload ring while your gun is a sword (RSClasses Knight, Jeustice Chaos Ninja).");

            // --- the ring and where it lives
            MoveRing         = Config.Bind("Reload Ring", "RingOnNumber", true, "Show the reload ring where the ammo number is (in its color) instead of on the gun.");
            RingSize         = Config.Bind("Reload Ring", "RingSize", 1f, new ConfigDescription("Size of the reload ring around the number.", new AcceptableValueRange<float>(0.4f, 3f)));

            // --- the face editor
            DragRange        = Config.Bind("Face Editor", "DragRange", 7f, new ConfigDescription("How far from the middle of the face you can drag a part. The game's own limit is 4.5.", new AcceptableValueRange<float>(4.5f, 12f)));

            // --- the modpack hook
            MenuTitle        = Config.Bind("Modpack", "Title", "", "Words shown in place of UNBOUND on the title screen, in the same font, size and color. Meant for modpacks: a pack sets it in its own config. Leave empty to keep UNBOUND.");

            // --- internal guards
            cfg = Config;
            // 0 means not done and any value of 1 or more means done. They are bound before the
            // migrations below, which each read their own guard first.
            CopiedAmmoNumbers    = Config.Bind("Internal", "CopiedAmmoNumbersSettings", 0, "Set once AmmoNumbers' settings have been copied over. Leave it alone.");
            StarterSettings      = Config.Bind("Internal", "StarterSettingsApplied", 0, "Set once the starter TooMuchHUD look has been applied. Leave it alone.");
            ColorsMovedToFaces   = Config.Bind("Internal", "ColorsMovedToFaces", 0, "Set once your old color settings have been moved onto your face profile. Leave it alone.");

            // --- the old combined colour settings, kept only long enough to move them onto faces
            if (ColorsMovedToFaces.Value < 1)
            {
                OldAmmoColor   = Config.Bind("Colors", "AmmoNumber", "Default", "Moved: colors are now saved on each face profile (Edit Character -> TEXT AND BAR COLORS). This line goes away by itself.");
                OldBarColor    = Config.Bind("Colors", "HealthBar", "Default", "Moved: colors are now saved on each face profile (Edit Character -> TEXT AND BAR COLORS). This line goes away by itself.");
                OldHealthColor = Config.Bind("Colors", "HealthNumbers", "Default", "Moved: colors are now saved on each face profile (Edit Character -> TEXT AND BAR COLORS). This line goes away by itself.");
                OldDamageColor = Config.Bind("Colors", "DamageNumbers", "#FF3B30", "Moved: colors are now saved on each face profile (Edit Character -> TEXT AND BAR COLORS). This line goes away by itself.");
                OldHealColor   = Config.Bind("Colors", "HealingNumbers", "Default", "Moved: colors are now saved on each face profile (Edit Character -> TEXT AND BAR COLORS). This line goes away by itself.");
            }

            // Both migrations run before the SettingChanged handler is attached, so their writes
            // do not bump SettingsVersion.
            CopyAmmoNumbersSettings();
            ApplyStarterSettings();

            Config.SettingChanged += (_, __) => SettingsVersion++;

            // The Harmony id is this plugin's GUID. PatchAll applies every Harmony patch class in
            // this assembly, and the TooMuchHUD hooks are added only when that plugin is loaded.
            var harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(CustomizationsPlugin).Assembly);
            if (Chainloader.PluginInfos.ContainsKey(TooMuchHudGuid))
                TooMuchHudHooks.Apply(harmony, Logger);

            SwitchOffAmmoNumbers();
            Unbound.RegisterClientSideMod(Guid);
            // The host survives scene loads, so FacePanel, HudColorApplier and TitleText stay
            // alive for the whole session.
            var host = new GameObject(Name);
            DontDestroyOnLoad(host);
            host.AddComponent<FacePanel>();
            host.AddComponent<HudColorApplier>();
            host.AddComponent<TitleText>();

            Logger.LogInfo(Name + " " + Version + " loaded.");
        }

        private void Start()
        {
            // Start runs after Awake, so TooMuchHudHooks.Apply has already run when TooMuchHUD is
            // present. When MenuShared is set, no separate menu entry is registered here.
            if (TooMuchHudHooks.MenuShared) return;
            Unbound.RegisterMenu(Name, () => { }, m => BuildMenu(m, false), null, true);
        }

        private void SwitchOffAmmoNumbers()
        {
            // Without AmmoNumbers loaded there is nothing to switch off.
            if (!Chainloader.PluginInfos.ContainsKey(AmmoNumbersGuid)) return;
            try
            {
                // removes every patch the other mod added
                new Harmony(AmmoNumbersGuid).UnpatchAll(AmmoNumbersGuid);
                Logger.LogWarning("AmmoNumbers is installed too. Everything it did is now part of Customizations, so it has been switched off. You can uninstall AmmoNumbers.");
            }
            catch (System.Exception e)
            {
                Logger.LogWarning("Could not switch AmmoNumbers off (you may see two ammo numbers): " + e.Message);
            }
        }

        // --- copy your AmmoNumbers settings over once, so the number looks exactly like it did before

        private void CopyAmmoNumbersSettings()
        {
            // The guard is set before the file check and the copy. A missing file or a failed copy
            // therefore is not retried on later launches.
            if (CopiedAmmoNumbers.Value >= 1) return;
            CopiedAmmoNumbers.Value = 1;
            // For example, this gives the BepInEx config folder joined with
            // "com.bravilin.rounds.ammonumbers.cfg".
            string path = System.IO.Path.Combine(Paths.ConfigPath, AmmoNumbersGuid + ".cfg");
            if (!System.IO.File.Exists(path)) return;
            try
            {
                ConfigFile old = new ConfigFile(path, false);
                Copy(old, "Display", "HideBlocks", HideBlocks);
                Copy(old, "Display", "ShowMax", ShowMax);
                Copy(old, "Display", "CountDownStep", CountDownStep);
                Copy(old, "Display", "TextScale", FontSize);
                Copy(old, "Display", "NumberUpDown", OffsetY);
                Copy(old, "Display", "NumberLeftRight", OffsetX);
                Copy(old, "Display", "HideWhenEmpty", HideWhenEmpty);
                Copy(old, "Display", "EmptyColor", EmptyColor);
                Copy(old, "Display", "Animate", Animate);
                // kept only long enough to move the colours onto faces
                if (OldAmmoColor != null)
                {
                    Copy(old, "Colors", "AmmoNumber", OldAmmoColor);
                    Copy(old, "Colors", "DamageNumbers", OldDamageColor);
                    Copy(old, "Colors", "HealingNumbers", OldHealColor);
                    Copy(old, "Colors", "HealthNumbers", OldHealthColor);
                }
                Logger.LogInfo("Copied your AmmoNumbers settings.");
            }
            catch (System.Exception e)
            {
                Logger.LogWarning("Could not copy AmmoNumbers settings: " + e.Message);
            }
        }

        private static void Copy<T>(ConfigFile src, string section, string key, ConfigEntry<T> to)
        {
            // Binding on the old file with the current value as its default returns the stored
            // value when the key exists. Otherwise it returns the current value, so that entry
            // does not change. Any exception is swallowed, leaving only that one entry as it was.
            try { to.Value = src.Bind(section, key, to.Value).Value; }
            catch { }
        }

        // --- the colour settings used to be in this config; now they are saved on each face profile instead. Your old
        // values are carried over onto the face you had selected, then the old lines are removed so the config does not keep
        // settings that no longer do anything. Runs once.
        internal static void MoveOldColors(CharacterCreatorHandler h)
        {
            // Returns early if Awake has not bound the guard, the move has already run, the old
            // entries were never bound, or no handler or faces are available. In these cases the
            // guard is untouched, except when it was already set.
            if (ColorsMovedToFaces == null || ColorsMovedToFaces.Value >= 1 || OldAmmoColor == null || h == null || h.playerFaces == null) return;
            ColorsMovedToFaces.Value = 1; // before anything below, so a failure does not make this run again
            try
            {
                // The index is the first element of selectedFaceID, or 0 when it is missing,
                // clamped to the faces array. With selectedFaceID {5} and three faces it becomes
                // 2. With an empty playerFaces, Mathf.Clamp(0, 0, -1) returns -1, and the lookup
                // throws into the catch below.
                int face = Mathf.Clamp(h.selectedFaceID != null && h.selectedFaceID.Length > 0 ? h.selectedFaceID[0] : 0, 0, h.playerFaces.Length - 1);
                PlayerFace pf = h.playerFaces[face];
                var items = new (ConfigEntry<string> from, HudPart part)[]
                {
                    (OldAmmoColor, HudPart.Ammo), (OldBarColor, HudPart.Bar), (OldHealthColor, HudPart.Health),
                    (OldDamageColor, HudPart.Damage), (OldHealColor, HudPart.Heal),
                };
                int moved = 0;
                foreach (var it in items)
                {
                    // A null from HudColors.Clean skips that part.
                    string text = HudColors.Clean(it.from.Value);
                    if (text == null || pf == null) continue;
                    // leave a part alone when the old value is the same colour it already is
                    if (HudColors.Resolve(it.part, null).HasValue && HudColors.Resolve(it.part, null).Value == HudColors.Parse(text).Value) continue;
                    // Colors is indexed by the numeric value of HudPart.
                    FaceStore.GetOrCreate(pf).Colors[(int)it.part] = text;
                    moved++;
                }
                // The profile is saved under the face index as a string key, and only if at least
                // one colour was written.
                if (moved > 0) FaceStore.SaveFor(pf, face.ToString());
                // clear them either way: a non-empty default that no longer does anything is worse than nothing
                foreach (var it in items) cfg.Remove(it.from.Definition);
                cfg.Save();
                // face is zero-based, so index 0 is logged as profile 1.
                Log.LogInfo(moved > 0 ? string.Format("Moved {0} of your color settings onto face profile {1}.", moved, face + 1) : "Colors now live on face profiles.");
            }
            catch (System.Exception e)
            {
                Log.LogWarning("Could not move old color settings onto your face: " + e.Message);
            }
        }

        // --- the look is set once, then left alone

        // The starter settings, applied on first run. These are TooMuchHUD's own config keys, set directly.
        //
        // Each one is only set while the config still holds the mod's own default and differs from this, so a value someone
        // has already chosen is never overwritten.
        private static readonly (string file, string key, object value)[] TooMuchHudStarter =
        {
            ("General", "Show Damage Numbers", true),
            ("General", "Show Health Numbers", true),
            ("General", "Show Player Name", false),
            ("General", "Show Health Bar", true),
            ("Visuals", "Health Text Size", 9.5f),
            ("Visuals", "Health Text Y-Offset", 80f),
            ("Visuals", "Health Bar Y-Offset", 50f),
            ("Visuals", "Player Name Y-Offset", -40f),
        };

        private void ApplyStarterSettings()
        {
            if (StarterSettings.Value >= 1) return;
            int changed = 0;
            // When TooMuchHUD is missing or has no instance, nothing is set, yet the guard below
            // is still written. Installing TooMuchHUD later therefore does not bring the starter
            // look.
            if (Chainloader.PluginInfos.TryGetValue(TooMuchHudGuid, out PluginInfo pi) && pi.Instance != null)
            {
                var hudCfg = pi.Instance.Config;
                foreach (var (file, key, value) in TooMuchHudStarter)
                {
                    try
                    {
                        var definition = new ConfigDefinition(file, key);
                        // Keys this version of TooMuchHUD does not bind are skipped.
                        if (!hudCfg.ContainsKey(definition)) continue;
                        ConfigEntryBase entry = hudCfg[definition];
                        // only while it still has the mod's own default, and is not already the value
                        if (entry.SettingType != value.GetType() || !Equals(entry.BoxedValue, entry.DefaultValue) || Equals(entry.BoxedValue, value)) continue;
                        entry.BoxedValue = value;
                        changed++;
                    }
                    catch (System.Exception e) { Logger.LogWarning("Could not set TooMuchHUD '" + key + "': " + e.Message); }
                }
            }
            // The guard is written whether zero or all eight settings were applied, so this runs
            // at most once per config.
            StarterSettings.Value = 1;
            Logger.LogInfo(string.Format("Starter settings applied ({0} TooMuchHUD settings set).", changed));
        }

        // --- the menu, plain sliders and toggles

        internal static void BuildMenu(GameObject menu, bool nested)
        {
            // The nested layout adds a spacer and a smaller title; the standalone menu gets a
            // size-60 title.
            if (nested)
            {
                MenuHandler.CreateText(" ", menu, out _, 30);
                MenuHandler.CreateText(Name, menu, out _, 50);
            }
            else
            {
                MenuHandler.CreateText(Name, menu, out _, 60);
            }

            MenuHandler.CreateText(" ", menu, out _, 20);
            MenuHandler.CreateText("Your text and bar colors are saved on each face profile:", menu, out _, 22);
            MenuHandler.CreateText("Edit Character -> TEXT AND BAR COLORS (everyone with Customizations sees them)", menu, out _, 22);

            MenuHandler.CreateText(" ", menu, out _, 30);
            MenuHandler.CreateText("Ammo Number", menu, out _, 45);

            // Only these slider limits bound FontSize, OffsetY, OffsetX and CountDownStep, since
            // their entries have no AcceptableValueRange. Values edited in the file can go outside
            // them.
            AddSlider("Ammo Text Size", menu, 0.2f, 3f, FontSize);
            AddSlider("Ammo Up / Down", menu, -4f, 4f, OffsetY);
            AddSlider("Ammo Left / Right", menu, -8f, 8f, OffsetX);
            AddSlider("Ammo Seconds Per Tick", menu, 0.01f, 0.25f, CountDownStep);
            AddToggle("Hide Ammo Blocks", menu, HideBlocks);
            AddToggle("Show Max Ammo (12 / 30)", menu, ShowMax);
            AddToggle("Hide Ammo Number When Empty", menu, HideWhenEmpty);
            AddToggle("Animate Ammo Number", menu, Animate);
            AddToggle("Hide Ammo Number With A Sword", menu, HideForSwords);

            MenuHandler.CreateText(" ", menu, out _, 30);
            MenuHandler.CreateText("Reload Ring", menu, out _, 45);
            AddToggle("Reload Ring On The Number", menu, MoveRing);
            AddSlider("Reload Ring Size", menu, 0.4f, 3f, RingSize);

            MenuHandler.CreateText(" ", menu, out _, 30);
            MenuHandler.CreateText("Face Editor", menu, out _, 45);
            MenuHandler.CreateText("in Edit Character, pick a part with  <  EYES  >  under SAVE (or click its tab), then drag it or use the buttons", menu, out _, 20);
            // Uses the same 4.5–12 limits as DragRange's AcceptableValueRange.
            AddSlider("Face Drag Range", menu, 4.5f, 12f, DragRange);

            MenuHandler.CreateText(" ", menu, out _, 20);
            // The reset list covers only the ammo number and ring entries. DragRange and MenuTitle
            // keep their values, and after the reset each tracked widget is set from its entry.
            MenuHandler.CreateButton("Reset Ammo Number + Ring", menu, () =>
            {
                foreach (var e in new ConfigEntryBase[] { FontSize, OffsetY, OffsetX, CountDownStep, HideBlocks, ShowMax, HideWhenEmpty, Animate, HideForSwords, MoveRing, RingSize })
                    e.BoxedValue = e.DefaultValue;
                foreach (var kv in sliders)
                    if (kv.Value != null) kv.Value.value = (float)kv.Key.BoxedValue;
                foreach (var kv in toggles)
                    if (kv.Value != null) kv.Value.isOn = (bool)kv.Key.BoxedValue;
            });
        }

        private static void AddSlider(string label, GameObject menu, float min, float max, ConfigEntry<float> entry)
        {
            // Each changed slider value is written straight into the entry, which raises
            // SettingChanged and bumps SettingsVersion.
            MenuHandler.CreateSlider(label, menu, 30, min, max, entry.Value, v => entry.Value = v, out Slider slider);
            sliders[entry] = slider;
        }

        private static void AddToggle(string label, GameObject menu, ConfigEntry<bool> entry)
        {
            // CreateToggle returns a GameObject whose Toggle may sit on a child, even an inactive
            // one. When no Toggle is found, the entry is not tracked and reset will not update it
            // on screen.
            var toggle = MenuHandler.CreateToggle(entry.Value, label, menu, v => entry.Value = v).GetComponentInChildren<Toggle>(true);
            if (toggle != null) toggles[entry] = toggle;
        }
    }
}

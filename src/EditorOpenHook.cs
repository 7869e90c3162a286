/*
 * Links the character editor to the customization code: a component reports editor activation to
 * the face panel, and two Harmony patches on the spawner's OpenMenu overloads forward tab and
 * item-menu opens to the styling and tile-cache helpers. For item menus, the cache check runs
 * before the original method, and the cache, restyling and section steps run after it.
 */
using UnityEngine;

namespace Customizations
{
    // tells the face panel when the character editor becomes active
    internal class EditorOpenHook : MonoBehaviour
    {
        private void OnEnable()
        {
            if (FacePanel.Instance != null)
                FacePanel.Instance.CreatorEnabled(GetComponent<CharacterCreator>());
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(CharacterCreatorButtonSpawner), "OpenMenu", new System.Type[] { typeof(int) })]
    internal static class Spawner_OpenMenuTab
    {
        private static void Prefix(CharacterCreatorButtonSpawner __instance, int id)
        {
            EditorStyle.TabOpened(__instance, id);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(CharacterCreatorButtonSpawner), "OpenMenu",
        new System.Type[] { typeof(CharacterItemType), typeof(int) })]
    internal static class Spawner_OpenMenuItems
    {
        private static bool Prefix(CharacterCreatorButtonSpawner __instance,
            CharacterItemType target, int slotNr)
        {
            // A false result makes Harmony skip the original OpenMenu, but the postfix below still
            // runs.
            return TileCache.BeforeOpen(__instance, target, slotNr);
        }

        private static void Postfix(CharacterCreatorButtonSpawner __instance,
            CharacterItemType target, int slotNr)
        {
            TileCache.AfterOpen(__instance, target, slotNr);
            EditorStyle.ItemsRebuilt(__instance, FaceExtras.PartIndex(target, slotNr));
            EditorStyle.SectionShown(__instance, target, slotNr);
        }
    }
}

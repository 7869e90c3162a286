using System.Collections.Generic;
using UnityEngine;

namespace Customizations
{
    /// <summary>
    /// Keeps the item tiles that each section (target, slot) of Edit Character built, so a
    /// section opened again shows its own tiles instead of the game building them anew.
    /// </summary>
    internal static class TileCache
    {
        private class Kept
        {
            public Transform grid;
            public readonly List<GameObject> tiles = new List<GameObject>();
        }

        private static readonly Dictionary<(int, CharacterItemType, int), Kept> kept = new Dictionary<(int, CharacterItemType, int), Kept>();
        private static readonly Dictionary<int, (int, CharacterItemType, int)> shown = new Dictionary<int, (int, CharacterItemType, int)>();

        private static Transform Grid(CharacterCreatorButtonSpawner s)
        {
            return s != null ? s.transform.Find("Canvas/Items") : null;
        }

        /// <summary>
        /// Sets the shown section's tiles aside, then puts back the asked section's kept tiles.
        /// Returns false when it did, so the game does not build them again.
        /// </summary>
        internal static bool BeforeOpen(CharacterCreatorButtonSpawner s, CharacterItemType target, int slotNr)
        {
            Transform grid = Grid(s);
            if (grid == null) return true;
            // tiles of a destroyed grid are forgotten
            foreach (var k in new List<(int, CharacterItemType, int)>(kept.Keys))
                if (kept[k].grid == null) kept.Remove(k);
            int id = s.GetInstanceID();
            if (shown.TryGetValue(id, out var now) && kept.TryGetValue(now, out Kept old))
            {
                Transform aside = Aside(s);
                foreach (GameObject t in old.tiles)
                    if (t != null && t.transform.parent == grid) { t.SetActive(false); t.transform.SetParent(aside, false); }
            }
            var key = (id, target, slotNr);
            if (!kept.TryGetValue(key, out Kept want) || want.tiles.Count == 0 || want.tiles.Exists(t => t == null)) return true;
            foreach (GameObject t in want.tiles)
            {
                t.transform.SetParent(grid, false);
                t.SetActive(true);
            }
            shown[id] = key;
            return false;
        }

        /// <summary>Records the tiles now in the grid as the section's own.</summary>
        internal static void AfterOpen(CharacterCreatorButtonSpawner s, CharacterItemType target, int slotNr)
        {
            Transform grid = Grid(s);
            if (grid == null) return;
            var k = new Kept { grid = grid };
            foreach (Transform ch in grid)
                if (s.sourceButton == null || ch.gameObject != s.sourceButton) k.tiles.Add(ch.gameObject);
            var key = (s.GetInstanceID(), target, slotNr);
            kept[key] = k;
            shown[key.Item1] = key;
        }

        // an inactive holder beside the grid, out of the game's reach
        private static Transform Aside(CharacterCreatorButtonSpawner s)
        {
            Transform aside = s.transform.Find("Customizations.KeptTiles");
            if (aside != null) return aside;
            var go = new GameObject("Customizations.KeptTiles");
            go.SetActive(false);
            go.transform.SetParent(s.transform, false);
            return go.transform;
        }
    }
}

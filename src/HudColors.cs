using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Customizations
{
    /// <summary>
    /// The eight recolorable parts of a player's on-screen look, the shared palette, and the
    /// per-part cycle used by the colors menu.
    ///
    /// Each part has its own cycle. The entry named "Default" is the part's home: its token says
    /// what that means (SAME = the theme's color, GAME = the game's own color, or a fixed color),
    /// and the rest are the basic colors.
    /// </summary>
    internal static class HudColors
    {
        /// <summary>
        /// Must equal the number of HudPart values and the lengths of Lists and Names, since all
        /// three are indexed by (int)part.
        /// </summary>
        public const int Count = 8;

        public const string Game = "GAME";
        public const string Same = "SAME";

        // (display name, #RRGGBB)
        private static readonly (string, string)[] Basic =
        {
            ("Red", "#FF3B30"), ("Orange", "#FF9500"), ("Yellow", "#FFCC00"), ("Green", "#34C759"),
            ("Cyan", "#32D7FF"), ("Blue", "#3B82F6"), ("Purple", "#AF52DE"), ("Pink", "#FF5FA2"),
            ("White", "#FFFFFF"),
        };

        private static readonly (string, string) Black = ("Black", "#1A1A1A");

        // The home entry of every list is named "Default"; its token says what it really is.
        private const string DefaultName = "Default";

        /// <summary>
        /// Indexed by (int)HudPart, so these lists must stay in HudPart order. The home entry need
        /// not be first: in AMMO it sits at index 2.
        /// </summary>
        private static readonly (string name, string token)[][] Lists =
        {
            // AMMO: the game's color sits between the basic colors.
            new[] { Basic[0], Basic[1],
                ("Default", Game),
                Basic[2], Basic[3], Basic[4], Basic[5], Basic[6], Basic[7], Basic[8] },
            // RING: the theme's color, then the basic colors.
            new[] { ("Default", Same) }.Concat(Basic).ToArray(),
            // BAR: the game's color, then the basic colors.
            new[] { ("Default", Game) }.Concat(Basic).ToArray(),
            // BAR BACK: the game's color, black, then the basic colors.
            new[] { ("Default", Game), Black }.Concat(Basic).ToArray(),
            // BAR DEPLETE: the game's color, the basic colors, then black.
            new[] { ("Default", Game) }.Concat(Basic).Concat(new[] { Black }).ToArray(),
            // HEALTH: the game's color, then the basic colors.
            new[] { ("Default", Game) }.Concat(Basic).ToArray(),
            // DAMAGE: starts on red, then the other basic colors.
            new[] { ("Default", Basic[0].Item2) }.Concat(Basic.Skip(1)).ToArray(),
            // HEALING: the game's color, then the basic colors.
            new[] { ("Default", Game) }.Concat(Basic).ToArray(),
        };

        public static readonly string[] Names =
        {
            "AMMO", "RING", "BAR", "BAR BACK", "BAR DEPLETE", "HEALTH", "DAMAGE", "HEALING"
        };

        private static bool Offers((string, string)[] list, string token)
        {
            foreach (var e in list) if (e.Item2 == token) return true;
            return false;
        }

        private static int Home((string, string)[] list)
        {
            for (int i = 0; i < list.Length; i++) if (list[i].Item1 == DefaultName) return i;
            return 0;
        }

        /// <summary>
        /// A null or unreadable token, or a GAME/SAME the list doesn't offer, lands on the home
        /// entry. -1 means a readable color that matches no entry, that is, a custom color.
        /// </summary>
        private static int IndexOf(HudPart part, string token)
        {
            var list = Lists[(int)part];
            int home = Home(list);
            if (token == null) return home;
            if (token == Game || token == Same)
            {
                for (int i = 0; i < list.Length; i++) if (list[i].Item2 == token) return i;
                return home;
            }
            var c = Parse(token);
            if (c == null) return home;
            for (int i = 0; i < list.Length; i++)
            {
                var p = Parse(list[i].Item2);
                // Both sides went through Parse, which forces alpha to 1, so "ff3b30" and
                // "#FF3B30" both land on Red.
                if (p.HasValue && p.Value == c.Value) return i;
            }
            return -1;
        }

        /// <summary>Next token in the part's cycle, starting from the current one. Null = back to the home entry.</summary>
        public static string Next(HudPart part, string token)
        {
            var list = Lists[(int)part];
            int home = Home(list);
            int i = IndexOf(part, token);
            // A custom color restarts at the home entry; otherwise step and wrap. In AMMO (10
            // entries, home 2), White at 9 goes to Red at 0, and Orange at 1 goes to 2, the home,
            // which is returned as null.
            int n = i < 0 ? home : (i + 1) % list.Length;
            return n == home ? null : list[n].Item2;
        }

        /// <summary>The part's value as shown in the menu: the uppercase name when it's on one of the
        /// entries, the hex for a custom color, "DEFAULT" otherwise.</summary>
        public static string Label(HudPart part, string token)
        {
            var list = Lists[(int)part];
            int i = IndexOf(part, token);
            var c = i < 0 ? Parse(token) : null;      // an entry can't also be a custom color
            if (i < 0 && c == null) i = Home(list);
            string show; string paint;
            if (i >= 0)
            {
                show = list[i].Item1.ToUpperInvariant();
                // The home entry is never tinted, even when its token is a fixed color, so DAMAGE
                // shows "DAMAGE: DEFAULT".
                paint = list[i].Item1 == DefaultName || list[i].Item2 == Game || list[i].Item2 == Same
                    ? null : list[i].Item2;
            }
            else
            {
                paint = "#" + ColorUtility.ToHtmlStringRGB(c.Value);
                show = paint;
            }
            string name = Names[(int)part];
            return paint != null ? name + ": <color=" + paint + ">" + show + "</color>" : name + ": " + show;
        }

        /// <summary>Every label the part can be on, for sizing the menu button.</summary>
        public static IEnumerable<string> AllLabels(HudPart part)
        {
            var list = Lists[(int)part];
            int home = Home(list);
            for (int i = 0; i < list.Length; i++)
                yield return Label(part, i == home ? null : list[i].Item2);
        }

        /// <summary>
        /// The color a part is colored with, or null when it stays on its own color. A null token
        /// means the part's home entry.
        /// </summary>
        public static Color? Resolve(HudPart part, string token)
        {
            var list = Lists[(int)part];
            // DAMAGE's home is red, so a null DAMAGE token still resolves to a color, not to null.
            string home = list[Home(list)].Item2;
            string t = token ?? home;
            // A GAME/SAME setting for a part that doesn't offer it falls back to the part's home entry.
            if ((t == Game || t == Same) && !Offers(list, t)) t = home;
            return t == Game || t == Same ? null : Parse(t);
        }

        /// <summary>Normalises a saved value to a palette token (keeps the GAME/SAME markers); null when unusable.</summary>
        public static string Clean(string token)
        {
            // "~" counts as unset, the same as empty. Colors come back as uppercase "#RRGGBB", so
            // "ff3b30" and "red" both become "#FF3B30".
            if (string.IsNullOrEmpty(token) || token == "~") return null;
            if (token == Game || token == Same) return token;
            var c = Parse(token);
            return c == null ? null : "#" + ColorUtility.ToHtmlStringRGB(c.Value);
        }

        /// <summary>
        /// Parses a "#RRGGBB"/"RRGGBB" color or one of the basic colors by name. Null for
        /// "Default", GAME, SAME or anything that can't be read.
        /// </summary>
        public static Color? Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            value = value.Trim();
            // "Default" matches in any case, but GAME and SAME match only in upper case.
            if (value.Equals(DefaultName, StringComparison.OrdinalIgnoreCase) || value == Game || value == Same) return null;
            // Basic names are swapped for their hex first, so "red" gives this palette's red.
            foreach (var entry in Basic)
                if (entry.Item1.Equals(value, StringComparison.OrdinalIgnoreCase)) { value = entry.Item2; break; }
            if (!value.StartsWith("#")) value = "#" + value;
            if (!ColorUtility.TryParseHtmlString(value, out Color c)) return null;
            // Alpha is forced to 1 so comparisons with palette entries hold; HudColorApplier puts
            // back the image's own alpha.
            c.a = 1f;
            return c;
        }
    }
}

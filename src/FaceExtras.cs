using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Customizations;

// One part of a player's face: how big, how turned, whether to flip, and where it draws.
internal class PartTweak
{
    public float Scale = 1f;
    public float Rotation;
    public bool Flip;
    public int Order;

    /// <summary>
    /// Every field is a value type, so a shallow copy is a full, independent copy.
    /// </summary>
    public PartTweak Clone() => (PartTweak)MemberwiseClone();
}

// Everything the extra panel changes about a face. Kept beside the face rather than inside it.
internal class FaceExtras
{
    public const int Parts = 4;
    public const float MinScale = 0.2f;
    public const float MaxScale = 3f;

    public readonly PartTweak[] Tweaks = new PartTweak[Parts];
    // Colour overrides; null means the face's own colour.
    public readonly string[] Colors = new string[HudColors.Count];

    public FaceExtras()
    {
        // A part's default order is its own index, which IsDefault checks against.
        for (int i = 0; i < Parts; i++) Tweaks[i] = new PartTweak { Order = i };
    }

    public FaceExtras Clone()
    {
        var copy = new FaceExtras();
        for (int i = 0; i < Parts; i++) copy.Tweaks[i] = Tweaks[i].Clone();
        // The entries are strings, so copying the references gives an independent array.
        Array.Copy(Colors, copy.Colors, Colors.Length);
        return copy;
    }

    public bool IsDefault
    {
        get
        {
            for (int i = 0; i < Parts; i++)
            {
                var p = Tweaks[i];
                // A part counts as untouched only at scale 1, rotation 0, no flip and order equal
                // to its index.
                if (p.Scale != 1f || p.Rotation != 0f || p.Flip || p.Order != i) return false;
            }
            return Colors.All(c => c == null);
        }
    }

    /// <summary>
    /// Null becomes "~" so the key always holds all eight positions, e.g. eight nulls give
    /// "~,~,~,~,~,~,~,~".
    /// </summary>
    public string ColorKey() => string.Join(",", Colors.Select(c => c ?? "~"));

    // Face parts: eyes, mouth, then the first detail slot and every other one.
    public static int PartIndex(CharacterItemType type, int slot) => type switch
    {
        CharacterItemType.Eyes  => 0,
        CharacterItemType.Mouth => 1,
        _                       => slot == 0 ? 2 : 3,
    };

    // "2|" prefix marks the form with the Colors block: saves in the older "1|" form
    // still load, they just have no colours.
    public string Serialize() =>
        "2|" + string.Join("|", Tweaks.Select(p => string.Format(CultureInfo.InvariantCulture,
            "{0:R},{1:R},{2},{3}", p.Scale, p.Rotation, p.Flip ? 1 : 0, p.Order))) + "|" + ColorKey();

    public static FaceExtras Parse(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        // Any malformed field throws, and the whole string then gives null rather than a partial
        // result.
        try
        {
            var fields = s.Split('|');
            // The "2|" form has 6 fields: the prefix, 4 parts and the colour block. The "1|" form
            // has 5.
            bool v2 = fields[0] == "2" && fields.Length == 1 + Parts + 1;
            bool v1 = fields[0] == "1" && fields.Length == 1 + Parts;
            if (!v2 && !v1) return null;
            var extras = new FaceExtras();
            for (int i = 0; i < Parts; i++)
            {
                var f = fields[i + 1].Split(',');
                // Out-of-range numbers are clamped, not rejected.
                extras.Tweaks[i].Scale    = Mathf.Clamp(float.Parse(f[0], CultureInfo.InvariantCulture), MinScale, MaxScale);
                extras.Tweaks[i].Rotation = Mathf.Clamp(float.Parse(f[1], CultureInfo.InvariantCulture), -180f, 180f);
                extras.Tweaks[i].Flip     = f[2] == "1";
                extras.Tweaks[i].Order    = int.Parse(f[3], CultureInfo.InvariantCulture);
            }
            extras.FixOrders();
            if (v2)
            {
                var parts = fields[5].Split(',');
                for (int i = 0; i < HudColors.Count && i < parts.Length; i++) extras.Colors[i] = HudColors.Clean(parts[i]);
            }
            return extras;
        }
        catch { return null; }
    }

    // Saves can carry any numbers at all; turn them into distinct ranks 0..3,
    // keeping their relative order.
    public void FixOrders()
    {
        // Ties keep index order. For example, orders 5,5,-1,9 become ranks 1,2,0,3.
        var ordered = Enumerable.Range(0, Parts).OrderBy(i => Tweaks[i].Order).ThenBy(i => i).ToList();
        for (int rank = 0; rank < Parts; rank++) Tweaks[ordered[rank]].Order = rank;
    }
}

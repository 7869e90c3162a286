/*
 * Keeps each face's extras in a weak table keyed by the face object, plus a map keyed by the
 * face's signature string, so faces created later or received from other players can find them.
 * LoadFor and SaveFor move extras between PlayerPrefs and the table, then Register copies them
 * into the signature map.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Customizations;

internal static class FaceStore
{
    private const string PrefKey = "Customizations.Face-";

    private static readonly ConditionalWeakTable<PlayerFace, FaceExtras> table = new();

    // Non-weak, because a signature is not an object.
    private static readonly Dictionary<string, FaceExtras> bySignature = new();

    public static FaceExtras Get(PlayerFace f) => f != null && table.TryGetValue(f, out var e) ? e : null;

    public static void Set(PlayerFace f, FaceExtras e)
    {
        if (f == null) return;
        // Remove comes first because ConditionalWeakTable.Add throws on a key already present; a
        // null e just clears the entry.
        table.Remove(f);
        if (e != null) table.Add(f, e);
    }

    public static FaceExtras GetOrCreate(PlayerFace f)
    {
        var e = Get(f);
        if (e == null && f != null) Set(f, e = new FaceExtras());
        return e;
    }

    /// <summary>
    /// "R" with the invariant culture writes floats that round-trip with a dot separator, so the
    /// same face gives the same string on every machine.
    /// </summary>
    public static string Signature(PlayerFace f) => string.Format(CultureInfo.InvariantCulture,
        "{0};{1:R};{2:R};{3};{4:R};{5:R};{6};{7:R};{8:R};{9};{10:R};{11:R}",
        f.eyeID, f.eyeOffset.x, f.eyeOffset.y, f.mouthID, f.mouthOffset.x, f.mouthOffset.y,
        f.detailID, f.detailOffset.x, f.detailOffset.y, f.detail2ID, f.detail2Offset.x, f.detail2Offset.y);

    public static void Register(PlayerFace f)
    {
        var e = Get(f);
        // A clone is stored, so later edits to this face's extras reach new faces only after the
        // next Register.
        if (f != null && e != null) bySignature[Signature(f)] = e.Clone();
    }

    public static void Register(string sig, FaceExtras e) => bySignature[sig] = e;

    public static FaceExtras Lookup(string sig) => bySignature.TryGetValue(sig, out var e) ? e : null;

    // The extras live under the same key as the face itself, with a prefix of their own.
    public static void LoadFor(PlayerFace f, string key)
    {
        // A missing or unreadable pref parses to null, which clears the face's extras and leaves
        // the signature map as it was.
        Set(f, FaceExtras.Parse(PlayerPrefs.GetString(PrefKey + key, "")));
        Register(f);
    }

    public static void SaveFor(PlayerFace f, string key)
    {
        var e = Get(f);
        // Default extras delete the key instead of writing one, so an untouched face leaves no
        // pref behind.
        if (e == null || e.IsDefault) PlayerPrefs.DeleteKey(PrefKey + key);
        else PlayerPrefs.SetString(PrefKey + key, e.Serialize());
        Register(f);
    }
}

using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Customizations;

// Sits on a part of ours and remembers its rotation, so copies and mirrors of the part
// can follow the tweak.
internal class FaceTweak : MonoBehaviour
{
    /// <summary>
    /// Read by the mirror's update and kept even when the rotation is 0.
    /// </summary>
    public float Rotation;
}

// Everything of ours that has to agree about what a tweaked face looks like: the postfixes,
// the panel, and whoever receives the same face over the wire.
internal static class FaceApply
{
    // The face last put on each equipper, written through Remember().
    private static readonly ConditionalWeakTable<CharacterCreatorItemEquipper, PlayerFace> lastFace = new();

    /// <summary>
    /// slotNr is read through a field reference rather than a public member.
    /// </summary>
    internal static readonly AccessTools.FieldRef<CharacterItem, int> SlotRef = AccessTools.FieldRefAccess<CharacterItem, int>("slotNr");
    private static readonly AccessTools.FieldRef<CharacterCreatorItemEquipper, CharacterCreator> creatorRef
        = AccessTools.FieldRefAccess<CharacterCreatorItemEquipper, CharacterCreator>("creator");

    public static CharacterCreator CreatorOf(CharacterCreatorItemEquipper eq)
    {
        // Any failure reading the field is treated as having no creator.
        try { return creatorRef(eq); }
        catch { return null; }
    }

    public static void Remember(CharacterCreatorItemEquipper eq, PlayerFace face)
    {
        if (eq == null) return;
        // Removed first because ConditionalWeakTable.Add throws on a key that is already present.
        lastFace.Remove(eq);
        if (face != null) lastFace.Add(eq, face);
    }

    // Not a constant: read off the first loaded eye, mouth and accessory items, taking the
    // lowest sorting order among them.
    private static int? baseOrder;
    public static int BaseOrder
    {
        get
        {
            // Cached only after a real read. The fallback of 3 is not cached, so a later call can
            // still pick up the loaded items.
            if (baseOrder.HasValue) return baseOrder.Value;
            var loader = CharacterCreatorItemLoader.instance;
            int low = int.MaxValue;
            if (loader != null)
                foreach (var arr in new[] { loader.eyes, loader.mouths, loader.accessories })
                    if (arr is { Length: > 0 } && arr[0] != null)
                    {
                        var sr = arr[0].GetComponent<SpriteRenderer>();
                        if (sr != null) low = Math.Min(low, sr.sortingOrder);
                    }
            if (low == int.MaxValue) return 3;   // nothing to read yet
            return (baseOrder = low).Value;
        }
    }

    // Decided by the type names of the behaviours on the part.
    public static bool IsBody(GameObject go)
    {
        if (go == null) return false;
        foreach (var c in go.GetComponents<Component>())
            if (c != null)
            {
                var t = c.GetType().Name;
                // Exact type names only, so subclasses under other names do not count.
                if (t == "BodyCharacterItem" || t == "GifBodyCharacterItem") return true;
            }
        return false;
    }

    public static Transform FindPart(CharacterCreatorItemEquipper eq, int part)
    {
        if (eq == null || eq.itemParent == null) return null;
        var parent = eq.itemParent.transform;
        for (int i = 0; i < parent.childCount; i++)
        {
            // The first matching child wins. Every detail slot other than 0 maps to part 3.
            var child = parent.GetChild(i);
            var comp = child.GetComponent<CharacterItem>();
            if (comp != null && FaceExtras.PartIndex(comp.itemType, SlotRef(comp)) == part) return child;
        }
        return null;
    }

    // A body is never tweaked, so it must hold its game placement.
    public static bool IsBodyPart(CharacterCreatorItemEquipper eq, int part)
    {
        var t = FindPart(eq, part);
        return t != null && IsBody(t.gameObject);
    }

    public static void ApplyPart(CharacterCreatorItemEquipper eq, int part, FaceExtras e)
    {
        try
        {
            var t = FindPart(eq, part);
            if (t == null || IsBody(t.gameObject)) return;   // never tweak a body
            var comp = t.GetComponent<CharacterItem>();
            var p = e.Tweaks[part];

            // The game mirrors on the x scale's sign, so the scale keeps that sign and the
            // rotation turns with it.
            float mirror = t.localScale.x < 0f ? -1f : 1f;
            // Built from the item's own scale, not the current localScale, so applying again never
            // compounds. For example, 1 × 0.5 × 2 gives 1, and a mirrored part becomes (-1, 1, 1).
            float s = comp.scale * eq.scaleM * p.Scale;
            t.localScale = new Vector3(mirror * s, s, s);

            var tw = t.GetComponent<FaceTweak>();
            if (tw == null) tw = t.gameObject.AddComponent<FaceTweak>();
            tw.Rotation = p.Rotation;
            // On a mirrored part the angle is negated, e.g. 30 becomes -30.
            t.localEulerAngles = new Vector3(0f, 0f, p.Rotation * mirror);

            // The part's order stacks it above the base sorting order.
            int depth = BaseOrder + p.Order;
            // Inactive children are included, so a hidden sprite has the right order when shown.
            foreach (var sr in t.GetComponentsInChildren<SpriteRenderer>(true))
            {
                sr.flipX = p.Flip;
                sr.sortingOrder = depth;
            }
        }
        catch (Exception ex)
        {
            // Post-increment, so only the first five failures are logged.
            if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Could not apply a face part: " + ex);
        }
    }

    // Only the first few failures are logged.
    private static int errors;

    public static void ApplyAll(CharacterCreatorItemEquipper eq, FaceExtras e)
    {
        if (eq == null || e == null) return;
        for (int i = 0; i < FaceExtras.Parts; i++) ApplyPart(eq, i, e);
        // Runs after every part is applied, so the copies take the final state.
        RefreshCopies(eq);
    }

    public static void RefreshCopies(CharacterCreatorItemEquipper eq)
    {
        // The copies of the face have to pick up the tweaks too.
        foreach (var copy in eq.GetComponentsInChildren<CopyChildren>())
            copy.DoUpdate();
    }

    // Every equipper whose last face has the given signature gets the extras.
    public static void ReapplyMatching(string sig, FaceExtras e)
    {
        foreach (var eq in UnityEngine.Object.FindObjectsOfType<CharacterCreatorItemEquipper>())
        {
            // Only equippers that went through Remember can match.
            if (!lastFace.TryGetValue(eq, out var face) || face == null) continue;
            if (FaceStore.Signature(face) != sig) continue;
            // Each face gets its own clone, so editing one face leaves the others unchanged.
            FaceStore.Set(face, e.Clone());
            ApplyAll(eq, e);
        }
    }
}

// Loads the extras saved under the same key as the face.
[HarmonyPatch(typeof(PlayerFace), nameof(PlayerFace.LoadFace))]
internal static class PlayerFace_LoadFace
{
    private static void Postfix(PlayerFace __instance, string key) => FaceStore.LoadFor(__instance, key);
}

// Writes the extras to the same key as the face.
[HarmonyPatch(typeof(PlayerFace), nameof(PlayerFace.SaveFace))]
internal static class PlayerFace_SaveFace
{
    private static void Postfix(PlayerFace __instance, string key) => FaceStore.SaveFor(__instance, key);
}

[HarmonyPatch(typeof(PlayerFace), nameof(PlayerFace.CopyFace))]
internal static class PlayerFace_CopyFace
{
    private static void Postfix(PlayerFace currentPlayerFace, PlayerFace __result)
    {
        var e = FaceStore.Get(currentPlayerFace);
        if (e != null) FaceStore.Set(__result, e.Clone());
    }
}

// A newly created face picks up the extras registered for the same signature.
[HarmonyPatch(typeof(PlayerFace), nameof(PlayerFace.CreateFace))]
internal static class PlayerFace_CreateFace
{
    private static void Postfix(PlayerFace __result)
    {
        var e = FaceStore.Lookup(FaceStore.Signature(__result));
        if (e != null) FaceStore.Set(__result, e.Clone());
    }
}

[HarmonyPatch(typeof(CharacterCreatorItemEquipper), nameof(CharacterCreatorItemEquipper.EquipFace))]
internal static class Equipper_EquipFace
{
    internal static PlayerFace Current;   // the face being equipped right then, for the Equip postfix
    /// <summary>
    /// The previous Current is saved in __state so that nested EquipFace calls unwind to the outer
    /// face.
    /// </summary>
    private static void Prefix(PlayerFace face, out PlayerFace __state) { __state = Current; Current = face; }
    private static void Postfix(CharacterCreatorItemEquipper __instance, PlayerFace face) => FaceApply.Remember(__instance, face);
    /// <summary>
    /// Restores Current even when EquipFace throws. The exception is returned unchanged, so it
    /// still propagates.
    /// </summary>
    private static Exception Finalizer(Exception __exception, PlayerFace __state) { Current = __state; return __exception; }
}

// Each equipped part gets its tweak put back on top of the game's placement.
[HarmonyPatch(typeof(CharacterCreatorItemEquipper), nameof(CharacterCreatorItemEquipper.Equip))]
internal static class Equipper_Equip
{
    private static void Postfix(CharacterCreatorItemEquipper __instance, CharacterItemType itemType, int slotNr)
    {
        // The creator's current face if the equipper has a creator, else the face
        // EquipFace is equipping right now.
        var creator = FaceApply.CreatorOf(__instance);
        var face = creator != null ? creator.currentPlayerFace : Equipper_EquipFace.Current;
        // Without a creator, the EquipFace postfix does the remembering once the whole face is on.
        if (creator != null) FaceApply.Remember(__instance, face);
        var e = FaceStore.Get(face);
        if (e == null) return;
        FaceApply.ApplyPart(__instance, FaceExtras.PartIndex(itemType, slotNr), e);
        FaceApply.RefreshCopies(__instance);
    }
}

// Copies take scale, rotation, sorting order and flip over from the tweaked parts.
[HarmonyPatch(typeof(CopyChildren), "DoUpdate")]
internal static class CopyChildren_DoUpdate
{
    private static void Postfix(CopyChildren __instance)
    {
        if (__instance == null || __instance.target == null) return;
        var src = __instance.target.transform;
        var dst = __instance.transform;
        // The copied children are matched to the source's from the end.
        int offset = dst.childCount - src.childCount;
        if (offset < 0) return;
        for (int i = 0; i < src.childCount; i++)
        {
            var s = src.GetChild(i);
            if (s.GetComponent<FaceTweak>() == null) continue;   // untweaked - the game's own copy stays
            var d = dst.GetChild(offset + i);
            d.localScale = s.localScale;
            d.localRotation = s.localRotation;
            var sr = s.GetComponent<SpriteRenderer>();
            var dr = d.GetComponent<SpriteRenderer>();
            // Only the child's own renderer is copied, not renderers further down.
            if (sr != null && dr != null) { dr.sortingOrder = sr.sortingOrder; dr.flipX = sr.flipX; }
        }
    }
}

// Puts the tweak's rotation back after the mirror's own update, only while a rotation is set.
[HarmonyPatch(typeof(CharacterItemMirror), "Update")]
internal static class CharacterItemMirror_Update
{
    private static void Postfix(CharacterItemMirror __instance)
    {
        var tw = __instance.GetComponent<FaceTweak>();
        // At 0 the mirror's own rotation is left in place.
        if (tw == null || tw.Rotation == 0f) return;
        var t = __instance.transform;
        t.localEulerAngles = new Vector3(0f, 0f, tw.Rotation * (t.localScale.x < 0f ? -1f : 1f));
    }
}

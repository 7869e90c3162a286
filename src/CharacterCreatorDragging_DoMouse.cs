using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Customizations;

// ---- Drag ----------------------------------------------------------------------------------

[HarmonyPatch(typeof(CharacterCreatorDragging), "DoMouse")]
internal static class CharacterCreatorDragging_DoMouse
{
    private static int errors;   // one finding, not one per frame or per scene

    // Read at call time, so a change to the setting applies at once.
    private static float Limit() => CustomizationsPlugin.DragRange.Value;

    private static bool Prefix(CharacterCreatorDragging __instance, ref Transform ___draggedObject,
        ref Vector2 ___lastMouse, CharacterCreator ___creator)
    {
        var panel = FacePanel.Instance;
        // When the panel does not own this creator, the game's DoMouse still runs, except on the
        // press frame over the panel's buttons.
        if (panel == null || !panel.Owns(___creator))
        {
            // Keeps a click on the panel's buttons from starting the game's own drag.
            return !(Input.GetKeyDown(KeyCode.Mouse0) && panel != null && panel.PointerOverButtons());
        }

        try
        {
            var cam = MainCam.instance != null ? MainCam.instance.cam : null;
            // Returning false skips the game's drag here too, even with no camera.
            if (cam == null) return false;
            var mouse = (Vector2)cam.ScreenToWorldPoint(Input.mousePosition);

            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                var part = panel.DraggablePart();
                // Only the panel's chosen part can be grabbed, and only if it is a direct child of
                // the dragging transform.
                ___draggedObject = part != null && part.parent == __instance.transform && panel.CanGrab(mouse, part) ? part : null;
            }
            var dragged = ___draggedObject;
            if (dragged != null && !Input.GetKey(KeyCode.Mouse0))
            {
                var comp = dragged.GetComponent<CharacterItem>();
                if (comp != null)
                    FacePanel.SetOffset(___creator, (Vector2)dragged.localPosition - comp.offset, comp);
                ___draggedObject = null;
                panel.PartMoved();
            }
            else if (dragged != null)
            {
                // Moves by the mouse delta in world space, so the grab point stays under the
                // cursor.
                dragged.position += (Vector3)(mouse - ___lastMouse);
                // Kept within the configured range around the middle of the face, as the game's own
                // drag keeps it within 4.5.
                dragged.localPosition = Vector2.ClampMagnitude((Vector2)dragged.localPosition, Limit());
            }
            ___lastMouse = mouse;
        }
        catch (Exception ex)
        {
            if (errors++ < 3) CustomizationsPlugin.Log.LogWarning("Face dragging failed: " + ex);
        }
        // While the panel owns the creator, the game's own drag never runs.
        return false;
    }

    // The game's own drag limit of 4.5 is replaced by the configured range.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var limit = AccessTools.Method(typeof(CharacterCreatorDragging_DoMouse), nameof(Limit));
        foreach (var ins in instructions)
        {
            // Every float constant close to 4.5 in the method is replaced, not just the first.
            if (ins.opcode == OpCodes.Ldc_R4 && ins.operand is float value && Mathf.Approximately(value, 4.5f))
            {
                var call = new CodeInstruction(OpCodes.Call, limit);
                // Labels and blocks move to the call so that jumps and exception blocks aimed at
                // the constant still land.
                call.labels.AddRange(ins.labels);
                call.blocks.AddRange(ins.blocks);
                yield return call;
                continue;
            }
            yield return ins;
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Customizations;

// Holding a button repeats its action: once on press, then again after a short delay
// and quickly after that.
internal class HoldRepeat : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private Action action;
    private bool held;
    private float next;

    public void Init(Action a) => action = a;

    public void OnPointerDown(PointerEventData e)
    {
        if (e.button != PointerEventData.InputButton.Left) return;
        // A disabled button neither fires nor repeats.
        if (Disabled()) return;
        held = true;
        // The first repeat comes after 0.35 s, then every 0.05 s, about 20 per second. Unscaled
        // time keeps this working when the time scale is 0.
        next = Time.unscaledTime + 0.35f;
        action?.Invoke();
    }

    private bool Disabled()
    {
        var b = GetComponent<Button>();
        return b != null && !b.interactable;
    }

    public void OnPointerUp(PointerEventData e) => held = false;
    public void OnPointerExit(PointerEventData e) => held = false;
    /// <summary>
    /// Cleared on disable so a re-enabled button does not resume repeating.
    /// </summary>
    private void OnDisable() => held = false;

    private void Update()
    {
        if (!held || Time.unscaledTime < next) return;
        // A button disabled while held stops repeating, as a disabled one never starts.
        if (Disabled()) { held = false; return; }
        next = Time.unscaledTime + 0.05f;
        action?.Invoke();
    }
}

using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Edit Character and the mouse and keys: `editor [P]`, `click NAME`, `hold NAME SECONDS`, `point NAME [DX DY]`,
// `mouse X Y`, `down`, `up`, `scroll N`, `key KEY [down|up]`. Each input runs one frame.
internal static partial class Commands
{
    private static void Cmd_editor(string[] a)
    {
        GameWorld.OpenEditor(a.Length > 0 ? int.Parse(a[0]) : 0);
        Frames(1);
    }

    private static void Cmd_click(string[] a)
    {
        string name = string.Join(" ", a);
        if (ClickMenu(name)) return;
        if (!MoveTo(name, Vector2.zero)) return;
        Press(true);
        Press(false);
    }

    private static void Cmd_hold(string[] a)
    {
        if (!MoveTo(string.Join(" ", a.Take(a.Length - 1)), Vector2.zero)) return;
        Press(true);
        Frames(Mathf.CeilToInt(F(a[a.Length - 1]) / Step) - 1);
        Press(false);
    }

    private static void Cmd_point(string[] a)
    {
        bool offset = a.Length >= 3 && Number(a[a.Length - 1]) && Number(a[a.Length - 2]);
        int n = offset ? a.Length - 2 : a.Length;
        if (MoveTo(string.Join(" ", a.Take(n)), offset ? new Vector2(F(a[n]), F(a[n + 1])) : Vector2.zero))
            Console.WriteLine("mouse " + V(Input.mousePosition) + " over " + (InputState.Over != null ? PathOf(InputState.Over.transform) : "nothing"));
    }

    private static bool Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    private static void Cmd_mouse(string[] a) { InputState.SetMousePosition(F(a[0]), F(a[1])); Frames(1); }
    private static void Cmd_down(string[] a) { Press(true); }
    private static void Cmd_up(string[] a) { Press(false); }
    private static void Cmd_scroll(string[] a) { InputState.Scroll(F(a[0])); Frames(1); }

    private static void Cmd_key(string[] a)
    {
        var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[0], true);
        if (a.Length < 2 || a[1] == "down") { InputState.SetKey(key, true); Frames(1); }
        if (a.Length < 2 || a[1] == "up") { InputState.SetKey(key, false); Frames(1); }
    }

    private static void Press(bool down) { InputState.SetMouseButton(0, down); Frames(1); }

    // The mouse onto the named thing's screen point (plus an offset in pixels), for one frame.
    private static bool MoveTo(string name, Vector2 offset)
    {
        GameObject target = Find(name);
        if (target == null) { Console.WriteLine("(nothing named " + name + " to point at)"); return false; }
        Vector2 p = ScreenPoint(target.transform) + offset;
        InputState.SetMousePosition(p.x, p.y);
        Frames(1);
        // a button still popping in, or covered, does not take the press
        if (offset == Vector2.zero && target.GetComponent<Button>() != null && (InputState.Over == null || !InputState.Over.transform.IsChildOf(target.transform)))
            Console.WriteLine("(" + name + " is not under the mouse; it is over " + (InputState.Over != null ? InputState.Over.name : "nothing") + ")");
        return true;
    }

    // An active button by object name or label, else any active object by name or path end.
    private static GameObject Find(string name)
    {
        Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>();
        Button b = buttons.FirstOrDefault(x => x.name == name || x.name == "Customizations " + name)
            ?? buttons.FirstOrDefault(x => x.GetComponentsInChildren<TMP_Text>().Any(t => t.text.Trim() == name));
        if (b != null) return b.gameObject;
        return UnityEngine.Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => Matches(g.transform, name));
    }

    // a rect's middle through its canvas's camera; a world object through the main camera
    private static Vector2 ScreenPoint(Transform t)
    {
        if (t is RectTransform rt)
        {
            Canvas c = rt.GetComponentInParent<Canvas>();
            Canvas root = c != null ? c.rootCanvas : null;
            Camera cam = root == null || root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
            return RectTransformUtility.WorldToScreenPoint(cam, rt.TransformPoint(rt.rect.center));
        }
        return MainCam.instance.cam.WorldToScreenPoint(t.position);
    }
}

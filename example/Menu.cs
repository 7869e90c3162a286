/*
 * Drives the mods' option pages from script commands: it lists page names, opens one page, and
 * reads, sets or clicks the widgets that are that page's direct children. Every command works
 * through Widgets, which walks the children of the static page field that Cmd_open sets, so set
 * and click only ever act on the page opened last. Widget turns one row into one text line.
 * Changes compares those lines before and after an action and prints only the rows whose line
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnboundLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The mods' options menu: `options`, `open NAME`, `set LABEL VALUE`, `click NAME`.
internal static partial class Commands
{
    /// <summary>
    /// Root of the page opened last. It stays null until an open succeeds, and while it is null
    /// Widgets returns an empty list, so set and click find nothing.
    /// </summary>
    private static GameObject page;

    private static void Cmd_options(string[] a)
    {
        // Names print in the order of Unbound.Menus, as the exact text that open expects.
        foreach (ModMenu m in Unbound.Menus) Console.WriteLine("page: " + m.Name);
    }

    private static void Cmd_open(string[] a)
    {
        // Page names may contain spaces, so all the words are joined again. The match is exact and
        // case-sensitive, and the first page with that name wins.
        string name = string.Join(" ", a);
        ModMenu menu = Unbound.Menus.FirstOrDefault(m => m.Name == name);
        if (menu == null) { Console.WriteLine("(no page named " + name + ")"); return; }
        page = menu.Open();
        Frames(1);
        // Spacer rows give a null line and are filtered out of the listing.
        foreach (string line in Widgets().Select(r => Widget(r)).Where(l => l != null)) Console.WriteLine(line);
    }

    private static void Cmd_set(string[] a)
    {
        // Both a[0] and a[1] are needed, or the indexing throws and the command loop reports the
        // error. A label with spaces must be quoted in the script, as in set "Text size" 1.5. If
        // several slider rows share a label, the first one is used.
        Transform row = Widgets().FirstOrDefault(r => Label(r) == a[0] && r.GetComponentInChildren<Slider>(true) != null);
        if (row == null) { Console.WriteLine("(no slider " + a[0] + " on the open page)"); return; }
        // F parses with the invariant culture, so 1.5 works but 1,5 throws. Assigning the slider
        // value triggers the slider's own clamping and change event. Changes then prints every row
        // whose line moved, which can include rows other than the slider.
        Changes(() => row.GetComponentInChildren<Slider>(true).value = F(a[1]));
    }

    // A toggle or button of that label on the open page: clicked, then every widget line that changed is printed.
    private static bool ClickMenu(string label)
    {
        // A row that holds both a toggle and a button counts as a toggle. A label shared by
        // several clickable rows resolves to the first.
        Transform row = Widgets().FirstOrDefault(r => Label(r) == label && (r.GetComponentInChildren<Toggle>(true) != null || r.GetComponentInChildren<Button>(true) != null));
        if (row == null) return false;
        Toggle t = row.GetComponentInChildren<Toggle>(true);
        Button b = row.GetComponentInChildren<Button>(true);
        if (t != null) Changes(() => t.OnPointerClick(Left()));
        else
        {
            // A button's line is always "button: LABEL" and never changes, so Changes alone would
            // print nothing for it. The row is therefore printed once before the click.
            Console.WriteLine(Widget(row));
            Changes(() => b.OnPointerClick(Left()));
        }
        return true;
    }

    /// <summary>
    /// Each click gets a fresh left-button event bound to the current EventSystem.
    /// </summary>
    private static PointerEventData Left() { return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }; }

    private static List<Transform> Widgets()
    {
        var rows = new List<Transform>();
        // Only direct children of the page count as rows. Anything deeper is reached through
        // GetComponentInChildren with true, which includes inactive objects.
        if (page != null) for (int i = 0; i < page.transform.childCount; i++) rows.Add(page.transform.GetChild(i));
        return rows;
    }

    private static void Changes(Action act)
    {
        // Rows are captured once, before the action, so rows the action adds or removes are not
        // compared. Each row is paired with its earlier line by index: a toggle going from "=
        // False" to "= True" prints once.
        List<Transform> rows = Widgets();
        string[] before = rows.Select(r => Widget(r)).ToArray();
        act();
        for (int i = 0; i < rows.Count; i++)
            if (Widget(rows[i]) != before[i]) Console.WriteLine(Widget(rows[i]));
    }

    private static string Label(Transform row)
    {
        TMP_Text t = row.GetComponentInChildren<TMP_Text>(true);
        // The first TMP text under the row, active or not, is the label. A row without one falls
        // back to the object's name.
        return t != null ? t.text : row.name;
    }

    // One line a widget: "slider: LABEL = V (MIN..MAX)", "toggle: LABEL = True", "button: LABEL", "text: LABEL"; blank spacers none.
    private static string Widget(Transform row)
    {
        // The checks run in order, so a row holding a slider and a toggle reports as a slider, and
        // a row holding a toggle and a button reports as a toggle.
        Slider s = row.GetComponentInChildren<Slider>(true);
        if (s != null) return "slider: " + Label(row) + " = " + F(s.value) + " (" + F(s.minValue) + ".." + F(s.maxValue) + ")";
        Toggle t = row.GetComponentInChildren<Toggle>(true);
        if (t != null) return "toggle: " + Label(row) + " = " + t.isOn;
        if (row.GetComponentInChildren<Button>(true) != null) return "button: " + Label(row);
        // A row with no widget and a blank label gives null. Cmd_open skips it, and in Changes a
        // null line compared with a null line counts as unchanged.
        return string.IsNullOrWhiteSpace(Label(row)) ? null : "text: " + Label(row);
    }
}

/*
 * Finds scene objects by name or by path suffix and prints each one's transform and the public
 * readable values of its components. Resources.FindObjectsOfTypeAll returns inactive objects and
 * assets as well, so the scene check keeps only objects that belong to a scene. Matches compares
 * names from the object upward through its parents. Describe walks each component's type chain by
 * reflection and hands every property and field to Add, which keeps only what Plain can print as a
 * short value.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

// `show NAME`: every scene object of that name (or path end "A/B"), active or not, with its components' plain values.
internal static partial class Commands
{
    private static void Cmd_show(string[] a)
    {
        string name = string.Join(" ", a);
        // FindObjectsOfTypeAll is used instead of the Find methods so that inactive objects are
        // found. Objects without a valid scene, such as prefab assets, are dropped.
        var found = Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.scene.IsValid() && Matches(g.transform, name)).ToList();
        if (found.Count == 0) Console.WriteLine("(no object named " + name + ")");
        foreach (GameObject g in found) Describe(g);
    }

    private static bool Matches(Transform t, string path)
    {
        string[] parts = path.Split('/');
        // Parts are matched from the last one up the parent chain. "Panel/Label" matches any
        // object named Label whose parent is named Panel, at any depth. Running out of parents
        // before running out of parts fails the match.
        for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
            if (t == null || t.name != parts[i]) return false;
        return true;
    }

    internal static string PathOf(Transform t)
    {
        // Builds the full path from the root, such as Canvas/Panel/Label, with one recursive call
        // per level of depth.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    internal static void Describe(GameObject g)
    {
        Transform t = g.transform;
        // If activeSelf is true but activeInHierarchy is false, the object itself is on and an
        // ancestor is off.
        Console.WriteLine(PathOf(t) + (g.activeInHierarchy ? "" : g.activeSelf ? " (inactive parent)" : " (inactive)")
            + " world=" + V(t.position) + " scale=" + V(t.lossyScale) + " rot=" + V(t.eulerAngles)
            + " children=[" + string.Join(", ", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name)) + "]");
        foreach (Component c in g.GetComponents<Component>())
        {
            var sb = new StringBuilder("  " + c.GetType().Name + ":");
            // The walk stops at Component and UnityEngine.Object, so members declared there, such
            // as name or tag, are not listed. DeclaredOnly lists members level by level, derived
            // type first.
            for (Type ty = c.GetType(); ty != null && ty != typeof(Component) && ty != typeof(UnityEngine.Object); ty = ty.BaseType)
            {
                foreach (PropertyInfo p in ty.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (p.GetIndexParameters().Length == 0 && p.CanRead) Add(sb, p.Name, () => p.GetValue(c));
                foreach (FieldInfo f in ty.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    Add(sb, f.Name, () => f.GetValue(c));
            }
            Console.WriteLine(sb.ToString());
        }
    }

    private static void Add(StringBuilder sb, string name, Func<object> get)
    {
        object v;
        // A getter that throws drops only that member; the rest of the line still prints.
        try { v = get(); } catch { return; }
        string s = Plain(v);
        // Values that Plain cannot print give null and are left out, so a line may show nothing
        // but the component's type name.
        if (s != null) sb.Append(' ').Append(name).Append('=').Append(s);
    }

    // plain values only: numbers, words, vectors, colours, and object names
    private static string Plain(object v)
    {
        switch (v)
        {
            case null: return null;
            case string s: return "\"" + s + "\"";
            // Floats here keep three decimals, while F keeps two, so 1.23456 prints as 1.235 as a
            // value but as 1.23 inside a vector.
            case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
            // The Enum case matches any enum type through its boxed base class.
            case bool _: case int _: case Enum _: return v.ToString();
            case Vector2 v2: return "(" + F(v2.x) + ", " + F(v2.y) + ")";
            case Vector3 v3: return V(v3);
            case Color col: return "#" + ColorUtility.ToHtmlStringRGBA(col);
            case Color32 c32: return "#" + ColorUtility.ToHtmlStringRGBA(c32);
            case Rect r: return "(" + F(r.x) + ", " + F(r.y) + ", " + F(r.width) + " x " + F(r.height) + ")";
            // Unity's overloaded truth test is false for destroyed objects, so they drop out like
            // null references.
            case UnityEngine.Object o: return o ? "'" + o.name + "'" : null;
            // Anything else, such as doubles, arrays, lists or other structs, is not shown.
            default: return null;
        }
    }

    /// <summary>
    /// Two decimals with trailing zeros dropped: 1.50 prints as 1.5 and 2 as 2.
    /// </summary>
    internal static string F(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }

    internal static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }
}

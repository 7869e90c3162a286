using System;
using System.Linq;
using System.Reflection;

// `hint TEXT`: RWF adds a keybind hint row (only with `--with RWF`); runs one frame.
internal static partial class Commands
{
    private static void Cmd_hint(string[] a)
    {
        Type t = AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType("RWF.UI.KeybindHints")).FirstOrDefault(x => x != null);
        if (t == null) { Console.WriteLine("(RWF is not loaded)"); return; }
        t.GetMethod("AddHint", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { string.Join(" ", a) });
        Frames(1);
    }
}

using System;
using System.Linq;
using UnboundLib;

// Online play: `online ACTOR`, `join ACTOR [SLOT]`, `receive TYPE.METHOD ARG...`.
internal static partial class Commands
{
    private static void Cmd_online(string[] a) { GameWorld.GoOnline(int.Parse(a[0])); Frames(1); }

    private static void Cmd_join(string[] a)
    {
        GameWorld.Join(int.Parse(a[0]), a.Length > 1 ? int.Parse(a[1]) : 0);
        Frames(1);
    }

    // An RPC from another player, to the type of that name in any loaded assembly.
    private static void Cmd_receive(string[] a)
    {
        int dot = a[0].LastIndexOf('.');
        string type = a[0].Substring(0, dot);
        Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
            .FirstOrDefault(x => x.FullName == type || x.Name == type);
        if (t == null) { Console.WriteLine("(no type named " + type + ")"); return; }
        NetworkingManager.Receive(t, a[0].Substring(dot + 1), a.Skip(1).ToArray<object>());
        Frames(1);
    }
}

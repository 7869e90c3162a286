using System;

// The round: `round N`, `shoot P [N]`, `reload P`, `sword P`.
internal static partial class Commands
{
    private static void Cmd_round(string[] a) { GameWorld.StartRound(a.Length > 0 ? int.Parse(a[0]) : 2); Frames(1); }

    // N shots, each as soon as the gun allows (it cools down between shots and reloads when empty), a frame after each.
    private static void Cmd_shoot(string[] a)
    {
        int p = int.Parse(a[0]), n = a.Length > 1 ? int.Parse(a[1]) : 1;
        for (int i = 0; i < n; i++)
        {
            for (int wait = 0; !GameWorld.Shoot(p); wait++)
            {
                if (wait > 600) { Console.WriteLine("Player " + p + "'s gun does not fire."); return; }
                Frames(1);
            }
            Frames(1);
        }
    }

    private static void Cmd_reload(string[] a) { GameWorld.Reload(int.Parse(a[0])); }

    private static void Cmd_sword(string[] a) { GameWorld.GiveSword(int.Parse(a[0])); }
}

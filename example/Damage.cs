// Hits and heals: `hit A B DAMAGE` (player A damages player B; A `-` for a hit with no attacker), `heal P AMOUNT`.
internal static partial class Commands
{
    private static void Cmd_hit(string[] a) { GameWorld.Hit(a[0] == "-" ? -1 : int.Parse(a[0]), int.Parse(a[1]), F(a[2])); Frames(1); }

    private static void Cmd_heal(string[] a) { GameWorld.Heal(int.Parse(a[0]), F(a[1])); Frames(1); }
}

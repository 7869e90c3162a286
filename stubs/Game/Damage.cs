// Stand-in for the game's hits and heals in a round, as the host drives them.
using UnityEngine;

public static partial class GameWorld
{
    // Player attacker (or none, -1) damages player victim.
    public static void Hit(int attacker, int victim, float damage)
    {
        Player a = attacker >= 0 ? PlayerOf(attacker) : null;
        Player v = PlayerOf(victim);
        v.GetComponent<HealthHandler>().DoDamage(Vector2.down * damage, v.transform.position, Color.white, a != null ? GunOf(attacker).gameObject : null, a);
    }

    public static void Heal(int id, float amount) => PlayerOf(id).GetComponent<HealthHandler>().Heal(amount);
}

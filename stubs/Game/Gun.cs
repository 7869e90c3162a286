// Stand-in for the game's guns: Gun, GunAmmo (the ammo blocks and rings), projectiles, CurveAnimation, SetTeamColor.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class Gun : MonoBehaviour
{
    public Player player;
    public float attackSpeed = 0.3f;
    public float damage = 1f;
    public float projectileSpeed = 1f;
    public ProjectilesToSpawn[] projectiles = new ProjectilesToSpawn[0];
}

[Serializable]
public partial class ProjectilesToSpawn
{
    public GameObject objectToSpawn;
    public int numberOfSpawns = 1;
}

public partial class ShootPos : MonoBehaviour { }

public partial class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeAdd;
    public float reloadTimeMultiplier = 1f;
    // the row of ammo blocks
    public Transform populate;
    public CurveAnimation reloadAnim;
    public Image cooldownRing;
    private int currentAmmo;
    private Image reloadRing;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        currentAmmo = maxAmmo;
        if (reloadAnim != null && reloadRing == null) reloadRing = reloadAnim.GetComponent<Image>();
    }
}

public enum CurveAnimationUse { In, Out, Active }

public partial class CurveAnimation : MonoBehaviour
{
    public CurveAnimationUse currentState = CurveAnimationUse.Out;
    public bool useTimeScale = true;
    // names of the sounds the animation starts
    private string[] soundPlay = new string[0];

    public void PlayIn() { currentState = CurveAnimationUse.In; }
    public void PlayOut() { currentState = CurveAnimationUse.Out; }
}

public partial class SetTeamColor : MonoBehaviour
{
    public enum ColorType { Default, Background, Effect, WinText }
    public ColorType colorType;
}

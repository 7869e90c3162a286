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
    private float readyAt;

    // One shot when the gun is ready: the clip gives a round, then the gun waits attackSpeed seconds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack()
    {
        GunAmmo ammo = GetComponentInChildren<GunAmmo>();
        if (Time.time < readyAt || ammo == null || !ammo.Shoot()) return false;
        readyAt = Time.time + attackSpeed;
        return true;
    }
}

[Serializable]
public partial class ProjectilesToSpawn
{
    public GameObject objectToSpawn;
}

public partial class ShootPos : MonoBehaviour { }

public partial class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeAdd;
    public float reloadTimeMultiplier = 1f;
    // the row of ammo blocks: its first child is the block the others are copied from
    public Transform populate;
    public CurveAnimation reloadAnim;
    public Image cooldownRing;
    private int currentAmmo;
    private Image reloadRing;
    private float reloadCounter = -1f;

    // Spacing of the blocks along the row, in canvas units.
    private const float BlockSpacing = 40f;

    public bool Reloading => reloadCounter >= 0f;
    public float ReloadDuration => (reloadTime + reloadTimeAdd) * reloadTimeMultiplier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        currentAmmo = maxAmmo;
        if (reloadAnim != null && reloadRing == null) reloadRing = reloadAnim.GetComponent<Image>();
        Populate();
    }

    // One block a round, laid in a row and coloured like the player.
    private void Populate()
    {
        if (populate == null || populate.childCount == 0) return;
        GameObject first = populate.GetChild(0).gameObject;
        while (populate.childCount < maxAmmo) Instantiate(first, populate, false).name = first.name;
        while (populate.childCount > Mathf.Max(1, maxAmmo)) DestroyImmediate(populate.GetChild(populate.childCount - 1).gameObject);
        Gun gun = GetComponentInParent<Gun>();
        PlayerSkin skin = gun != null && gun.player != null ? PlayerSkinBank.GetPlayerSkinColors(gun.player.playerID) : null;
        int n = populate.childCount;
        for (int i = 0; i < n; i++)
        {
            Transform b = populate.GetChild(i);
            if (b is RectTransform rt) rt.anchoredPosition = new Vector2((i - (n - 1) * 0.5f) * BlockSpacing, 0f);
            Image img = b.GetComponent<Image>();
            if (img != null && skin != null) img.color = skin.color;
        }
        ShowBlocks();
    }

    private void ShowBlocks()
    {
        for (int i = 0; i < populate.childCount; i++) populate.GetChild(i).gameObject.SetActive(i < currentAmmo);
    }

    // A shot takes a round and hides its block; the last one starts the reload.
    public bool Shoot()
    {
        if (Reloading || currentAmmo <= 0) return false;
        currentAmmo--;
        if (populate != null) ShowBlocks();
        if (currentAmmo == 0) ReloadAmmo();
        return true;
    }

    public void ReloadAmmo()
    {
        if (Reloading || currentAmmo >= maxAmmo) return;
        reloadCounter = 0f;
        if (reloadRing != null) reloadRing.fillAmount = 0f;
        if (reloadAnim != null) reloadAnim.PlayIn();
    }

    // The ring fills over the reload time; then the clip is full again and the ring goes out.
    private void Update()
    {
        if (!Reloading) return;
        reloadCounter += Time.deltaTime;
        float t = reloadCounter / Mathf.Max(0.01f, ReloadDuration);
        if (reloadRing != null) reloadRing.fillAmount = t;
        if (t < 1f) return;
        reloadCounter = -1f;
        currentAmmo = maxAmmo;
        if (populate != null) ShowBlocks();
        if (reloadAnim != null) reloadAnim.PlayOut();
    }
}

public enum CurveAnimationUse { In, Out, Active }

// Scales its object in (0 to 1) and out again; after In it stays Active until PlayOut.
public partial class CurveAnimation : MonoBehaviour
{
    public CurveAnimationUse currentState = CurveAnimationUse.Out;
    public bool useTimeScale = true;
    public float duration = 0.15f;
    // names of the sounds the animation starts
    private string[] soundPlay = new string[0];
    private float t;

    public void PlayIn() { currentState = CurveAnimationUse.In; }
    public void PlayOut() { currentState = CurveAnimationUse.Out; }

    private void Update()
    {
        float step = (useTimeScale ? Time.deltaTime : Time.unscaledDeltaTime) / Mathf.Max(0.001f, duration);
        if (currentState == CurveAnimationUse.In)
        {
            t = Mathf.Min(1f, t + step);
            if (t >= 1f) currentState = CurveAnimationUse.Active;
        }
        else if (currentState == CurveAnimationUse.Out) t = Mathf.Max(0f, t - step);
        float s = Mathf.SmoothStep(0f, 1f, t);
        transform.localScale = new Vector3(s, s, 1f);
    }
}

public partial class SetTeamColor : MonoBehaviour
{
    public enum ColorType { Default, Background, Effect, WinText }
    public ColorType colorType;
}

// Another mod's behaviour that turns a gun into a sword; the plug-in matches it by name only.
public partial class SwordNoAmmo_Mono : MonoBehaviour { }

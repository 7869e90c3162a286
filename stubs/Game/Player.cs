// Stand-in for the game's players: Player, CharacterData, PlayerManager, HealthHandler, HealthBar, skins, the player prefab and its hand.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public partial class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (data == null) data = GetComponent<CharacterData>();
        if (PlayerManager.instance != null && !PlayerManager.instance.players.Contains(this)) PlayerManager.instance.players.Add(this);
    }
}

public partial class CharacterData : MonoBehaviour
{
    public PhotonView view;
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
}

public partial class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    private void Awake() { instance = this; }
}

public partial class HealthHandler : MonoBehaviour
{
    public SpriteRenderer hpSprite;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null,
        bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        CharacterData data = GetComponent<CharacterData>();
        if (data == null || data.dead) return;
        data.health -= damage.magnitude;
        if (data.health <= 0f && lethal) { data.health = 0f; data.dead = true; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(float healAmount)
    {
        CharacterData data = GetComponent<CharacterData>();
        if (data != null && !data.dead) data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }
}

public partial class HealthBar : MonoBehaviour
{
    public Image hp;
    public Image white;

    // The fill shows the health at once; the white part behind it follows slowly.
    private void Update()
    {
        CharacterData data = GetComponentInParent<CharacterData>();
        if (data == null || hp == null) return;
        hp.fillAmount = data.health / Mathf.Max(1f, data.maxHealth);
        if (white != null) white.fillAmount = Mathf.MoveTowards(white.fillAmount, hp.fillAmount, Time.deltaTime);
    }
}

public partial class PlayerSkin : MonoBehaviour
{
    public Color color = Color.white;
    public Color backgroundColor = Color.black;
    public Color winText = Color.white;
    public Color particleEffect = Color.white;
}

public partial class PlayerSkinBank : MonoBehaviour
{
    public static PlayerSkinBank instance;
    public PlayerSkin[] skins = new PlayerSkin[0];
    public static PlayerSkin GetPlayerSkinColors(int team) => instance != null && instance.skins.Length > 0 ? instance.skins[team % instance.skins.Length] : null;
    private void Awake() { instance = this; }
}

public partial class PlayerSkinHandler : MonoBehaviour { }

public partial class PlayerAssigner : MonoBehaviour
{
    public static PlayerAssigner instance;
    public GameObject playerPrefab;
    private void Awake() { instance = this; }
}

public partial class GeneralInput : MonoBehaviour
{
    public enum InputType { Keyboard, None }
}

public partial class HandPos : MonoBehaviour { }
public partial class HoldingObject : MonoBehaviour { }
public partial class Holdable : MonoBehaviour { }

public partial class Holding : MonoBehaviour
{
    public Holdable holdable;
    private Vector3 offset;

    // The held gun leaves the player's tree (a scene root of its own) and follows the player.
    private void Start()
    {
        if (holdable == null) return;
        offset = holdable.transform.position - transform.position;
        holdable.transform.SetParent(null, true);
    }

    private void Update() { if (holdable != null) holdable.transform.position = transform.position + offset; }

    private void OnDestroy() { if (holdable != null) Destroy(holdable.gameObject); }
}

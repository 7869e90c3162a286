// Stand-in for the game's round: the player prefab (player, health bar, gun with its ammo canvas), skins, and the players of a round.
using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameWorld
{
    private static readonly Color32[] SkinColors = { new Color32(255, 136, 34, 255), new Color32(51, 136, 255, 255), new Color32(238, 68, 68, 255), new Color32(68, 204, 102, 255) };

    // The one player prefab, made on first use and held by PlayerAssigner as the game's is.
    public static GameObject PlayerPrefab
    {
        get
        {
            if (PlayerAssigner.instance != null && PlayerAssigner.instance.playerPrefab != null) return PlayerAssigner.instance.playerPrefab;
            Boot();
            GameObject managers = PlayerManager.instance.gameObject;
            if (PlayerSkinBank.instance == null)
            {
                PlayerSkinBank bank = managers.AddComponent<PlayerSkinBank>();
                bank.skins = new PlayerSkin[SkinColors.Length];
                for (int i = 0; i < SkinColors.Length; i++)
                {
                    bank.skins[i] = new GameObject("Skin" + i).AddComponent<PlayerSkin>();
                    bank.skins[i].transform.SetParent(managers.transform, false);
                    bank.skins[i].color = SkinColors[i];
                    bank.skins[i].particleEffect = SkinColors[i];
                    bank.skins[i].backgroundColor = Color.Lerp(SkinColors[i], Color.black, 0.6f);
                }
            }
            PlayerAssigner assigner = PlayerAssigner.instance ?? managers.AddComponent<PlayerAssigner>();
            return assigner.playerPrefab = MakePlayerPrefab();
        }
    }

    // A new round of n local players, playerID 0..n-1, each a copy of the prefab with its own gun.
    public static void StartRound(int n)
    {
        PlayerManager pm = PlayerManager.instance;
        foreach (Player old in pm.players) if (old != null) UnityEngine.Object.Destroy(old.gameObject);
        pm.players.Clear();
        for (int i = 0; i < n; i++)
            SpawnPlayer(i, new Vector3((i - (n - 1) * 0.5f) * 8f, 0f, 0f), PhotonNetwork.LocalPlayer.ActorNumber);
    }

    // One character from the player prefab, its view owned by that actor, added to the round.
    private static Player SpawnPlayer(int id, Vector3 position, int owner)
    {
        GameObject go = UnityEngine.Object.Instantiate(PlayerPrefab, position, Quaternion.identity);
        go.name = "Player" + id;
        Player p = go.GetComponent<Player>();
        p.playerID = id;
        p.data.view.OwnerActorNr = owner;
        Gun gun = GunOf(id, p);
        gun.name = "Gun" + id;
        gun.player = p;
        PlayerManager.instance.players.Add(p);
        return p;
    }

    public static Player PlayerOf(int id)
    {
        foreach (Player p in PlayerManager.instance.players) if (p != null && p.playerID == id) return p;
        throw new ArgumentException("No player " + id + " in the round.");
    }

    public static Gun GunOf(int id) => GunOf(id, PlayerOf(id));
    private static Gun GunOf(int id, Player p) => p.GetComponent<Holding>().holdable.GetComponent<Gun>();

    // One shot of player id's gun if it is ready; false while it cools down or reloads.
    public static bool Shoot(int id) => GunOf(id).Attack();

    public static void Reload(int id) => GunOf(id).GetComponentInChildren<GunAmmo>().ReloadAmmo();

    public static void GiveSword(int id) => GunOf(id).gameObject.AddComponent<SwordNoAmmo_Mono>();

    private static GameObject MakePlayerPrefab()
    {
        var root = new GameObject("Player");
        StandIn.MakeAsset(root);
        Player player = root.AddComponent<Player>();
        player.data = root.AddComponent<CharacterData>();
        player.data.view = root.AddComponent<PhotonView>();
        root.AddComponent<HealthHandler>();

        // The health bar: a world-space canvas holding the bar panel (fills inside) and the name.
        var bar = new GameObject("HealthBar").AddComponent<HealthBar>();
        bar.transform.SetParent(root.transform, false);
        bar.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        Canvas barCanvas = Ui("Canvas", bar.transform, new Vector2(240f, 100f), typeof(Canvas)).GetComponent<Canvas>();
        barCanvas.renderMode = RenderMode.WorldSpace;
        barCanvas.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
        Image panel = Ui("Image", barCanvas.transform, new Vector2(200f, 24f), typeof(Image)).GetComponent<Image>();
        panel.color = new Color(0.1f, 0.1f, 0.1f, 0.6f);
        bar.white = Fill("White", panel.transform, Color.white);
        bar.hp = Fill("Health", panel.transform, new Color(0.3f, 0.85f, 0.35f));
        var name = Ui("PlayerName", barCanvas.transform, new Vector2(400f, 40f), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        ((RectTransform)name.transform).anchoredPosition = new Vector2(0f, 35f);
        name.alignment = TextAlignmentOptions.Center;
        name.fontSize = 30f;

        // The gun points along its up axis; its ammo canvas sits beside the barrel, one canvas unit a block's.
        var gunGo = new GameObject("Gun");
        gunGo.transform.SetParent(root.transform, false);
        gunGo.transform.localPosition = new Vector3(0.9f, 0f, 0f);
        gunGo.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
        gunGo.AddComponent<Gun>();
        root.AddComponent<Holding>().holdable = gunGo.AddComponent<Holdable>();
        GameObject ammoGo = Ui("Ammo", gunGo.transform, new Vector2(400f, 200f), typeof(Canvas), typeof(GunAmmo));
        ammoGo.transform.localPosition = new Vector3(-0.41f, 0.4f, 0f);
        ammoGo.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        ammoGo.transform.localScale = new Vector3(0.002f, 0.002f, 0.002f);
        Canvas ammoCanvas = ammoGo.GetComponent<Canvas>();
        ammoCanvas.renderMode = RenderMode.WorldSpace;
        ammoCanvas.worldCamera = MainCam.instance != null ? MainCam.instance.cam : null;
        ammoCanvas.sortingOrder = 10;
        GunAmmo ammo = ammoGo.GetComponent<GunAmmo>();
        ammo.populate = Ui("Populate", ammoGo.transform, new Vector2(400f, 80f)).transform;
        Ui("Block", ammo.populate, new Vector2(24f, 80f), typeof(Image)).GetComponent<Image>().color = SkinColors[0];
        var ringSprite = Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
        ringSprite.name = "Ring";
        Image ring = Ui("ReloadRing", ammoGo.transform, new Vector2(200f, 200f), typeof(Image), typeof(CurveAnimation)).GetComponent<Image>();
        Radial(ring, ringSprite, Color.white);
        ring.transform.localScale = new Vector3(0f, 0f, 1f);
        ammo.reloadAnim = ring.GetComponent<CurveAnimation>();
        ammo.cooldownRing = Radial(Ui("CooldownRing", ammoGo.transform, new Vector2(120f, 120f), typeof(Image)).GetComponent<Image>(), ringSprite, new Color(1f, 1f, 1f, 0.5f));
        AddPrefabParts(root, gunGo);
        return root;
    }

    private static GameObject Ui(string name, Transform parent, Vector2 size, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = size;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    private static Image Fill(string name, Transform panel, Color c)
    {
        Image img = Ui(name, panel, new Vector2(196f, 20f), typeof(Image)).GetComponent<Image>();
        img.type = Image.Type.Filled;
        img.fillMethod = Image.FillMethod.Horizontal;
        img.color = c;
        return img;
    }

    private static Image Radial(Image img, Sprite sprite, Color c)
    {
        img.sprite = sprite;
        img.type = Image.Type.Filled;
        img.fillMethod = Image.FillMethod.Radial360;
        img.fillOrigin = 2;
        img.fillClockwise = false;
        img.raycastTarget = false;
        img.color = c;
        return img;
    }
}

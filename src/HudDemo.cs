/*
 * Runs a small looping HUD scene inside a UI rect: Load measures the game's player prefab once
 * into a cached Parts, Build clears the rect and rebuilds a scaled world of copied body, health
 * bar, gun, ammo canvas, dummy target and bullet templates from those measurements, and Update
 * drives the scene each frame. Update rebuilds whenever the rect's size moves by more than half a
 * unit, fires on a timer until the magazine empties, reloads, and every other empty magazine arms
 * the dummy to fire back. Hits on either side change the health state and spawn floating numbers,
 * and Health, StepShots, StepNumbers, AmmoNumber and Paint then advance the bar, the shots, the
 * numbers, the ammo display and the colours, in that order. Init must be called first, because
 * Update does nothing while the rect or the creator is unset. FollowFace polls the creator's face
 * every 0.2s to restyle the colours and re-equip the avatar.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Customizations;

/// <summary>
/// A looping picture of the player's HUD. The body with its skin, the health bar, the gun, its
/// ammo number and the reload ring are copied from the game's player prefab and driven by this
/// script. The gun fires at a dummy target, and the dummy fires back every other reload.
/// </summary>
internal class HudDemo : MonoBehaviour
{
    /// <summary>
    /// Receives a warning for each piece that fails to build and one info line summing up the
    /// measured parts.
    /// </summary>
    private static readonly BepInEx.Logging.ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Customizations.Demo");

    /// <summary>
    /// Damage of one shot before the gun's multiplier, and the value kept when the gun reports
    /// none; with gun.damage 1.5 a shot deals 82.5.
    /// </summary>
    private const float BaseDamage = 55f;
    /// <summary>
    /// Health is held as a 0..1 fraction, and MaxHp turns amounts into it: a 55-point hit takes hp
    /// from 1 to 0.45.
    /// </summary>
    private const float MaxHp = 100f;
    /// <summary>
    /// From 45 health, five steps of 11 (56, 67, 78, 89, 100) at one per 0.4s bring the player back
    /// to full.
    /// </summary>
    private const float HealStep = 11f;
    private const float HealEvery = 0.4f;

    /// <summary>
    /// Used for the ammo number only when neither the magazine plate, the reload ring nor the
    /// cooldown ring has a coloured tint.
    /// </summary>
    private static readonly Color AmmoFallback = new Color32(0x90, 0x76, 0x43, 0xff);
    private static readonly Color DummyColor = new Color(0.74f, 0.76f, 0.81f, 1f);
    private static readonly Color DummyShot = new Color(0.62f, 0.64f, 0.7f, 1f);

    /// <summary>
    /// Shared by every demo instance; only Load assigns it, so the prefab is measured at most once.
    /// </summary>
    private static Parts parts;

    /// <summary>The body sprite of the game's player prefab.</summary>
    internal static Sprite BodyCircle => Load().bodySprite;

    /// <summary>Gives a body the prefab's body sprite, keeping its drawn size.</summary>
    internal static void UseCircle(SpriteRenderer body)
    {
        // The new sprite's drawn size is matched by scaling with the old sprite's largest extent
        // over the circle's: an old sprite 2 units wide swapped for a 1-unit circle doubles
        // localScale.
        var circle = BodyCircle;
        // Returning when the body already uses the circle makes repeated calls leave the scale
        // alone instead of compounding it.
        if (body == null || circle == null || body.sprite == circle) return;

        if (body.sprite != null)
        {
            var from = Mathf.Max(body.sprite.bounds.size.x, body.sprite.bounds.size.y);
            var to = Mathf.Max(circle.bounds.size.x, circle.bounds.size.y);
            // Either extent near zero would divide by nothing, so the scale is then left as it
            // was.
            if (from > 1e-6f && to > 1e-6f) body.transform.localScale *= from / to;
        }

        body.sprite = circle;
    }

    /// <summary>The prefab's pieces, measured once and cached. Missing pieces keep their defaults.</summary>
    private class Parts
    {
        public GameObject bar;
        public GameObject gun;
        public GameObject ring;
        public TrailRenderer trail;
        public Sprite bodySprite;
        /// <summary>
        /// Body centre relative to the prefab root, already multiplied by Load's factor f, as are
        /// bodySize, barPos, barScale and handPos.
        /// </summary>
        public Vector3 bodyPos;
        public Vector3 barPos;
        public int canvasLayer;
        public int canvasOrder;
        public bool hasCanvasSorting;
        /// <summary>
        /// Scale of the copied health bar in world units.
        /// </summary>
        public Vector3 barScale = Vector3.one * 0.01f;
        public Vector3 handPos = new Vector3(0.9f, 0f, 0f);
        /// <summary>
        /// The default aims the gun sprite's up axis along +x, towards the dummy.
        /// </summary>
        public Quaternion gunRot = Quaternion.LookRotation(Vector3.forward, Vector3.right);
        public Vector3 gunScale = Vector3.one;
        /// <summary>
        /// Muzzle point in the gun's local space; Fire converts it through the gun's transform into
        /// world space.
        /// </summary>
        public Vector3 muzzle = new Vector3(0f, 1f, 0f);
        public float bodySize = 1.24f;
        /// <summary>
        /// Skin width over body size; AddSkin multiplies it back by bodySize to size the skin.
        /// </summary>
        public float skinRatio = 1f;
        /// <summary>
        /// World size of one canvas unit of the game's ammo canvas; MakeAmmo scales the ammo canvas
        /// by it.
        /// </summary>
        public float unit = 0.001842f;
        /// <summary>
        /// Height of one magazine block in canvas units, which sets the ammo text size and the ring
        /// diameter.
        /// </summary>
        public float blockHeight = 80f;
        public Color ammoColor = AmmoFallback;
        public int maxAmmo = 3;
        /// <summary>
        /// Seconds for a full reload; reloadTime and shotEvery are clamped in Load.
        /// </summary>
        public float reloadTime = 1.5f;
        public float shotEvery = 0.3f;
        public float damage = BaseDamage;
        /// <summary>
        /// World units per second; Fire divides the path length by it to get a shot's duration.
        /// </summary>
        public float bulletSpeed = 55f;
    }

    /// <summary>
    /// One flying bullet, moved from `from` to `to` over `dur` seconds; `enemy` marks the dummy's
    /// shot, which damages the player on arrival.
    /// </summary>
    private class Shot
    {
        public Transform t;
        public Vector3 from, to;
        public float time, dur;
        public bool enemy;
    }

    /// <summary>
    /// One floating number: `life` counts down to the fade, and `motion` is its upward speed, which
    /// decays each frame.
    /// </summary>
    private class Num
    {
        public RectTransform t;
        public TextMeshProUGUI tm;
        public float life;
        public float motion;
    }

    private CharacterCreator creator;
    private Transform preview;
    /// <summary>
    /// targetX is the dummy's x in world units, set by each Build from the rect's width.
    /// </summary>
    private float scaleM = 1f, targetX = 8f;

    private RectTransform rt, world;
    private RectTransform numbersRoot;
    /// <summary>
    /// Rect size at the last build; Update rebuilds when the live size differs by more than 0.5.
    /// </summary>
    private float builtW, builtH;

    /// <summary>
    /// Inactive holder: copies and bullet templates are made under it so they stay inactive until
    /// moved into the world.
    /// </summary>
    private Transform staging;
    // The plain trail material, made once and shared by the bullets of every rebuild.
    private Material plainTrail;
    /// <summary>
    /// Null when the skin lookup throws; skinColor then keeps its previous value.
    /// </summary>
    private PlayerSkin skin;
    private SpriteRenderer body;
    private Transform bodyT;
    /// <summary>
    /// Kept so BlinkSkin can recolour the live particles on a hit.
    /// </summary>
    private ParticleSystem[] skinParts;
    private Color skinColor = new Color(1f, 0.55f, 0.15f);

    private CharacterCreatorItemEquipper avatarEq;
    /// <summary>
    /// Signature of the face last equipped on the avatar; FollowFace equips again only when it
    /// changes.
    /// </summary>
    private string avatarShows;

    // Gun and reload indicator.
    private Transform gunT;
    /// <summary>
    /// The hand position the gun rests at; kick slides the gun back from here.
    /// </summary>
    private Vector3 gunRest;
    /// <summary>
    /// Set to 1 on each shot and decayed in Update; the gun sits 0.12 units back at full kick.
    /// </summary>
    private float kick;
    /// <summary>
    /// reloadCounter counts down from the reload time; shotTimer counts down to the next shot.
    /// </summary>
    private float reloadCounter, shotTimer;
    private int ammo;
    /// <summary>
    /// Number of times the magazine has emptied; its parity decides whether the dummy fires back.
    /// </summary>
    private int emptyCount;
    private bool reloading;
    /// <summary>
    /// punch is extra scale on the ammo number; colorT runs 0..1 towards the empty look.
    /// </summary>
    private float punch, colorT;

    private GameObject bulletTemplate, enemyTemplate;
    private readonly List<Shot> shots = new List<Shot>();
    private readonly List<Num> nums = new List<Num>();

    // Game HUD parts (recreated instances)
    private Image barFill, barWhite;
    private readonly List<Image> barBacks = new List<Image>();
    private readonly List<Color> backDefs = new List<Color>();
    /// <summary>
    /// Fallback bar colours, replaced in MakeBar by the copied bar's own fill colours.
    /// </summary>
    private Color fillDef = new Color32(0x54, 0x82, 0x42, 0xff), whiteDef = new Color32(0xc8, 0x28, 0x28, 0xff);
    private TextMeshProUGUI healthText;

    // The ammo number and the reload ring.
    private RectTransform ammoRoot, textRt, ringRt, gameRingRt;
    private TextMeshProUGUI ammoText;
    private Image ring, gameRing;
    private CurveAnimation ringAnim;
    /// <summary>
    /// shown is the number displayed, which may lag ammo while counting; lastHealth starts at -1 so
    /// the first Paint writes the health text.
    /// </summary>
    private int shown, lastHealth = -1;
    /// <summary>
    /// tickTimer stores time towards the next count step; maxPop is the largest ring scale seen;
    /// outTimer keeps the ring up 0.4s after its In state ends.
    /// </summary>
    private float tickTimer, maxPop, outTimer;

    // Enemy
    private SpriteRenderer target;
    /// <summary>
    /// Dummy centre in world units; set even when no sprite exists, so shots still aim at it.
    /// </summary>
    private Vector3 targetCentre;
    /// <summary>
    /// Countdown to the dummy's shot; any negative value means none is pending.
    /// </summary>
    private float enemyIn = -1f;

    // Health
    private float hp = 1f, hpCur = 1f, whiteCur = 1f, whiteTarg = 1f, hpVel, whiteVel;
    /// <summary>
    /// sinceDamage starts high so the white fill follows hp at once; healIn below zero means no
    /// heal is pending; skinBlinkCounter starts at 1 so the first hit may flash.
    /// </summary>
    private float sinceDamage = 10f, healIn = -1f, blinkTarget, blinkMe, skinBlinkCounter = 1f;

    /// <summary>
    /// Unscaled time of the next FollowFace poll.
    /// </summary>
    private float nextCheck;

    /// <summary>The equipped face's colour key, to notice when its style changes.</summary>
    private string styleKey;

    /// <summary>The look resolved from the equipped face's colours.</summary>
    private HudStyle style = HudStyle.Defaults;

    /// <summary>
    /// The result is cached even when the prefab is missing or measuring throws, so later calls
    /// never measure again and keep whatever was set before the failure.
    /// </summary>
    private static Parts Load()
    {
        if (parts != null) return parts;

        var p = new Parts();
        try
        {
            var prefab = PlayerAssigner.instance != null ? PlayerAssigner.instance.playerPrefab : null;
            if (prefab == null)
            {
                Log.LogWarning("No player prefab found; the demo uses stand-ins.");
                return parts = p;
            }

            var root = prefab.transform;
            var origin = root.position;
            // Converts the prefab's world units into the demo's: it divides out the root's x scale
            // and multiplies by 1.2 × 1.2^0.2, about 1.2445 for a root of scale 1.
            var f = 1.2f * Mathf.Pow(1.2f, 0.2f) / Mathf.Max(0.0001f, Mathf.Abs(root.localScale.x));

            var hh = prefab.GetComponent<HealthHandler>();
            var hpSprite = hh != null ? hh.hpSprite : null;
            if (hpSprite != null && hpSprite.sprite != null)
            {
                p.bodySprite = hpSprite.sprite;
                var s = hpSprite.transform.lossyScale;
                // Largest drawn extent of the health sprite: a 1×1 sprite at lossy scale 1 gives a
                // bodySize of about 1.24.
                p.bodySize = Mathf.Max(hpSprite.sprite.bounds.size.x * Mathf.Abs(s.x), hpSprite.sprite.bounds.size.y * Mathf.Abs(s.y)) * f;
                // Sprite bounds centre taken into world space, then made relative to the root's
                // position.
                p.bodyPos = (hpSprite.transform.TransformPoint(hpSprite.sprite.bounds.center) - origin) * f;
            }

            var skinHandler = prefab.GetComponentInChildren<PlayerSkinHandler>(true);
            // The bodySize guard keeps this division away from zero.
            if (skinHandler != null && p.bodySize > 0.0001f)
                p.skinRatio = Mathf.Abs(skinHandler.transform.lossyScale.x) * f / p.bodySize;

            var hb = prefab.GetComponentInChildren<HealthBar>(true);
            if (hb != null)
            {
                p.bar = hb.gameObject;
                p.barPos = (hb.transform.position - origin) * f;
                var v = hb.transform.lossyScale;
                // Absolute values keep a mirrored prefab bar from drawing flipped.
                p.barScale = new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)) * f;
            }

            var hand = prefab.GetComponentInChildren<HandPos>(true);
            if (hand != null)
            {
                var holder = prefab.GetComponentInChildren<HoldingObject>(true);
                var ht = holder != null ? holder.transform : root;
                // This rotation turns +z onto +x, so the holder's forward offsets become
                // screen-right offsets.
                var turn = Quaternion.LookRotation(Vector3.right);
                // Hand position in the holder's local axes, scaled back to world size without the
                // holder's rotation.
                var local = Vector3.Scale(ht.InverseTransformPoint(hand.transform.position), ht.lossyScale);
                p.handPos = (ht.position - origin) * f + turn * local * f;
                // The demo is flat, so depth is dropped.
                p.handPos.z = 0f;
                var dir = turn * ht.InverseTransformDirection(hand.transform.forward);
                dir.z = 0f;
                // A near-zero direction would give no rotation, so the default gunRot is then
                // kept.
                if (dir.sqrMagnitude > 0.0001f) p.gunRot = Quaternion.LookRotation(Vector3.forward, dir.normalized);
            }

            var holding = prefab.GetComponent<Holding>();
            var gunObject = holding != null && holding.holdable != null ? holding.holdable.gameObject : null;
            if (gunObject != null)
            {
                p.gun = gunObject;
                p.gunScale = gunObject.transform.localScale;
                var shootPos = gunObject.GetComponentInChildren<ShootPos>(true);
                if (shootPos != null) p.muzzle = gunObject.transform.InverseTransformPoint(shootPos.transform.position);

                var gun = gunObject.GetComponent<Gun>();
                if (gun != null)
                {
                    // attackSpeed is used as seconds between shots, held between 0.12 and 1.2.
                    p.shotEvery = Mathf.Clamp(gun.attackSpeed, 0.12f, 1.2f);
                    if (gun.damage > 0f) p.damage = BaseDamage * gun.damage;
                    // A projectileSpeed of 2 gives 110 units per second; the multiplier is held
                    // between 0.4 and 3.
                    if (gun.projectileSpeed > 0f) p.bulletSpeed = 55f * Mathf.Clamp(gun.projectileSpeed, 0.4f, 3f);
                    var projectile = gun.projectiles != null && gun.projectiles.Length != 0 && gun.projectiles[0] != null ? gun.projectiles[0].objectToSpawn : null;
                    // Only the first projectile's trail is taken, and it is reused by both bullet
                    // templates.
                    if (projectile != null) p.trail = projectile.GetComponentInChildren<TrailRenderer>(true);
                }

                var ga = gunObject.GetComponentInChildren<GunAmmo>(true);
                if (ga != null)
                {
                    p.maxAmmo = Mathf.Clamp(ga.maxAmmo, 1, 30);
                    // With reloadTime 1.5, reloadTimeAdd 0 and multiplier 1 this is 1.5s, held
                    // between 0.3 and 6.
                    p.reloadTime = Mathf.Clamp((ga.reloadTime + ga.reloadTimeAdd) * ga.reloadTimeMultiplier, 0.3f, 6f);
                    if (ga.reloadAnim != null) p.ring = ga.reloadAnim.gameObject;
                    if (ga.populate != null)
                    {
                        var pop = ga.populate.transform;
                        // The first child's height counts as one block only when it is above 1, so
                        // an unlaid-out child keeps the default 80.
                        if (pop.childCount > 0 && pop.GetChild(0) is RectTransform block && block.rect.height > 1f)
                            p.blockHeight = block.rect.height;

                        var canvas = pop.GetComponentInParent<Canvas>();
                        if (canvas != null)
                        {
                            var cs = canvas.transform.lossyScale;
                            // The larger axis of the canvas's world scale gives world units per
                            // canvas unit.
                            var u = Mathf.Max(Mathf.Abs(cs.x), Mathf.Abs(cs.y));
                            if (u > 1e-6f) p.unit = u;
                            p.canvasLayer = canvas.sortingLayerID;
                            p.canvasOrder = canvas.sortingOrder;
                            p.hasCanvasSorting = true;
                        }

                        // The ammo colour: the magazine plate's, else the reload ring's, else the cooldown ring's.
                        Image plate = null;
                        // Stops at the first child that holds any Image.
                        for (var i = 0; i < pop.childCount && plate == null; i++)
                            plate = pop.GetChild(i).GetComponentInChildren<Image>(true);
                        var ringImage = ga.reloadAnim != null ? ga.reloadAnim.GetComponent<Image>() : null;
                        // Each candidate must pass Colored, so grey, dark or near-transparent
                        // tints fall through to the next one.
                        if (plate != null && Colored(plate.color)) p.ammoColor = Opaque(plate.color);
                        else if (ringImage != null && Colored(ringImage.color)) p.ammoColor = Opaque(ringImage.color);
                        else if (ga.cooldownRing != null && Colored(ga.cooldownRing.color)) p.ammoColor = Opaque(ga.cooldownRing.color);
                    }
                }
            }

            Log.LogInfo($"Demo parts: body {p.bodySize:F2} at {p.bodyPos}, bar {p.bar != null} at {p.barPos}, gun {p.gun != null} at {p.handPos}, "
                + $"ring {p.ring != null}, trail {p.trail != null}, clip {p.maxAmmo}, reload {p.reloadTime:F2}s, shot every {p.shotEvery:F2}s, damage {p.damage:F0}");
        }
        catch (Exception e) { Log.LogWarning("Demo parts: " + e); }
        return parts = p;
    }

    private static bool Colored(Color c)
    {
        // Passes only tints with saturation and value above 0.2 and alpha above 0.05: white fails
        // on saturation, and (0, 0.15, 0) fails on value.
        Color.RGBToHSV(c, out var h, out var s, out var v);
        return s > 0.2f && v > 0.2f && c.a > 0.05f;
    }

    private static Color Opaque(Color c)
    {
        // Color is a struct, so this changes only the local copy and the caller's colour stays as
        // it was.
        c.a = 1f;
        return c;
    }

    /// <summary>
    /// Must run before the first Update; the cast throws if this component does not sit on a
    /// RectTransform.
    /// </summary>
    internal void Init(CharacterCreator c, Transform bigPreview, float faceScaleM)
    {
        creator = c; preview = bigPreview; scaleM = faceScaleM;
        rt = (RectTransform)transform;
    }

    /// <summary>(Re)build the little versions at the current size.</summary>
    private void Build()
    {
        // Recording the size first is what lets Update tell when the next rebuild is due.
        var r = rt.rect;
        builtW = r.width; builtH = r.height;

        // Every child but those named "Edge" goes, including the previous Staging and World;
        // Destroy is deferred, so the old objects last until the end of the frame.
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            var ch = transform.GetChild(i);
            if (ch.name != "Edge") UnityEngine.Object.Destroy(ch.gameObject);
        }
        // Clearing all references keeps Update and the Step methods from touching objects of the
        // previous build.
        shots.Clear(); nums.Clear(); barBacks.Clear(); backDefs.Clear();
        body = null; bodyT = null; skinParts = null; avatarEq = null; avatarShows = null; gunT = null;
        barFill = barWhite = null; healthText = null; lastHealth = -1;
        ammoRoot = null; ammoText = null; ring = gameRing = null; ringAnim = null;
        target = null; bulletTemplate = enemyTemplate = null;

        var P = Load();
        // A negative playerID is read as 0; if the lookup throws, skin is null and skinColor keeps
        // its last value.
        try { skin = PlayerSkinBank.GetPlayerSkinColors(Mathf.Max(0, creator.playerID)); }
        catch { skin = null; }
        if (skin != null) skinColor = Opaque(skin.color);

        var s = new GameObject("Staging");
        s.layer = gameObject.layer;
        // Deactivated before parenting, so no copy placed under it is ever active inside the rect.
        s.SetActive(false);
        staging = s.transform;
        staging.SetParent(transform, false);

        // Fit the body's feet to the health bar's top into the height, the target to the right.
        var halfBody = P.bodySize * 0.5f;
        // Lowest point of the body, with 0.25 units of margin below the feet.
        var feet = P.bodyPos.y - halfBody - 0.25f;
        // The view reaches at least 3.3 units up, or 1.1 above the bar when that is higher.
        var top = Mathf.Max(3.3f, P.barPos.y + 1.1f);
        // Pixels per world unit, leaving 16 pixels of margin: builtH 200, feet -0.87 and top 3.3
        // give 184 / 4.17 ≈ 44.1.
        var unit = (builtH - 16f) / Mathf.Max(1f, top - feet);
        // Half the visible width in world units, but at least 4 units right of the hand and at
        // most 60; a 400-wide rect at 44.1 px per unit gives about 4.5.
        targetX = Mathf.Clamp(builtW / unit * 0.5f, P.handPos.x + 4f, 60f);
        // The half-body terms cancel, so this is the midpoint between the body's x and the dummy's
        // x, which is centred in the rect.
        var centerX = (P.bodyPos.x - halfBody + targetX + halfBody) * 0.5f;

        world = NewRect("World", transform);
        world.localScale = new Vector3(unit, unit, unit);
        // Puts centerX at the rect's middle and the feet 8 pixels above its bottom edge.
        world.anchoredPosition = new Vector2(-centerX * unit, -builtH * 0.5f + 8f - feet * unit);

        // A piece that fails is left out without stopping the rest.
        Try(() => MakePlayer(P), "player");
        Try(() => MakeBar(P), "health bar");
        Try(() => MakeGun(P), "gun");
        Try(() => MakeAmmo(P), "ammo number");
        Try(() => MakeTarget(P), "target");
        Try(() => MakeBullets(P), "bullets");

        // One canvas over the numbers: they render above the body, the gun and the shots.
        numbersRoot = NewRect("Numbers", world);
        var overlay = numbersRoot.gameObject.AddComponent<Canvas>();
        overlay.overrideSorting = true;
        overlay.sortingLayerID = SortingLayer.NameToID("Default");
        overlay.sortingOrder = 30;

        // Each rebuild restarts the loop: a full magazine, the first shot after 0.6s, full health
        // and nothing pending.
        ammo = shown = P.maxAmmo;
        shotTimer = 0.6f;
        reloading = false; reloadCounter = 0f;
        punch = 0f; colorT = 0f; tickTimer = 0f; maxPop = 0f; outTimer = 0f;
        emptyCount = 0;
        enemyIn = -1f;
        kick = 0f;
        hp = hpCur = whiteCur = whiteTarg = 1f; hpVel = whiteVel = 0f;
        sinceDamage = 10f; healIn = -1f;

        // Writes the full count at once instead of counting up to it.
        SetAmmoText();
    }

    /// <summary>
    /// Logs the failure and returns, so the caller goes on to the next piece.
    /// </summary>
    private static void Try(Action a, string what)
    {
        try { a(); } catch (Exception e) { Log.LogWarning($"Demo {what}: {e}"); }
    }

    private RectTransform NewRect(string name, Transform parent)
    {
        // Centred pivot and anchors with zero size, so children placed by localPosition measure
        // from the centre.
        var o = new GameObject(name, typeof(RectTransform)) { layer = gameObject.layer };
        var r = (RectTransform)o.transform;
        r.SetParent(parent, false);
        r.pivot = r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
        r.sizeDelta = Vector2.zero;
        return r;
    }

    /// <summary>A copy of the creator's big preview, stripped of its scripts and placed on the body.</summary>
    private void MakePlayer(Parts P)
    {
        // Without a preview there is no body; the target and bullets then rely only on the
        // prefab's sprite.
        if (preview == null) return;

        var inst = UnityEngine.Object.Instantiate(preview.gameObject, staging, false);
        inst.name = "Player";
        Visuals.Strip(inst, null);
        Visuals.SetLayer(inst, gameObject.layer);

        var t = inst.transform;
        // Items under PutItemsUnderHere are destroyed immediately, so the equipper added below
        // starts from an empty item parent.
        var item = t.Find("PutItemsUnderHere");
        if (item != null)
            for (var i = item.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(item.GetChild(i).gameObject);

        bodyT = t.Find("Face");
        body = bodyT == null ? null : bodyT.GetComponent<SpriteRenderer>();
        if (body != null)
        {
            // Swaps the Face's sprite for the prefab's body sprite while keeping its drawn size.
            UseCircle(body);
            body.color = skinColor;
            body.enabled = true;
        }
        t.SetParent(world, false);
        t.localRotation = Quaternion.identity;

        // Scale so the Face is as big as the prefab's body, then put it where the body is.
        var bodyScale = 1f;
        // bodyScale is the prefab's bodySize over the Face's drawn span: a 2-unit sprite at local
        // scale 0.5 spans 1, so with bodySize 1.24 the copy is scaled by 1.24.
        if (body != null && body.sprite != null)
        {
            var s = bodyT.localScale;
            var span = Mathf.Max(body.sprite.bounds.size.x * Mathf.Abs(s.x), body.sprite.bounds.size.y * Mathf.Abs(s.y));
            if (span > 1e-5f) bodyScale = P.bodySize / span;
        }
        t.localScale = new Vector3(bodyScale, bodyScale, bodyScale);
        // Offsets the copy's root so the Face, not the root, lands on bodyPos.
        var local = bodyT == null ? Vector3.zero : bodyT.localPosition * bodyScale;
        t.localPosition = new Vector3(P.bodyPos.x - local.x, P.bodyPos.y - local.y, 0f);

        // FollowFace equips faces through this equipper; items go under PutItemsUnderHere, or
        // under the copy's root when that child is missing.
        avatarEq = inst.AddComponent<CharacterCreatorItemEquipper>();
        avatarEq.itemParent = item != null ? item.gameObject : inst;
        avatarEq.scaleM = scaleM;

        if (body != null) Try(() => AddSkin(P), "skin");
    }

    /// <summary>The player's skin particles, masked to the body and scaled like the game's.</summary>
    private void AddSkin(Parts P)
    {
        // The particles need the body's sprite for their mask, so nothing is added without one.
        if (skin == null || body == null || body.sprite == null) return;

        var go = UnityEngine.Object.Instantiate(skin.gameObject, staging, false);
        go.name = "Skin";
        Visuals.Strip(go, null);
        Visuals.SetLayer(go, gameObject.layer);

        var parts = go.GetComponentsInChildren<ParticleSystem>(true);
        // A skin with no particle systems is discarded at once.
        if (parts.Length == 0) { UnityEngine.Object.Destroy(go); return; }

        var bodyLayer = body.sortingLayerID;
        var bodyOrder = body.sortingOrder;
        foreach (var particles in parts)
        {
            var main = particles.main;
            // Unscaled time keeps the particles moving when Time.timeScale is 0.
            main.useUnscaledTime = true;
            // Hierarchy scaling makes the particles follow the world's scale down to the rect.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var r = particles.GetComponent<ParticleSystemRenderer>();
            if (r != null)
            {
                r.sortingLayerID = bodyLayer;
                // One order above the body, and drawn only inside the mask.
                r.sortingOrder = bodyOrder + 1;
                r.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            }
        }
        // The mask's custom range spans just the body's order and the one above, so it clips the
        // skin particles and leaves other renderers alone.
        var mask = bodyT.GetComponent<SpriteMask>();
        if (mask == null) mask = bodyT.gameObject.AddComponent<SpriteMask>();
        mask.sprite = body.sprite;
        mask.isCustomRangeActive = true;
        mask.frontSortingLayerID = bodyLayer;
        mask.frontSortingOrder = bodyOrder + 1;
        mask.backSortingLayerID = bodyLayer;
        mask.backSortingOrder = bodyOrder;

        var st = go.transform;
        var scale = st.localScale;
        st.SetParent(bodyT, false);
        st.localPosition = Vector3.zero;
        st.localRotation = Quaternion.identity;
        // From local scales: while the card pops in its scale is 0, and lossy scales divide to nothing.
        var playerScale = Mathf.Abs(bodyT.localScale.x * bodyT.parent.localScale.x);
        var skinSize = P.skinRatio * P.bodySize;
        // Sizes the skin to skinRatio × bodySize in World units: a skin of 1.24 under a player
        // scale of 0.6 gets about 2.07 times its own local scale.
        st.localScale = scale * (skinSize / Mathf.Max(1e-6f, playerScale));

        // Clear and Play restart the particles under their new parent and scale.
        foreach (var particles in parts) { particles.Clear(true); particles.Play(true); }
        skinParts = parts;
    }

    /// <summary>A copy of the game's health bar, with its nameplate and optional health numbers.</summary>
    private void MakeBar(Parts P)
    {
        // Without a measured prefab bar, the bar, its backing colours and the health text are all
        // left out.
        if (P.bar == null) return;

        var inst = UnityEngine.Object.Instantiate(P.bar, staging, false);
        inst.name = "Health bar";
        var hb = inst.GetComponent<HealthBar>();
        // The hp and white images are the two fills that Health drives each frame.
        barFill = hb == null ? null : hb.hp;
        barWhite = hb == null ? null : hb.white;
        // Every image outside the two fills is the bar's backing.
        foreach (var img in inst.GetComponentsInChildren<Image>(true))
        {
            if (img == barFill || img == barWhite) continue;
            if (barFill != null && img.transform.IsChildOf(barFill.transform)) continue;
            if (barWhite != null && img.transform.IsChildOf(barWhite.transform)) continue;
            barBacks.Add(img);
            backDefs.Add(img.color);
        }
        // The default fill colours are read before the copy is stripped and moved.
        if (barFill != null) fillDef = barFill.color;
        if (barWhite != null) whiteDef = barWhite.color;
        Visuals.Strip(inst, null);
        Visuals.SetLayer(inst, gameObject.layer);

        var t = inst.transform;
        t.SetParent(world, false);
        t.localRotation = Quaternion.identity;
        t.localPosition = P.barPos;
        // The measured bar scale is multiplied by the factor from Mods.JeusticeBarScale.
        t.localScale = P.barScale * Mods.JeusticeBarScale();
        foreach (var tr in inst.GetComponentsInChildren<Transform>(true))
        {
            if (tr.name != "PlayerName") continue;

            // The name shows unless TooMuchHud turns it off, and it is hidden whenever the
            // nickname is empty.
            var shown = Mods.TooMuchHud ? Mods.TmhBool("ShowPlayerName", true) : true;
            var name = PhotonNetwork.NickName;
            if (string.IsNullOrEmpty(name)) shown = false;
            tr.gameObject.SetActive(shown);
            if (!shown) continue;

            var tmp = tr.GetComponent<TMP_Text>();
            if (tmp != null) tmp.text = name;
            // Under TooMuchHud the height is 35 plus the configured value, -5 with the default
            // -40.
            if (Mods.TooMuchHud) tr.localPosition = new Vector3(tr.localPosition.x, 35f + Mods.TmhFloat("PlayerNameHeight", -40f), tr.localPosition.z);
        }

        var canvas = inst.GetComponentInChildren<Canvas>(true);
        if (canvas != null)
        {
            // Override sorting lets the bar's canvas keep its own sort order instead of the
            // parent's.
            canvas.overrideSorting = true;
        }

        if (canvas != null && Mods.TooMuchHud)
        {
            var panel = canvas.transform.Find("Image");
            if (panel != null)
            {
                // The panel's height comes from the TooMuchHud setting, 50 by default.
                var shown = Mods.TmhBool("ShowHealthBar", true);
                panel.gameObject.SetActive(shown);
                if (shown) panel.localPosition = new Vector3(panel.localPosition.x, Mods.TmhFloat("HealthBarHeight", 50f), panel.localPosition.z);
            }

            if (Mods.TmhBool("ShowHealthNumbers", true))
            {
                // Health text under the bar's canvas; Paint writes it only when the rounded health
                // changes.
                var go = new GameObject("StatusHealthText", typeof(RectTransform));
                go.layer = gameObject.layer;
                var rt = (RectTransform)go.transform;
                rt.SetParent(canvas.transform, false);
                healthText = go.AddComponent<TextMeshProUGUI>();
                healthText.enableWordWrapping = false;
                healthText.overflowMode = TextOverflowModes.Overflow;
                healthText.alignment = TextAlignmentOptions.Bottom;
                healthText.fontStyle = FontStyles.Bold;
                healthText.raycastTarget = false;
                // A bottom-centre pivot makes taller text grow upwards from its height.
                rt.pivot = new Vector2(0.5f, 0f);
                rt.sizeDelta = new Vector2(1000f, 100f);
                rt.localScale = Vector3.one;
                rt.localPosition = new Vector3(0f, Mods.TmhFloat("HealthTextHeight", 55f), 0f);
                // The configured size is multiplied by 10, so the default 17 becomes 170.
                healthText.fontSize = Mods.TmhFloat("HealthTextSize", 17f) * 10f;
            }
        }
        // Starts both fills full to match hp and whiteCur at 1.
        if (barFill != null) barFill.fillAmount = 1f;
        if (barWhite != null) barWhite.fillAmount = 1f;
    }

    /// <summary>A copy of the game's gun without its ammo display, coloured like the player.</summary>
    private void MakeGun(Parts P)
    {
        // With no gun, Update still fires from the hand position plus 0.6 units.
        if (P.gun == null) return;

        var inst = UnityEngine.Object.Instantiate(P.gun, staging, false);
        inst.name = "Gun";
        var ga = inst.GetComponentInChildren<GunAmmo>(true);
        if (ga != null)
        {
            // The ammo display pieces are destroyed immediately, so they are gone before colour
            // jobs are collected and MakeAmmo draws its own.
            if (ga.populate != null) UnityEngine.Object.DestroyImmediate(ga.populate.gameObject);
            if (ga.reloadAnim != null) UnityEngine.Object.DestroyImmediate(ga.reloadAnim.gameObject);
            if (ga.cooldownRing != null) UnityEngine.Object.DestroyImmediate(ga.cooldownRing.gameObject);
        }
        // Colour jobs are collected before Strip and applied after placing, using the player's
        // skin.
        var colorJobs = Visuals.TeamColorJobs(inst);
        Visuals.Strip(inst, null);
        Visuals.SetLayer(inst, gameObject.layer);

        var t = inst.transform;
        t.SetParent(world, false);
        t.localScale = P.gunScale;
        t.localRotation = P.gunRot;
        // The gun returns to gunRest once the kick decays.
        gunRest = P.handPos;
        t.localPosition = gunRest;
        Visuals.ApplyTeamColors(colorJobs, skin);
        Visuals.DrawAbove(inst, 3);
        gunT = t;
    }

    /// <summary>The ammo number and the reload ring, at the scale of the game's ammo canvas.</summary>
    private void MakeAmmo(Parts P)
    {
        ammoRoot = NewRect("AmmoNumber", world);
        // Its own canvas sorts one above the game's ammo canvas, or at order 4 on Default when
        // none was measured.
        var canvas = ammoRoot.gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingLayerID = P.hasCanvasSorting ? P.canvasLayer : SortingLayer.NameToID("Default");
        canvas.sortingOrder = (P.hasCanvasSorting ? P.canvasOrder : 3) + 1;
        // Eight blocks wide and three tall: 640 by 240 canvas units with the default 80.
        ammoRoot.sizeDelta = new Vector2(P.blockHeight * 8f, P.blockHeight * 3f);
        // P.unit scales canvas units into World units, as in the game's ammo canvas.
        ammoRoot.localScale = new Vector3(P.unit, P.unit, P.unit);

        if (P.ring != null)
        {
            var gameRingGo = UnityEngine.Object.Instantiate(P.ring, staging, false);
            gameRingGo.name = "GameRing";
            Visuals.Strip(gameRingGo, c => c is CurveAnimation);
            Visuals.SetLayer(gameRingGo, gameObject.layer);
            // The ring's CurveAnimation is read right after Strip, and AmmoNumber drives the ring
            // through it.
            ringAnim = gameRingGo.GetComponent<CurveAnimation>();
            // Not following the time scale lets the ring animate when the game is paused.
            if (ringAnim != null) { ringAnim.useTimeScale = false; Visuals.Silence(ringAnim); }
            gameRing = gameRingGo.GetComponent<Image>();
            gameRingRt = gameRingGo.transform as RectTransform;
            gameRingGo.transform.SetParent(ammoRoot, false);
            if (gameRing != null)
            {
                // The game's ring stays hidden; each frame its fill and scale are copied onto the
                // visible ring below.
                gameRing.enabled = false;
                // The visible ring is a separate image that follows the game's ring.
                var ringGo = new GameObject("ReloadRing", typeof(RectTransform));
                ringGo.layer = gameObject.layer;
                ringRt = (RectTransform)ringGo.transform;
                ringRt.SetParent(ammoRoot, false);
                ringRt.pivot = ringRt.anchorMin = ringRt.anchorMax = new Vector2(0.5f, 0.5f);
                ringRt.anchoredPosition = Vector2.zero;
                ring = ringGo.AddComponent<Image>();
                ring.raycastTarget = false;
                ring.sprite = gameRing.sprite;
                ring.type = gameRing.type;
                ring.fillMethod = gameRing.fillMethod;
                ring.fillOrigin = gameRing.fillOrigin;
                ring.fillClockwise = gameRing.fillClockwise;
                ring.preserveAspect = true;
                // The visible ring starts hidden until AmmoNumber shows it during a reload.
                ring.enabled = false;
            }
        }

        var textGo = new GameObject("Text", typeof(RectTransform));
        textGo.layer = gameObject.layer;
        textRt = (RectTransform)textGo.transform;
        textRt.SetParent(ammoRoot, false);
        textRt.pivot = textRt.anchorMin = textRt.anchorMax = new Vector2(0.5f, 0.5f);
        textRt.anchoredPosition = Vector2.zero;
        textRt.sizeDelta = new Vector2(P.blockHeight * 8f, P.blockHeight * 3f);
        ammoText = textGo.AddComponent<TextMeshProUGUI>();
        ammoText.alignment = TextAlignmentOptions.Center;
        ammoText.enableWordWrapping = false;
        ammoText.overflowMode = TextOverflowModes.Overflow;
        ammoText.raycastTarget = false;
        ammoText.fontStyle = FontStyles.Bold;
        ammoText.outlineWidth = 0.2f;
        ammoText.outlineColor = new Color32(0, 0, 0, 200);
        // Two blocks high times the configured size: 160 with the defaults; AmmoNumber reapplies
        // it each frame.
        ammoText.fontSize = P.blockHeight * 2f * CustomizationsPlugin.FontSize.Value;
    }

    /// <summary>The dummy being shot: the body's sprite, as big as the body, in a neutral colour.</summary>
    private void MakeTarget(Parts P)
    {
        // Falls back to the body's sprite when the prefab gave none.
        var sprite = P.bodySprite != null ? P.bodySprite : (body != null ? body.sprite : null);
        // Set before the early return, so shots aim here even when no dummy is drawn.
        targetCentre = new Vector3(targetX, P.bodyPos.y, 0f);
        if (sprite == null) return;

        var go = new GameObject("Target");
        go.layer = gameObject.layer;
        var t = go.transform;
        t.SetParent(world, false);
        target = go.AddComponent<SpriteRenderer>();
        target.sprite = sprite;
        target.color = DummyColor;
        target.sortingLayerID = SortingLayer.NameToID("Default");
        target.sortingOrder = 1;

        var unit = Mathf.Max(sprite.bounds.size.x, sprite.bounds.size.y);
        // Scaled so the dummy's largest extent equals the body's size.
        var f = P.bodySize / Mathf.Max(1e-5f, unit);
        t.localScale = new Vector3(f, f, f);
        t.localPosition = targetCentre;
    }

    /// <summary>Bullet templates for the player and the dummy, with the gun's own trail when it has one.</summary>
    private void MakeBullets(Parts P)
    {
        // Both templates stay under the inactive staging holder, and Fire clones them into World.
        bulletTemplate = Bullet(P, skinColor, "Bullet");
        enemyTemplate = Bullet(P, DummyShot, "Enemy bullet");
    }

    private GameObject Bullet(Parts P, Color color, string name)
    {
        var go = new GameObject(name);
        go.layer = gameObject.layer;
        go.transform.SetParent(staging, false);
        var spriteSource = P.bodySprite != null ? P.bodySprite : (body != null ? body.sprite : null);
        if (spriteSource != null)
        {
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteSource;
            sr.color = color;
            sr.sortingLayerID = SortingLayer.NameToID("Default");
            sr.sortingOrder = 5;

            var unit = Mathf.Max(spriteSource.bounds.size.x, spriteSource.bounds.size.y);
            // Each bullet is 0.17 World units across, whatever its sprite's size.
            var f = 0.17f / Mathf.Max(1e-5f, unit);
            go.transform.localScale = new Vector3(f, f, f);
        }

        var tr = go.AddComponent<TrailRenderer>();
        // Made once per demo, so later rebuilds reuse it instead of making a new material.
        if (plainTrail == null) plainTrail = new Material(Shader.Find("Sprites/Default"));
        var src = P.trail;
        if (src != null)
        {
            // The gun's trail time is held between 0.03 and 0.4 seconds.
            tr.time = Mathf.Clamp(src.time, 0.03f, 0.4f);
            tr.widthCurve = src.widthCurve;
            tr.widthMultiplier = src.widthMultiplier;
            tr.sharedMaterial = src.sharedMaterial;
            tr.numCapVertices = src.numCapVertices;
            tr.minVertexDistance = src.minVertexDistance;
            tr.colorGradient = Visuals.Tinted(src.colorGradient, color);
        }
        else
        {
            tr.time = 0.09f; tr.widthMultiplier = 0.13f;
            tr.widthCurve = AnimationCurve.Linear(0, 1, 1, 0);
            tr.sharedMaterial = plainTrail;
            tr.numCapVertices = 4;
            var g = new Gradient();
            // Fades from opaque at the bullet to clear at the tail.
            g.SetKeys(new[] { new GradientColorKey(color, 0), new GradientColorKey(color, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0, 1) });
            tr.colorGradient = g;
        }
        // Also covers a copied source trail that carries no material.
        if (tr.sharedMaterial == null) tr.sharedMaterial = plainTrail;
        tr.sortingLayerID = SortingLayer.NameToID("Default");
        // Drawn below the bullet sprite (5) and above the dummy (1).
        tr.sortingOrder = 4;
        return go;
    }

    private void Update()
    {
        if (rt == null || creator == null) return;
        var r = rt.rect;
        // A collapsed or tiny rect skips the frame, so nothing is built at a useless size.
        if (r.width < 10f || r.height < 10f) return;
        // On the first frame builtW and builtH are 0, so this is where the first Build happens.
        if (Mathf.Abs(r.width - builtW) > 0.5f || Mathf.Abs(r.height - builtH) > 0.5f) Build();
        if (world == null) return;

        var P = parts ?? Load();
        var dt = EditorStyle.Dt;

        if (Time.unscaledTime >= nextCheck)
        {
            nextCheck = Time.unscaledTime + 0.2f;
            FollowFace();
        }

        shotTimer -= dt;
        // A shot needs ammo, no reload and an expired timer; each shot resets the timer to
        // shotEvery.
        if (!reloading && ammo > 0 && shotTimer <= 0f)
        {
            Fire(false);
            ammo -= 1;
            shotTimer = P.shotEvery;
            kick = 1f;
            if (ammo <= 0)
            {
                reloading = true;
                reloadCounter = P.reloadTime;
                // Every other reload the dummy fires back.
                if (emptyCount++ % 2 == 0) enemyIn = 0.3f;
            }
        }
        // The counter runs below zero before the refill; a shot delay of at least 0.45s keeps a
        // gap after each reload.
        if (reloading) { reloadCounter -= dt; if (reloadCounter < 0f) { reloading = false; ammo = P.maxAmmo; shotTimer = Mathf.Max(shotTimer, 0.45f); } }

        // The dummy fires once on the frame its countdown crosses zero.
        if (enemyIn >= 0f) { enemyIn -= dt; if (enemyIn < 0f) Fire(true); }

        // The reload ring shows while the magazine is empty.
        if (ringAnim != null)
        {
            // PlayIn and PlayOut are called only on a state change, so a running animation is not
            // restarted each frame.
            if (ammo <= 0) { if (ringAnim.currentState != CurveAnimationUse.In) ringAnim.PlayIn(); }
            else if (ringAnim.currentState != CurveAnimationUse.Out) ringAnim.PlayOut();
        }
        // Fraction of the reload elapsed: with reloadTime 1.5 and 0.5s left the ring is about
        // two-thirds full.
        if (gameRing != null) gameRing.fillAmount = (P.reloadTime - reloadCounter) / P.reloadTime;

        // The kick decays by e^(-16 dt), to about 0.2 after 0.1 seconds.
        kick *= Mathf.Exp(-16f * dt);
        if (gunT != null) gunT.localPosition = gunRest - Vector3.right * (0.12f * kick);

        Health(dt);
        StepShots(dt);
        StepNumbers(dt);
        AmmoNumber(P, dt);
        Paint(dt);
    }

    /// <summary>Follows the equipped face: its colours set the style, and a changed face is equipped on the avatar.</summary>
    private void FollowFace()
    {
        // Without a current face, neither the style nor the avatar changes.
        var pf = creator.currentPlayerFace;
        if (pf == null) return;
        var extras = FaceStore.Get(pf);
        var key = extras != null ? extras.ColorKey() : "";
        // The style is rebuilt only when the face's colour key changes; a face without extras uses
        // the empty key.
        if (key != styleKey) { styleKey = key; style = HudStyle.FromTokens(extras != null ? extras.Colors : null); }
        if (avatarEq == null) return;
        // The signature joined with the serialized extras decides when the avatar needs the face
        // equipped again.
        var shows = FaceStore.Signature(pf) + "|" + (extras != null ? extras.Serialize() : "");
        if (shows == avatarShows) return;
        avatarShows = shows;

        // A failed equip is logged, and avatarShows already holds the new signature, so it is not
        // retried until the face changes.
        try { avatarEq.EquipFace(pf); }
        catch (Exception e) { Log.LogWarning("Demo face: " + e.Message); }
    }

    /// <summary>The bar follows health, the white part catches up half a second after a hit,
    /// and after a pause the player heals a step at a time.</summary>
    private void Health(float dt)
    {
        // Each fill eases its velocity towards 25 times its gap; at 60 fps k is about 0.34.
        sinceDamage += dt;
        var k = 1f - Mathf.Exp(-25f * dt);
        hpVel = Mathf.Lerp(hpVel, (hp - hpCur) * 25f, k);
        whiteVel = Mathf.Lerp(whiteVel, (whiteTarg - whiteCur) * 25f, k);
        hpCur += hpVel * dt;
        whiteCur += whiteVel * dt;
        // The white fill holds where it was for 0.5s after a hit, then follows hp down.
        if (sinceDamage > 0.5f) whiteTarg = hp;

        if (barFill != null) barFill.fillAmount = hpCur;
        if (barWhite != null) barWhite.fillAmount = whiteCur;

        if (healIn >= 0f)
        {
            healIn -= dt;
            if (healIn < 0f)
            {
                // The final step may be smaller than 11: from 95 health it heals 5, and the number
                // shows that real amount.
                if (hp < 1f)
                {
                    var before = hp;
                    hp = Mathf.Min(1f, hp + HealStep / MaxHp);
                    Number(Vector3.zero, (hp - before) * MaxHp, style.Heal ?? Color.green, true);
                    healIn = HealEvery;
                }
                else healIn = -1f;
            }
        }
    }

    private void Fire(bool enemy)
    {
        // No number or bullet appears if either template or the measured parts are missing.
        var template = enemy ? enemyTemplate : bulletTemplate;
        var P = parts;
        if (template == null || P == null) return;
        var halfBody = P.bodySize * 0.5f;
        Vector3 from, to;
        if (enemy)
        {
            // The dummy fires from its left edge towards a point 0.85 half-bodies right of the
            // player's centre.
            from = targetCentre - new Vector3(halfBody, 0f, 0f);
            to = P.bodyPos + new Vector3(halfBody * 0.85f, 0f, 0f);
        }
        else
        {
            // The muzzle point is carried from the gun's space into World space, so it follows the
            // gun's kick.
            from = gunT != null ? world.InverseTransformPoint(gunT.TransformPoint(P.muzzle)) : P.handPos + new Vector3(0.6f, 0f, 0f);
            to = targetCentre - new Vector3(halfBody * 0.85f, 0f, 0f);
        }
        from.z = to.z = 0f;

        var go = UnityEngine.Object.Instantiate(template, world, false);
        go.transform.localPosition = from;
        // Trail width is multiplied by World's world scale, since the template's width was set in
        // World units; Clear drops any trail points from the clone's spawn.
        var scale = Mathf.Abs(world.lossyScale.x);
        foreach (var src in go.GetComponentsInChildren<TrailRenderer>(true))
        {
            src.widthMultiplier *= scale;
            src.Clear();
        }
        var distance = Vector3.Distance(from, to);
        // Travel time is distance over speed with a 0.05s floor: 8 units at 55 per second take
        // about 0.145s.
        shots.Add(new Shot { t = go.transform, from = from, to = to, time = 0f, dur = Mathf.Max(0.05f, distance / P.bulletSpeed), enemy = enemy });
    }

    private void StepShots(float dt)
    {
        // Walking backwards lets RemoveAt drop entries without skipping the next one.
        for (var i = shots.Count - 1; i >= 0; i--)
        {
            var s = shots[i];
            // Bullets destroyed by a rebuild are dropped here.
            if (s.t == null) { shots.RemoveAt(i); continue; }
            s.time += dt;
            var f = Mathf.Clamp01(s.time / s.dur);
            s.t.localPosition = Vector3.Lerp(s.from, s.to, f);
            if (f < 1f) continue;

            UnityEngine.Object.Destroy(s.t.gameObject);
            shots.RemoveAt(i);
            var P = parts;
            if (s.enemy)        // the player is hit
            {
                // Each new hit restarts the white-fill delay and pushes the next heal 0.7s away.
                hp = Mathf.Max(0f, hp - P.damage / MaxHp);
                sinceDamage = 0f;
                BlinkSkin();
                Number(Vector3.zero, P.damage, Color.red, false);
                healIn = 0.7f;
            }
            else                // the dummy is hit
            {
                // The dummy blinks white, and its number rises from above its x at the numbers
                // root's height.
                blinkTarget = 1f;
                Number(new Vector3(targetCentre.x, 0f, 0f), P.damage, style.Damage ?? Color.red, false);
            }
        }
    }

    /// <summary>Flashes the skin particles white on a hit, at most every 0.1s; without a skin the body blinks.</summary>
    private void BlinkSkin()
    {
        // Without skin particles the body itself blinks, and the 0.1s limit does not apply.
        if (skinParts == null || skinParts.Length == 0) { blinkMe = 1f; return; }
        if (skinBlinkCounter < 0.1f) return;
        skinBlinkCounter = 0f;
        var white = Color.white * 0.95f;
        foreach (var p in skinParts)
        {
            if (p == null) continue;
            // The buffer holds up to maxParticles, and GetParticles reports how many were filled.
            var ps = new ParticleSystem.Particle[p.main.maxParticles];
            var n = p.GetParticles(ps);
            for (var i = 0; i < n; i++) ps[i].startColor = white;
            p.SetParticles(ps, n);
        }
    }

    /// <summary>A floating damage or heal number; bigger amounts grow larger and rise faster.</summary>
    private void Number(Vector3 rootPos, float amount, Color c, bool heal)
    {
        // Nothing is shown when TooMuchHud turns damage numbers off.
        if (numbersRoot == null || Mods.TooMuchHud && !Mods.TmhBool("ShowDamageNumbers", true)) return;
        // A pure white damage colour is swapped for yellow-green.
        if (!heal && c == Color.white) c = new Color(0.6f, 1f, 0f);
        var go = new GameObject("DamageNumber", typeof(RectTransform)) { layer = gameObject.layer };
        var rt = (RectTransform)go.transform;
        rt.SetParent(numbersRoot, false);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(5f, 5f);
        // Starts 2 units above rootPos, with up to 0.5 units of random sideways jitter.
        rt.localPosition = rootPos + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 2f, 0f);
        var tm = go.AddComponent<TextMeshProUGUI>();
        tm.alignment = TextAlignmentOptions.Center;
        tm.enableWordWrapping = false;
        tm.overflowMode = TextOverflowModes.Overflow;
        tm.raycastTarget = false;
        tm.fontSize = 4f;
        tm.text = Mathf.RoundToInt(amount).ToString();
        tm.color = c;
        float grow, motion;
        if (heal)
        {
            tm.text = "+" + tm.text;
            grow = 0.15f;
            motion = 3f;
        }
        else
        {
            // Three tiers by amount: 55 damage gets scale 0.2, bold text and a rising speed of 5.
            grow = amount > 150 ? 0.3f : amount > 30 ? 0.2f : 0.12f;
            tm.fontStyle = amount > 30 ? FontStyles.Bold : FontStyles.Normal;
            motion = amount > 150 ? 8f : amount > 30 ? 5f : 3f;
        }
        rt.localScale = new Vector3(grow, grow, grow);
        // Life is 0.8s plus amount/200, with the extra capped at 1.2; 55 damage lives about 1.08s.
        nums.Add(new Num { t = rt, tm = tm, life = 0.8f + Mathf.Clamp(amount / 200f, 0f, 1.2f), motion = motion });
    }

    private void StepNumbers(float dt)
    {
        for (var i = nums.Count - 1; i >= 0; i--)
        {
            var n = nums[i];
            if (n.t == null) { nums.RemoveAt(i); continue; }
            n.t.localPosition += n.motion * dt * Vector3.up;
            // The rising speed shrinks each frame; at 60 fps it keeps 90% per frame.
            n.motion *= 1f - 6f * dt;
            n.life -= dt;
            // In the last 0.4s of life the alpha falls 4 per second, and the number is destroyed
            // once fully clear.
            if (n.life < 0.4f)
            {
                var c = n.tm.color; c.a -= 4f * dt; n.tm.color = c;
                if (c.a <= 0f) { UnityEngine.Object.Destroy(n.t.gameObject); nums.RemoveAt(i); }
            }
        }
    }

    /// <summary>The ammo number counts towards the real ammo a step at a time with a small pop,
    /// fades or changes colour when empty, and sits above the gun; the reload ring follows the game's ring.</summary>
    private void AmmoNumber(Parts P, float dt)
    {
        if (ammoText == null) return;
        if (shown != ammo)
        {
            // With animation off, the display jumps straight to the real ammo.
            if (!CustomizationsPlugin.Animate.Value) { shown = ammo; SetAmmoText(); }
            else
            {
                var gap = Mathf.Abs(ammo - shown);
                // Counting up after a reload runs faster than counting down.
                var stepBase = CustomizationsPlugin.CountDownStep.Value;
                // Counting up takes 0.35 of the base step, and gaps over 8 speed both ways: a base
                // of 0.05 and a refill gap of 30 give 0.0175 / 3.75, about 0.0047s per step.
                var step = (ammo < shown ? stepBase : stepBase * 0.35f) / Mathf.Max(1f, gap / 8f);
                tickTimer += dt;
                // Several steps may run in one frame, and the leftover time carries over to the
                // next.
                while (tickTimer >= step && shown != ammo)
                {
                    tickTimer -= step;
                    var down = ammo < shown;
                    shown += down ? -1 : 1;
                    punch = Mathf.Max(punch, down ? AmmoNumberDisplay.ShotPunch : AmmoNumberDisplay.ReloadPunch * 0.5f);
                    SetAmmoText();
                }
            }
        }
        else tickTimer = 0f;

        // Fades towards the empty look only once the shown count reaches zero.
        var target = shown <= 0 ? 1f : 0f;
        colorT = Mathf.MoveTowards(colorT, target, dt * AmmoNumberDisplay.ColorSpeed);
        punch *= Mathf.Exp(-AmmoNumberDisplay.PunchDecay * dt);
        // Snapping tiny values to zero ends the decay.
        if (punch < 0.002f) punch = 0f;
        var scale = 1f + punch;
        textRt.localScale = new Vector3(scale, scale, 1f);
        ammoText.fontSize = P.blockHeight * 2f * CustomizationsPlugin.FontSize.Value;
        var shine = style.Ammo ?? P.ammoColor;
        if (CustomizationsPlugin.HideWhenEmpty.Value)
        {
            var c = shine;
            // With HideWhenEmpty the number fades out by alpha instead of changing colour.
            c.a *= 1f - colorT;
            ammoText.color = c;
        }
        else ammoText.color = Color.Lerp(shine, CustomizationsPlugin.EmptyColor.Value, colorT);

        // Block height in World units: 80 × 0.001842 ≈ 0.147, so gunHeight is the 0.41 floor.
        var ballHeight = P.blockHeight * P.unit;
        var gunHeight = Mathf.Max(0.41f, ballHeight * 1.2f);
        var baseP = gunT != null ? gunT.localPosition : gunRest;
        // The number follows the gun's current position, kick included, plus configured offsets in
        // block heights.
        ammoRoot.localPosition = new Vector3(
            baseP.x + 0.4f + CustomizationsPlugin.OffsetX.Value * ballHeight,
            baseP.y + gunHeight + CustomizationsPlugin.OffsetY.Value * ballHeight, 0f);

        if (ring == null || gameRing == null) return;
        var shouldShow = ringAnim != null && ringAnim.currentState == CurveAnimationUse.In;
        var ringScale = gameRingRt != null ? Mathf.Abs(gameRingRt.localScale.x) : 1f;
        // While the ring is in, the largest scale is tracked and the 0.4s linger is renewed;
        // afterwards the linger runs down.
        if (shouldShow) { maxPop = Mathf.Max(maxPop, ringScale); outTimer = 0.4f; }
        else outTimer -= dt;
        // The visible ring's scale is the game ring's scale over its largest seen, so it follows
        // that ring's pop in and out.
        var popFrac = maxPop > 1e-4f ? Mathf.Clamp01(ringScale / maxPop) : 1f;
        var visible = shouldShow || outTimer > 0f;
        if (!visible || popFrac < 0.001f) { if (ring.enabled) ring.enabled = false; return; }
        if (!ring.enabled) ring.enabled = true;
        ring.fillAmount = gameRing.fillAmount;
        // Diameter from the ammo font size, the ring-per-font ratio and the configured ring size.
        var diameter = P.blockHeight * 2f * CustomizationsPlugin.FontSize.Value * AmmoNumberDisplay.RingPerFont * CustomizationsPlugin.RingSize.Value;
        if (ringRt.sizeDelta.x != diameter) ringRt.sizeDelta = new Vector2(diameter, diameter);
        ringRt.localScale = new Vector3(popFrac, popFrac, 1f);
        var ringColor = style.Ring ?? shine;   // default: the ring is coloured like the ammo number
        // Alpha comes from the game's ring, so the visible ring fades with its animation.
        ringColor.a = gameRing.color.a;
        ring.color = ringColor;
    }

    private void SetAmmoText()
    {
        if (ammoText == null) return;
        if (CustomizationsPlugin.HideWhenEmpty.Value)
        {
            // With HideWhenEmpty at zero the previous text stays while the colour fades it out.
            if (shown <= 0) return;
            // With ShowMax a full default magazine reads "3 / 3".
            ammoText.text = CustomizationsPlugin.ShowMax.Value ? $"{shown} / {parts.maxAmmo}" : shown.ToString();
            return;
        }
        ammoText.text = CustomizationsPlugin.ShowMax.Value ? $"{shown} / {parts.maxAmmo}" : shown.ToString();
    }

    /// <summary>Applies the style's colours to the bar and the health text, and fades the hit blinks.</summary>
    private void Paint(float dt)
    {
        // Style colours win each frame, and clearing one restores the bar's own colour.
        if (barFill != null) barFill.color = style.Bar ?? fillDef;
        if (barWhite != null) barWhite.color = style.BarDeplete ?? whiteDef;
        for (var i = 0; i < barBacks.Count; i++)
            if (barBacks[i] != null) barBacks[i].color = style.BarBack ?? backDefs[i];

        if (healthText != null)
        {
            // Rounds up, so hp 0.449 shows 45 and any remaining sliver shows at least 1.
            var shown = Mathf.CeilToInt(hp * MaxHp);
            if (shown != lastHealth) { lastHealth = shown; healthText.text = $"{Mathf.Max(0, shown)}/{Mathf.CeilToInt(MaxHp)}"; }
            // Without a style colour the text goes from red to green with health.
            healthText.color = style.Health ?? Color.HSVToRGB(Mathf.Lerp(0f, 0.3f, Mathf.Clamp01(hp)), 1f, 1f);
        }

        skinBlinkCounter += dt;
        // A hit blinks for 0.15s.
        blinkTarget = Mathf.MoveTowards(blinkTarget, 0f, dt / 0.15f);
        // Both blinks fall from 1 to 0 at a constant rate, lasting 0.15s after each hit.
        blinkMe = Mathf.MoveTowards(blinkMe, 0f, dt / 0.15f);
        if (target != null) target.color = Color.Lerp(DummyColor, Color.white * 0.95f, blinkTarget);
        if (body != null)
        {
            body.color = Color.Lerp(skinColor, Color.white * 0.95f, blinkMe);
        }
    }
}

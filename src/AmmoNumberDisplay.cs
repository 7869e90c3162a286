/*
 * Draws the gun's ammo count as a number on its own world-space canvas beside the gun, and can
 * also draw a retinted copy of the game's reload ring. A Harmony postfix on GunAmmo.Start attaches
 * an AmmoNumberDisplay to each ammo component. Its Start builds the canvas, text and ring under a
 * shared persistent holder, and reads private GunAmmo fields through field refs. Each LateUpdate
 * reads the current and max ammo, rolls the shown value toward the real one, then runs Measure,
 * Place and UpdateRing in that order. Settings come from CustomizationsPlugin and colors from
 * Styles, with a color sampled from the game's UI as fallback. The enable, disable and destroy
 * hooks carry this component's state over to the detached canvas.
 */
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Customizations
{
    /// <summary>
    /// Harmony finds Postfix by name and runs it after each GunAmmo.Start, with __instance bound to
    /// the GunAmmo being started.
    /// </summary>
    [HarmonyPatch(typeof(GunAmmo), "Start")]
    internal static class GunAmmoStartPatch
    {
        private static void Postfix(GunAmmo __instance)
        {
            // Guarantee the display exists once per ammo component.
            if (__instance.GetComponent<AmmoNumberDisplay>() == null)
            {
                __instance.gameObject.AddComponent<AmmoNumberDisplay>();
            }
        }
    }

    /// <summary>
    /// Sits on the GunAmmo's object, but its visible parts live under a separate holder, so it must
    /// drive their visibility and lifetime itself.
    /// </summary>
    internal class AmmoNumberDisplay : MonoBehaviour
    {
        /// <summary>
        /// Field refs read GunAmmo's private currentAmmo and reloadRing fields directly;
        /// AccessTools resolves them once, when the class is initialised.
        /// </summary>
        private static readonly AccessTools.FieldRef<GunAmmo, int> CurrentAmmo =
            AccessTools.FieldRefAccess<GunAmmo, int>("currentAmmo");
        private static readonly AccessTools.FieldRef<GunAmmo, Image> ReloadRingRef =
            AccessTools.FieldRefAccess<GunAmmo, Image>("reloadRing");

        /// <summary>
        /// Used for the number only when no style color is set and SampleGameColor found no
        /// saturated color.
        /// </summary>
        private static readonly Color FallbackYellow = new Color(1f, 0.85f, 0.1f);
        /// <summary>
        /// Shared by every display: one DontDestroyOnLoad object, created by the first Start, that
        /// parents every number canvas.
        /// </summary>
        private static Transform holder;
        /// <summary>
        /// Counts measurement log lines across all displays; the post-increment in Measure caps
        /// them at three in total.
        /// </summary>
        private static int placeLogs;
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Customizations.Ammo");

        private GunAmmo ammo;
        private Gun gun;
        private Transform blocks;
        private Canvas gunCanvas;
        private Transform gunRoot;
        private CanvasGroup blocksGroup;
        private GameObject rootGo;
        private Transform rootT;
        private RectTransform textRt;
        private TextMeshProUGUI text;
        private Image gameRing;
        private RectTransform gameRingRt;
        private Image ring;
        private RectTransform ringRt;

        // Max size the vanilla ring reached, sampled from its own scale each frame, so how close
        // it has come to that size is the reload progress.
        private float maxPop;
        /// <summary>
        /// Seconds the copied ring stays visible after the reload animation stops; each reloading
        /// frame resets it to 0.4.
        /// </summary>
        private float outTimer;

        // Holding a sword hides the number.
        private bool sword;
        /// <summary>
        /// Unscaled time of the next HoldingSword check, so the component scan runs at most every
        /// half second.
        /// </summary>
        private float nextSwordCheck;
        /// <summary>
        /// Defaults used when no block or canvas can be measured: blockHeight is in canvas units,
        /// and unit is the canvas's world scale per canvas unit.
        /// </summary>
        private float blockHeight = 80f;
        private float unit = 0.001842f;
        /// <summary>
        /// Set by the first accepted measurement, so along and perp jump straight to it instead of
        /// easing from the defaults.
        /// </summary>
        private bool measured;
        /// <summary>
        /// After a block count change, skipFrames delays sampling for three frames, then
        /// measureFrames limits it to 45 frames.
        /// </summary>
        private int skipFrames;
        private int measureFrames;
        /// <summary>
        /// along and perp are the smoothed world offsets Place uses; the targets are Measure's
        /// results, approached at 3 units per second.
        /// </summary>
        private float along = 0.4f;
        private float perp = 0.41f;
        private float alongTarget = 0.4f;
        private float perpTarget = 0.41f;
        /// <summary>
        /// Best sample in the current measuring window; candPerp of -1 means none yet, since any
        /// real distance beats it.
        /// </summary>
        private float candAlong;
        private int lastChildCount = -1;
        private float candPerp = -1f;

        /// <summary>
        /// lastCur of -1 marks the first LateUpdate; shown is the displayed number, which lags the
        /// real count while it rolls.
        /// </summary>
        private int lastCur = -1;
        private int lastMax = -1;
        private int shown;
        /// <summary>
        /// Compared with CustomizationsPlugin.SettingsVersion so that any settings change forces a
        /// layout and text refresh.
        /// </summary>
        private int seenVersion;
        private bool lastShowMax;
        /// <summary>
        /// Starts true so the first frame writes scale and color. Once everything settles,
        /// LateUpdate skips that work until something sets it again.
        /// </summary>
        private bool animating = true;
        private float tickTimer;
        /// <summary>
        /// punch is the extra text scale above 1; colorT runs from 0 to 1 as the shown count
        /// reaches zero.
        /// </summary>
        private float punch;
        private float colorT;
        /// <summary>
        /// sideSmooth eases between -1 and 1 toward sideTarget, the side the gun points to.
        /// </summary>
        private float sideSmooth = 1f;
        private float sideTarget = 1f;
        private Color gameColor;
        private bool hasGameColor;

        // Visible pulse of the fixed-rate ticks (decaying).
        internal const float ShotPunch = 0.25f;
        /// <summary>
        /// Only half of this is used per gained round, 0.225, against 0.25 per lost round.
        /// </summary>
        internal const float ReloadPunch = 0.45f;

        // Half-life ~0.05 s.
        internal const float PunchDecay = 14f;
        /// <summary>
        /// At 10 per second colorT crosses its whole 0 to 1 range in 0.1 s.
        /// </summary>
        internal const float ColorSpeed = 10f;

        /// <summary>
        /// Ring diameter per font size: a block of 80 with FontSize 1 gives a font of 160 and a
        /// ring of 216 times RingSize.
        /// </summary>
        internal const float RingPerFont = 1.35f;

        /// <summary>
        /// Disables itself without an ammo component or a populate container, since every later
        /// step reads the block container.
        /// </summary>
        private void Start()
        {
            ammo = GetComponent<GunAmmo>();
            if (ammo == null || ammo.populate == null)
            {
                enabled = false;
                return;
            }
            gun = GetComponentInParent<Gun>();
            // populate's transform holds the ammo blocks as children; its parent canvas supplies
            // the camera, sorting and scale the number copies.
            blocks = ammo.populate.transform;
            gunCanvas = blocks.GetComponentInParent<Canvas>();
            gunRoot = ammo.transform.root;
            blocksGroup = blocks.GetComponent<CanvasGroup>();
            // The CanvasGroup lets ApplyLayout hide all blocks through a single alpha; one is
            // added if absent.
            if (blocksGroup == null) blocksGroup = blocks.gameObject.AddComponent<CanvasGroup>();

            // Block size straight from a block.
            if (blocks.childCount > 0 && blocks.GetChild(0) is RectTransform br && br.rect.height > 1f)
            {
                blockHeight = br.rect.height;
            }

            if (gunCanvas != null)
            {
                // lossyScale converts canvas units to world units; a scale of 0.002 makes an
                // 80-high block span 0.16 world units. Near-zero scales keep the default.
                Vector3 s = gunCanvas.transform.lossyScale;
                float u = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
                if (u > 1e-6f)
                {
                    unit = u;
                }
            }

            if (holder == null)
            {
                GameObject go = new GameObject("Customizations.AmmoNumbers");
                UnityEngine.Object.DontDestroyOnLoad(go);
                holder = go.transform;
            }

            // The number gets its own canvas under the holder instead of under the gun, so Place
            // positions it in world coordinates and the gun's rotation does not carry over.
            rootGo = new GameObject("AmmoNumber", typeof(RectTransform), typeof(Canvas));
            rootGo.layer = gunCanvas != null ? gunCanvas.gameObject.layer : gameObject.layer;
            rootT = rootGo.transform;
            rootT.SetParent(holder, false);
            Canvas c = rootGo.GetComponent<Canvas>();
            c.renderMode = RenderMode.WorldSpace;
            if (gunCanvas != null)
            {
                c.worldCamera = gunCanvas.worldCamera;
                c.sortingLayerID = gunCanvas.sortingLayerID;
                // One sorting step above the gun canvas draws the number over it.
                c.sortingOrder = gunCanvas.sortingOrder + 1;
            }
            RectTransform rt = (RectTransform)rootT;
            // A box 8 blocks wide and 3 high, 640 by 240 for 80-high blocks, shrunk to world size
            // by unit.
            rt.sizeDelta = new Vector2(blockHeight * 8f, blockHeight * 3f);
            rootT.rotation = Quaternion.identity;
            rootT.localScale = new Vector3(unit, unit, unit);

            // A copy of the game's own reload ring, drawn next to the number.
            gameRing = ReloadRingRef(ammo);
            if (gameRing != null)
            {
                gameRingRt = gameRing.rectTransform;
                GameObject ringGo = new GameObject("ReloadRing", typeof(RectTransform));
                ringGo.layer = rootGo.layer;
                ringRt = (RectTransform)ringGo.transform;
                ringRt.SetParent(rootT, false);
                ringRt.anchorMin = ringRt.anchorMax = ringRt.pivot = new Vector2(0.5f, 0.5f);
                ringRt.anchoredPosition = Vector2.zero;
                ring = ringGo.AddComponent<Image>();
                ring.raycastTarget = false;
                ring.sprite = gameRing.sprite;
                ring.type = gameRing.type;
                ring.fillMethod = gameRing.fillMethod;
                ring.fillOrigin = gameRing.fillOrigin;
                ring.fillClockwise = gameRing.fillClockwise;
                ring.preserveAspect = true;
                // Starts hidden; UpdateRing enables it only while a reload is shown.
                ring.enabled = false;
            }

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.layer = rootGo.layer;
            textRt = (RectTransform)textGo.transform;
            textRt.SetParent(rootT, false);
            textRt.anchorMin = textRt.anchorMax = textRt.pivot = new Vector2(0.5f, 0.5f);
            textRt.anchoredPosition = Vector2.zero;
            textRt.sizeDelta = new Vector2(blockHeight * 8f, blockHeight * 3f);
            text = textGo.AddComponent<TextMeshProUGUI>();
            text.alignment = TextAlignmentOptions.Center;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            // A fixed heavy weight.
            text.fontStyle = FontStyles.Bold;
            text.outlineWidth = 0.2f;
            text.outlineColor = new Color32(0, 0, 0, 200);

            // Runs after gameRing is read, so the reload ring can serve as the second color
            // source.
            SampleGameColor();
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so it sees this frame's ammo count and
        /// gun transform.
        /// </summary>
        private void LateUpdate()
        {
            if (ammo == null || text == null) return;

            int cur = CurrentAmmo(ammo);
            int max = ammo.maxAmmo;
            bool showMax = CustomizationsPlugin.ShowMax.Value;
            // Unscaled time keeps the roll and fades at normal speed when timeScale is slowed or
            // zero.
            float dt = Time.unscaledDeltaTime;

            if (Time.unscaledTime >= nextSwordCheck)
            {
                nextSwordCheck = Time.unscaledTime + 0.5f;
                // A change in sword state wakes the styling pass so the number hides or reappears.
                bool s = CustomizationsPlugin.HideForSwords.Value && HoldingSword();
                if (s != sword)
                {
                    sword = s;
                    animating = true;
                }
            }

            bool first = lastCur < 0;
            // Each last-seen value is stored right after this check, so a change triggers only one
            // refresh.
            bool refresh = max != lastMax || showMax != lastShowMax
                || seenVersion != CustomizationsPlugin.SettingsVersion;
            seenVersion = CustomizationsPlugin.SettingsVersion;
            lastCur = cur;
            lastMax = max;
            lastShowMax = showMax;
            if (first)
            {
                // On the first frame the real count shows at once instead of rolling up from zero.
                shown = cur;
            }
            if (first || refresh)
            {
                ApplyLayout();
                SetText(max);
            }

            // Roll the number toward the real total one step per fixed-rate tick on unscaled time.
            // Gains tick faster than losses, and larger jumps shorten the step.
            if (shown != cur)
            {
                if (!CustomizationsPlugin.Animate.Value)
                {
                    shown = cur;
                    SetText(max);
                }
                else
                {
                    // With stepBase 0.05, losing 20 rounds gives 20/8 = 2.5 and a step of 0.02 s;
                    // gaining 20 gives 0.05 * 0.35 / 2.5 = 0.007 s. Jumps of 8 or less keep the
                    // full step.
                    int jump = Mathf.Abs(cur - shown);
                    float stepBase = CustomizationsPlugin.CountDownStep.Value;
                    float step = (cur < shown ? stepBase : stepBase * 0.35f)
                        / Mathf.Max(1f, jump / 8f);
                    tickTimer += dt;
                    // Several numbers can land in one slow frame; leftover time carries over in
                    // tickTimer and is cleared once the count matches.
                    while (tickTimer >= step && shown != cur)
                    {
                        tickTimer -= step;
                        bool down = cur < shown;
                        shown += down ? -1 : 1;

                        // Pulse per landing number.
                        punch = Mathf.Max(punch, down ? ShotPunch : ReloadPunch * 0.5f);
                        SetText(max);
                    }
                }
                animating = true;
            }
            else
            {
                tickTimer = 0f;
            }

            // Measure runs before Place so Place uses this frame's smoothed offsets, and
            // UpdateRing then reads the active state Place just set.
            Measure(dt);
            Place(dt);
            UpdateRing(dt);

            if (!animating) return;

            // colorT heads to 1 when the shown count is zero or below, and otherwise back to 0.
            float colorTarget = shown <= 0 ? 1f : 0f;
            colorT = Mathf.MoveTowards(colorT, colorTarget, dt * ColorSpeed);
            // Exponential decay at 14 per second; anything under 0.002 snaps to zero so animating
            // can end.
            punch *= Mathf.Exp(-PunchDecay * dt);
            if (punch < 0.002f) punch = 0f;

            float scale = 1f + punch;
            textRt.localScale = new Vector3(scale, scale, 1f);
            Color color = BaseColor();
            if (CustomizationsPlugin.HideWhenEmpty.Value)
            {
                // Fade out with the empty ramp only.
                color.a *= 1f - colorT;
                text.color = color;
            }
            else
            {
                // colorT blends from the base color to the configured empty color.
                text.color = Color.Lerp(color, CustomizationsPlugin.EmptyColor.Value, colorT);
            }

            // Stays awake while punch, the color ramp or the count is still moving; otherwise
            // later frames skip scale and color writes.
            animating = punch > 0f || colorT != colorTarget || shown != cur;
        }

        /// <summary>
        /// Null when no Gun was found among the parents.
        /// </summary>
        private Player Owner => gun != null ? gun.player : null;

        // A gun carrying sword behaviour, or an owner with the ninja component.
        private bool HoldingSword()
        {
            if (gun != null)
            {
                // Checks the gun's own object for either sword component, the ammo object for one
                // of them, then the owner for the ninja one.
                if (Has(gun.gameObject, "SwordLength_Mono") || Has(gun.gameObject, "SwordNoAmmo_Mono"))
                {
                    return true;
                }
            }
            if (ammo != null && Has(ammo.gameObject, "SwordNoAmmo_Mono"))
            {
                return true;
            }

            Player o = Owner;
            return o != null && Has(o.gameObject, "NinjaMono");
        }

        /// <summary>
        /// Matches on the component's short type name, so these types need no compile-time
        /// reference. The scan covers every MonoBehaviour on the object and skips null entries.
        /// </summary>
        private static bool Has(GameObject go, string typeName)
        {
            MonoBehaviour[] all = go.GetComponents<MonoBehaviour>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null && all[i].GetType().Name == typeName) return true;
            }
            return false;
        }

        // The owner's style first, then the color sampled from the game, then yellow.
        private Color BaseColor() =>
            Styles.For(Owner).Ammo ?? (hasGameColor ? gameColor : FallbackYellow);

        // The game's reload ring, retinted and drawn next to the number while it reloads,
        // fading out shortly after.
        private void UpdateRing(float dt)
        {
            if (gameRing == null || ring == null) return;
            // The vanilla ring is hidden when the copy is wanted or a sword is held; the enabled
            // check avoids rewriting the same value every frame.
            bool wanted = CustomizationsPlugin.MoveRing.Value;
            bool off = wanted || sword;
            if (gameRing.enabled == off)
            {
                gameRing.enabled = !off;
            }
            // With MoveRing off only the copy is hidden, and the vanilla ring was re-enabled above
            // unless a sword is held.
            if (!wanted)
            {
                if (ring.enabled) ring.enabled = false;
                return;
            }

            // Progress is the ring's own scale relative to the largest scale it reached.
            CurveAnimation anim = ammo.reloadAnim;
            bool reloading = anim != null && anim.currentState == CurveAnimationUse.Active;
            float ringScale = gameRingRt != null ? Mathf.Abs(gameRingRt.localScale.x) : 1f;
            if (reloading)
            {
                // maxPop is only ever raised, never reset. A ring that peaked at scale 1.2 gives a
                // progress of 0.6 at scale 0.72.
                maxPop = Mathf.Max(maxPop, ringScale);
                outTimer = 0.4f;
            }
            else
            {
                outTimer -= dt;
            }

            // Before any reload maxPop is zero, so progress is 1.
            float progress = maxPop > 0.0001f ? Mathf.Clamp01(ringScale / maxPop) : 1f;
            // Needs the number canvas active, the vanilla ring active in the hierarchy, a running
            // reload or its 0.4 s tail, and visible progress.
            bool show = rootGo.activeSelf
                && gameRing.gameObject.activeInHierarchy
                && (reloading || outTimer > 0f) && progress >= 0.001f;
            if (!show)
            {
                if (ring.enabled) ring.enabled = false;
                return;
            }
            if (!ring.enabled) ring.enabled = true;
            if (ring.sprite != gameRing.sprite) ring.sprite = gameRing.sprite;
            ring.fillAmount = gameRing.fillAmount;

            float ringSize = blockHeight * 2f * CustomizationsPlugin.FontSize.Value
                * RingPerFont * CustomizationsPlugin.RingSize.Value;
            // Only rewrites the size when it changed, for example after a FontSize or RingSize
            // setting change.
            if (ringRt.sizeDelta.x != ringSize)
            {
                ringRt.sizeDelta = new Vector2(ringSize, ringSize);
            }

            ringRt.localScale = new Vector3(progress, progress, 1f);

            Color c = Styles.For(Owner).Ring ?? BaseColor();
            // Alpha follows the vanilla ring, so its own fade carries over to the copy.
            c.a = gameRing.color.a;
            ring.color = c;
        }

        private void SetText(int max)
        {
            // When empty counts are hidden, the old text stays in place and LateUpdate fades it
            // out through alpha instead. Output is "7 / 30" with ShowMax or "7" without, using the
            // lastShowMax value LateUpdate stores first.
            if (shown <= 0 && CustomizationsPlugin.HideWhenEmpty.Value) return;
            text.text = lastShowMax ? $"{shown} / {max}" : shown.ToString();
        }

        private void ApplyLayout()
        {
            bool hide = CustomizationsPlugin.HideBlocks.Value;
            blocksGroup.alpha = hide ? 0f : 1f;

            // Two blocks high times FontSize, so 160 for an 80-high block at 1; UpdateRing sizes
            // the ring from the same product.
            float font = blockHeight * 2f * CustomizationsPlugin.FontSize.Value;
            text.fontSize = font;
            animating = true;
        }

        // Where the blocks lie relative to the gun root: their mid-point along its up axis and
        // their closest distance off it. Re-measured for a while after the block count changes.
        private void Measure(float dt)
        {
            int count = blocks.childCount;
            // A change in block count restarts the window: three frames are skipped, then up to 45
            // frames are sampled from a fresh candidate.
            if (count != lastChildCount)
            {
                lastChildCount = count;
                skipFrames = 3;
                measureFrames = 45;
                candPerp = -1f;
            }
            if (skipFrames > 0) skipFrames--;
            else if (measureFrames > 0)
            {
                measureFrames--;
                Vector3 o = gunRoot.position;
                Vector3 pole = gunRoot.up;
                // side is the pole turned 90 degrees in the XY plane; a and p are the offset's dot
                // products with pole and side, ignoring z.
                Vector3 side = new Vector3(-pole.y, pole.x, 0f);
                float minA = float.MaxValue, maxA = float.MinValue, minP = float.MaxValue;
                int n = 0;
                for (int i = 0; i < count; i++)
                {
                    Transform blk = blocks.GetChild(i);
                    if (!blk.gameObject.activeSelf) continue;
                    Vector3 d = blk.position - o;
                    float a = d.x * pole.x + d.y * pole.y;
                    float p = Mathf.Abs(d.x * side.x + d.y * side.y);
                    if (a < minA) minA = a;
                    if (a > maxA) maxA = a;
                    if (p < minP) minP = p;
                    n++;
                }
                if (n > 0)
                {
                    float alongMid = (minA + maxA) * 0.5f;
                    // A sample replaces the candidate only if its nearest distance is larger and
                    // both values stay under 2 world units, so the window keeps the widest sample
                    // within that limit.
                    if (minP > candPerp && minP < 2f && Mathf.Abs(alongMid) < 2f)
                    {
                        candPerp = minP;
                        candAlong = alongMid;
                    }
                    if (candPerp >= 0f)
                    {
                        alongTarget = candAlong;
                        perpTarget = candPerp;
                        if (!measured)
                        {
                            measured = true;
                            along = alongTarget;
                            perp = perpTarget;
                        }
                    }
                }
                // Logs once at the end of a window, while the shared counter is still under three.
                if (measureFrames == 0 && placeLogs++ < 3)
                {
                    Log.LogInfo($"gun '{gunRoot.name}': blocks {alongTarget:F3} along the barrel, {perpTarget:F3} off it; "
                        + $"unit={unit:G4}, block={blockHeight}"
                        + (gameRingRt != null ? $", game ring {gameRingRt.rect.width:F0} wide" : ""));
                }
            }

            // Eases toward the targets at 3 world units per second, so a re-measure slides the
            // number instead of jumping it.
            if (along != alongTarget) along = Mathf.MoveTowards(along, alongTarget, dt * 3f);
            if (perp != perpTarget) perp = Mathf.MoveTowards(perp, perpTarget, dt * 3f);
        }

        private void Place(float dt)
        {
            // With no gun canvas the number counts as active; otherwise it follows the canvas, and
            // it hides while a sword is held.
            bool active = !gunCanvas || gunCanvas.isActiveAndEnabled;
            active = active && !sword;
            if (rootGo.activeSelf != active) rootGo.SetActive(active);
            if (!active) return;

            Vector3 pole = gunRoot.up;
            // One block height in world units: 80 * 0.002 = 0.16, which makes the gap at least
            // 0.192.
            float unitSize = blockHeight * unit;
            // Keep the number clear of the blocks: never closer than a font height.
            float gap = Mathf.Max(perp, unitSize * 1.2f);

            Vector3 o = gunRoot.position;
            float ox = o.x, oy = o.y;

            // Track which side the gun points to, so the number stays there through a spin.
            if (pole.x > 0.2f) sideTarget = 1f;
            else if (pole.x < -0.2f) sideTarget = -1f;
            // At 8 per second across the 2-unit range, a full flip takes a quarter second.
            sideSmooth = Mathf.MoveTowards(sideSmooth, sideTarget, dt * 8f);

            Vector3 p;
            // Pointing up, with along 0.4 and gap 0.41, the number lands at oy + 0.4 + 0.41 + 0.4
            // = oy + 1.21. Pointing down, it shifts sideways by gap, scaled by how far down the
            // gun points and by sideSmooth.
            if (pole.y >= 0f)
            {
                p.x = ox + pole.x * along;
                p.y = oy + pole.y * along + gap + pole.y * Mathf.Abs(along);
            }
            else
            {
                p.x = ox + pole.x * along + (-pole.y) * sideSmooth * gap;
                p.y = oy + pole.y * along + Mathf.Abs(pole.x) * gap;
            }

            // Offsets from the settings are measured in block heights.
            p.x += CustomizationsPlugin.OffsetX.Value * unitSize;
            p.y += CustomizationsPlugin.OffsetY.Value * unitSize;
            // z comes from the gun canvas so the number sits in the same depth plane.
            p.z = gunCanvas != null ? gunCanvas.transform.position.z : o.z;
            rootT.position = p;
        }

        private void SampleGameColor()
        {
            // Look at the blocks first.
            Image block = null;
            // Takes the first child that has an Image anywhere beneath it, inactive ones included;
            // only that one block's color is tested.
            for (int i = 0; i < blocks.childCount && block == null; i++)
            {
                block = blocks.GetChild(i).GetComponentInChildren<Image>(true);
            }
            if (block != null && IsColored(block.color))
            {
                Use(block.color);
                return;
            }

            // Then the game's own reload ring.
            if (gameRing != null && IsColored(gameRing.color))
            {
                Use(gameRing.color);
                return;
            }

            if (ammo.cooldownRing != null && IsColored(ammo.cooldownRing.color))
            {
                Use(ammo.cooldownRing.color);
            }
        }

        private static bool IsColored(Color c)
        {
            // Saturated, not too dark and not invisible.
            Color.RGBToHSV(c, out _, out float s, out float v);
            // Pure white has saturation 0 and is rejected, as is any color whose value is 0.2 or
            // less.
            return s > 0.2f && v > 0.2f && c.a > 0.05f;
        }

        private void Use(Color c)
        {
            // Alpha is forced to 1, so fading comes only from LateUpdate and from the ring's own
            // alpha.
            c.a = 1f;
            gameColor = c;
            hasGameColor = true;
        }

        // Our holder lives outside the gun's tree, so follow this component's state ourselves.
        private void OnEnable()
        {
            // Wakes styling so scale and color are rewritten; on the first enable rootGo is still
            // null because Unity calls OnEnable before Start.
            animating = true;
            if (rootGo != null) rootGo.SetActive(true);
        }

        private void OnDisable()
        {
            if (rootGo != null) rootGo.SetActive(false);
        }

        private void OnDestroy()
        {
            // Undoes this component's changes: it destroys its canvas, shows the blocks again and
            // re-enables the vanilla ring, while the shared holder stays.
            if (rootGo != null) Destroy(rootGo);
            if (blocksGroup != null) blocksGroup.alpha = 1f;
            if (gameRing != null) gameRing.enabled = true;
        }
    }
}

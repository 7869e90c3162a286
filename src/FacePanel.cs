/*
 * Adds a panel of cloned DONE buttons to the character editor. Its clicks, the mouse wheel and
 * drag checks become per-part tweaks of the face being edited. Each frame Update finds the handler
 * and the creator that has an input, loads saved extras for every face slot when a new handler
 * appears, builds the panel (retrying every half second) and refreshes its labels every quarter
 * second. Edits change the PartTweak entries and colour tokens FaceStore holds for the creator's
 * current PlayerFace, then FaceApply reapplies them to the spawned parts and Refresh redraws the
 * panel. Panels are cached per creator, and every action acts on the shared selected part index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Customizations {
    // While Edit Character is open, a group of buttons under DONE gives the selected face part
    // its own size, rotation, flip and order among the others, and sets HUD colours per face.
    internal class FacePanel : MonoBehaviour {
        /// <summary>
        /// Set in Awake, so it refers to the last FacePanel to wake.
        /// </summary>
        internal static FacePanel Instance;
        /// <summary>
        /// SizeStep is the size factor per wheel notch or SMALLER/BIGGER press. TurnStep is the
        /// degrees per turn and the grid that rotations snap to. FaceRadius is the world distance
        /// from the face centre within which the wheel and grabs act.
        /// </summary>
        private const float SizeStep = 1.05f, TurnStep = 5f, FaceRadius = 4.5f;

        /// <summary>
        /// Selector labels, indexed by part; the lookup clamps part to 0..3 so it always lands in
        /// this array.
        /// </summary>
        private static readonly string[] PartNames = { "EYES", "MOUTH", "DETAIL 1", "DETAIL 2" };

        /// <summary>
        /// The widgets of one built panel; a null root (destroyed with its scene) is how the rest
        /// of the class tells the panel must be built again.
        /// </summary>
        private class Ui {
            public RectTransform root;
            public RectTransform done;
            public Canvas canvas;
            public TextMeshProUGUI faceInfo;
            public Button selector;                    // cycles the part; label is the part's name
            public float selectorSize;                 // one font size that fits the part names
            public float colorSize;                    // and every colour name
            public Button resetAll;
            public readonly List<Button> partButtons = new List<Button>();
            public readonly List<Button> colorButtons = new List<Button>();
            /// <summary>
            /// Buttons whose label is recomputed on every Refresh: the part selector and each
            /// colour button.
            /// </summary>
            public readonly List<(Button, Func<string>)> live = new List<(Button, Func<string>)>();
        }
        /// <summary>
        /// Panels built so far, keyed by creator, so returning to a creator reuses its panel while
        /// its root still exists.
        /// </summary>
        private readonly Dictionary<CharacterCreator, Ui> uis = new Dictionary<CharacterCreator, Ui>();

        private Ui ui;
        private CharacterCreator creator;
        private CharacterCreatorItemEquipper equipper;
        private CharacterCreatorHandler lastHandler;
        /// <summary>
        /// Index of the selected face part; starts at the first part and is kept across creator
        /// switches.
        /// </summary>
        private int part = 0;
        /// <summary>
        /// Unscaled times before which Refresh and a panel build attempt are not run again; zero
        /// makes the next frame run them.
        /// </summary>
        private float nextRefresh, nextBuildTry;
        /// <summary>
        /// Keeps the missing-DONE warning to one log line for this component.
        /// </summary>
        private bool warnedNoDone;

        /// <summary>
        /// Read-only fallback for Refresh when the face has no stored extras, so displaying a face
        /// never creates an entry in FaceStore.
        /// </summary>
        private static readonly FaceExtras Defaults = new FaceExtras();
        /// <summary>
        /// Reflection lookups of non-public methods; each call site uses ?.Invoke, so a lookup that
        /// returned null turns that step into a no-op instead of throwing.
        /// </summary>
        private static readonly MethodInfo setOffset = AccessTools.Method(typeof(CharacterCreator), "SetOffset");
        private static readonly MethodInfo setFacePreset = AccessTools.Method(typeof(CharacterCreatorHandler), "SetFacePreset");
        private static readonly MethodInfo selectFace = AccessTools.Method(typeof(CharacterCreatorHandler), "SelectFace");
        /// <summary>
        /// Order of the colour buttons, filled two per row, left then right; its length of eight
        /// also sets the colour section's height in BuildUnder.
        /// </summary>
        private static readonly HudPart[] ColorOrder = {
            HudPart.Ammo, HudPart.Ring,
            HudPart.Bar, HudPart.BarBack, HudPart.BarDeplete, HudPart.Health,
            HudPart.Damage, HudPart.Heal
        };

        private void Awake() {
            Instance = this;
        }

        /// <summary>
        /// Order matters: a new handler is hooked first, then the active creator is tracked and the
        /// style and hint helpers ticked. Only with both a creator and an equipper does the panel
        /// get built, the wheel read and the labels refreshed.
        /// </summary>
        private void Update() {
            CharacterCreatorHandler h = CharacterCreatorHandler.instance;
            // a new handler: load every slot's saved extras and hook its creators
            if (h != null && h != lastHandler) {
                lastHandler = h;
                LoadAllPresets(h);
                CustomizationsPlugin.MoveOldColors(h);
                foreach (Transform child in h.transform) {
                    if (child.GetComponent<CharacterCreator>() != null && child.GetComponent<EditorOpenHook>() == null)
                        child.gameObject.AddComponent<EditorOpenHook>();
                }
            }
            // A different active creator (or none) drops the current panel reference so it is
            // looked up again for the new creator; the equipper is the one found under that
            // creator.
            CharacterCreator c = ActiveCreator(h);
            if (c != creator) {
                creator = c;
                equipper = c != null ? c.GetComponentInChildren<CharacterCreatorItemEquipper>() : null;
                ui = null;
                nextRefresh = 0;
            }
            // Both helpers are ticked every frame, with null or false telling them the editor is
            // not usable.
            EditorStyle.Tick(creator != null && equipper != null ? creator : null);
            LobbyHints.Tick(creator != null && equipper != null);
            if (creator == null || equipper == null) return;

            // Building is throttled to one attempt per 0.5 s of unscaled time, so a missing or
            // still zero-sized DONE is retried without searching every frame. A successful build
            // refreshes at once and tells EditorStyle the tools exist.
            if (ui == null || ui.root == null) {
                if (Time.unscaledTime >= nextBuildTry) {
                    nextBuildTry = Time.unscaledTime + 0.5f;
                    ui = GetUi(creator);
                    if (ui != null && ui.root != null) {
                        Refresh();
                        EditorStyle.ToolsBuilt(creator);
                    }
                    nextRefresh = 0;
                }
            }

            // Labels are refreshed at most every 0.25 s as well as after each edit, which picks up
            // changes made outside the panel such as drags.
            HandleWheel();
            if (Time.unscaledTime >= nextRefresh) {
                nextRefresh = Time.unscaledTime + 0.25f;
                Refresh();
            }
        }

        // The editor may open on a face section; select its part then
        internal void CreatorEnabled(CharacterCreator c) {
            // Adopting the creator here, before Update sees it, clears nextBuildTry so the build
            // is attempted on the next frame. A negative ShownPart keeps the current selection.
            try {
                // Creators without an input are not being edited, so their opening changes nothing
                // here.
                if (c == null || c.inputType == GeneralInput.InputType.None) return;
                CharacterCreatorItemEquipper eq = c.GetComponentInChildren<CharacterCreatorItemEquipper>();
                if (eq == null) return;
                if (c != creator) {
                    creator = c;
                    equipper = eq;
                    ui = null;
                    nextBuildTry = 0;
                }
                int shown = EditorStyle.ShownPart(c);
                if (shown >= 0) part = shown;

                nextRefresh = 0;
                EditorStyle.Opening(c);
                LobbyHints.Tick(true);
            } catch (Exception e) {
                // Any failure is logged and swallowed so opening the editor carries on.
                CustomizationsPlugin.Log.LogWarning("Edit Character open hook failed: " + e.Message);
            }
        }

        // every face slot gets its saved extras, not only the one being edited
        private static void LoadAllPresets(CharacterCreatorHandler h) {
            // Slot i's extras load under the key i.ToString(), and only for faces FaceStore has
            // nothing for yet, so extras already in memory are not replaced by the saved copy.
            if (h.playerFaces == null) return;
            for (int i = 0; i < h.playerFaces.Length; i++) {
                PlayerFace f = h.playerFaces[i];
                if (f != null && FaceStore.Get(f) == null) FaceStore.LoadFor(f, i.ToString());
            }
        }

        // The handler keeps a creator per player; the one being edited is active and has an input.
        private static CharacterCreator ActiveCreator(CharacterCreatorHandler h) {
            if (h == null) return null;
            // Only direct children are checked, and the first match wins if several creators are
            // active with an input.
            for (int i = 0; i < h.transform.childCount; i++) {
                CharacterCreator c = h.transform.GetChild(i).GetComponent<CharacterCreator>();
                if (c != null && c.gameObject.activeInHierarchy && c.inputType != GeneralInput.InputType.None) return c;
            }
            return null;
        }

        // --- clicks that belong to the face editor -----------------------------------------

        private Camera UiCamera() {
            // Screen-space overlay canvases take a null camera in RectTransformUtility, others
            // their world camera; with no panel built the result is null too.
            if (ui == null || ui.canvas == null || ui.canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return ui.canvas.worldCamera;
        }

        /// <summary>
        /// Inactive rects never count as under the pointer, so a hidden panel cannot block clicks.
        /// </summary>
        private bool PointerOver(RectTransform rt) {
            return rt != null && rt.gameObject.activeInHierarchy &&
                   RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition, UiCamera());
        }

        internal bool PointerOverButtons() {
            return ui != null && PointerOver(ui.root);
        }

        /// <summary>
        /// True only for the creator this panel tracks, and only once its panel is built.
        /// </summary>
        internal bool Owns(CharacterCreator c) {
            return c != null && c == creator && equipper != null && ui != null && ui.root != null;
        }

        // The part a mouse press could pick up: null when the selected part can't be edited.
        internal Transform DraggablePart() {
            // Body parts and empty slots return null, so a press can't pick them up.
            if (!PartEditable()) return null;
            return FaceApply.FindPart(equipper, part);
        }

        // Presses over the face buttons or DONE never grab; otherwise the press has to be near
        // the face or near the part itself.
        internal bool CanGrab(Vector2 mouse, Transform partTr) {
            // Example: with the face centre at (0,0), a press at (4,0) is within FaceRadius 4.5
            // and may grab; a press at (6,0) grabs only if the part itself is within 2.5 units.
            if (PointerOverButtons() || PointerOver(ui.done)) return false;
            float d = Vector2.Distance(mouse, FaceCentre());
            return d <= FaceRadius || Vector2.Distance(mouse, (Vector2)partTr.position) <= 2.5f;
        }

        internal void PartMoved() {
            // After a drag the copies are refreshed before the panel text.
            FaceApply.RefreshCopies(equipper);
            Refresh();
        }

        // CharacterCreator.SetOffset isn't public; the part's slot reference comes from FaceApply.
        internal static void SetOffset(CharacterCreator c, Vector2 offset, CharacterItem ci) {
            // The offset, the item's type and FaceApply's slot reference are passed in that order;
            // if the method was not found the call does nothing.
            setOffset?.Invoke(c, new object[] { offset, ci.itemType, FaceApply.SlotRef(ci) });
        }

        private Vector2 FaceCentre() {
            // The face centre is the item parent's position, or the equipper's own when there is
            // no item parent.
            if (equipper.itemParent != null) return equipper.itemParent.transform.position;
            return equipper.transform.position;
        }

        private void Select(int p) {
            // Re-selecting the current part skips the refresh.
            if (p == part) return;
            part = p;
            Refresh();
        }

        // Store the outgoing face, lock the incoming portrait, then load and spawn its face.
        internal void SwitchToSlot(int slot) {
            // Order is required: the outgoing face is written back to its old slot before that
            // portrait is released, the new portrait is locked before the creator points at it,
            // and the face spawns only after the handler is told of the selection. Out-of-range or
            // unchanged slots return with nothing touched.
            try {
                CharacterCreatorHandler h = CharacterCreatorHandler.instance;
                if (creator == null || equipper == null || h == null || h.playerFaces == null) return;
                if (slot < 0 || slot >= h.playerFaces.Length) return;

                int prevSlot = creator.portraitID;
                if (slot == prevSlot) return;

                // Only a valid previous slot is saved; its portrait is released either way.
                if (prevSlot >= 0 && prevSlot < h.playerFaces.Length) setFacePreset?.Invoke(h, new object[] { prevSlot, creator.currentPlayerFace });
                h.ReleasePortrait(prevSlot);
                h.LockPortrait(slot);
                creator.portraitID = slot;
                creator.currentPlayerFace = h.playerFaces[slot];
                // A negative playerID is passed as 0.
                selectFace?.Invoke(h, new object[] { Mathf.Max(0, creator.playerID), creator.currentPlayerFace, slot });
                equipper.SpawnPlayerFace(creator.currentPlayerFace);
                FaceApply.RefreshCopies(equipper);

                // Reopens whichever editor section was showing so its menu matches the newly
                // spawned face.
                CharacterCreatorButtonSpawner spawner = creator.GetComponent<CharacterCreatorButtonSpawner>();
                int shown = EditorStyle.ShownPart(creator);
                if (spawner != null && shown >= 0) spawner.OpenMenu(shown);
                EditorStyle.FaceSwitched(creator);
                Refresh();
            } catch (Exception e) {
                // The slot is logged one-based, so slot 0 is reported as face 1.
                CustomizationsPlugin.Log.LogWarning("Could not switch to saved face " + (slot + 1) + ": " + e);
            }
        }

        internal void SectionOpened(CharacterCreator c, int p) {
            // Sections outside the face parts, or on another creator, leave the selection alone.
            if (c != null && c == creator && p >= 0 && p < FaceExtras.Parts) Select(p);
        }

        private void SelectStep(int dir) {
            // Wraps both ways: with four parts, part 0 and dir -1 give (0 - 1 + 4) % 4 = 3, and
            // part 3 with dir 1 gives 0. A negative part is treated as 0 first.
            int p = (Mathf.Max(0, part) + dir + FaceExtras.Parts) % FaceExtras.Parts;
            Select(p);
        }

        // --- input ------------------------------------------------------------

        private void HandleWheel() {
            // Example: one notch up (scroll 1) makes the part 1.05 times bigger; with Shift the
            // same notch calls Turn(-5), the opposite way from the TURN LEFT button.
            float scroll = Input.mouseScrollDelta.y;
            // Near-zero scroll, a pointer over the panel or no main camera all leave the wheel to
            // the game.
            if (Mathf.Abs(scroll) < 0.01f) return;
            if (PointerOverButtons()) return;
            if (MainCam.instance == null || MainCam.instance.cam == null) return;

            Vector2 mouse = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
            // The mouse is converted to world space and must be within FaceRadius of the face
            // centre, so scrolling elsewhere in the editor is ignored.
            if (Vector2.Distance(mouse, FaceCentre()) > FaceRadius) return;

            // Shift turns the part; the plain wheel changes its size.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                Turn(-scroll * TurnStep);
            else
                Scale(Mathf.Pow(SizeStep, scroll));
        }

        private bool PartEditable() {
            // A part is editable only when one is selected, spawned and not a body part; every
            // edit action checks this first.
            return part >= 0 && FaceApply.FindPart(equipper, part) != null && !FaceApply.IsBodyPart(equipper, part);
        }

        private PartTweak EditPart() {
            // Creates the face's extras if needed, so the first edit of a face starts from
            // defaults.
            return FaceStore.GetOrCreate(creator.currentPlayerFace).Tweaks[part];
        }

        /// <summary>
        /// Shared tail of each part edit: reapply all stored tweaks to the spawned parts, then
        /// redraw the panel.
        /// </summary>
        private void Changed() {
            FaceExtras ex = FaceStore.Get(creator.currentPlayerFace);
            if (ex != null) FaceApply.ApplyAll(equipper, ex);

            Refresh();
        }

        private void Scale(float mult) {
            if (!PartEditable()) return;
            PartTweak e = EditPart();
            // Clamped to FaceExtras' range, so repeated presses stop at the limits.
            e.Scale = Mathf.Clamp(e.Scale * mult, FaceExtras.MinScale, FaceExtras.MaxScale);
            Changed();
        }

        private void Turn(float degrees) {
            if (!PartEditable()) return;
            PartTweak e = EditPart();
            // The sum is snapped to a multiple of TurnStep, then wrapped into [-180, 180).
            // Example: 175 + 5 = 180 snaps to 180 and wraps to -180; -178 + 5 = -173 snaps to
            // -175.
            float a = Mathf.Round((e.Rotation + degrees) / TurnStep) * TurnStep;
            e.Rotation = Mathf.Repeat(a + 180f, 360f) - 180f;
            Changed();
        }

        private void ToggleFlip() {
            if (!PartEditable()) return;
            PartTweak e = EditPart();
            e.Flip = !e.Flip;
            Changed();
        }

        private List<int> AdjustableByLayer(FaceExtras e) {
            // Non-body parts sorted by their Order value; OrderBy is stable, so equal orders keep
            // index order. A part's position in this list is the layer shown in the panel.
            return Enumerable.Range(0, FaceExtras.Parts).Where(i => !FaceApply.IsBodyPart(equipper, i)).OrderBy(i => e.Tweaks[i].Order).ToList();
        }

        private void MoveLayer(int dir) {
            if (!PartEditable()) return;
            FaceExtras e = FaceStore.GetOrCreate(creator.currentPlayerFace);
            List<int> parts = AdjustableByLayer(e);
            // Swaps Order values with the neighbour in that list; at either end nothing changes.
            // Example: parts [0,2,3] with orders 0,1,2 and part 2 with dir 1 give part 2 order 2
            // and part 3 order 1.
            int i = parts.IndexOf(part);
            int j = i + dir;
            if (i < 0 || j < 0 || j >= parts.Count) return;
            PartTweak mine = e.Tweaks[part];
            PartTweak other = e.Tweaks[parts[j]];
            (mine.Order, other.Order) = (other.Order, mine.Order);
            Changed();
        }

        private void CenterPart() {
            if (!PartEditable()) return;
            // Only the horizontal position is zeroed and the height kept; the stored offset passed
            // on is the new local position minus the item's own offset.
            Transform tr = FaceApply.FindPart(equipper, part);
            CharacterItem ci = tr.GetComponent<CharacterItem>();
            Vector3 lp = tr.localPosition;
            lp.x = 0f;
            tr.localPosition = lp;
            SetOffset(creator, lp - (Vector3)ci.offset, ci);
            FaceApply.RefreshCopies(equipper);
            Refresh();
        }

        private void ResetPart() {
            if (!PartEditable()) return;
            FaceExtras e = FaceStore.GetOrCreate(creator.currentPlayerFace);
            PartTweak p = e.Tweaks[part];
            // Restores size, rotation and flip, then returns the part to its default layer and
            // base position; colours and other parts are untouched.
            p.Scale = 1f; p.Rotation = 0f; p.Flip = false;
            DefaultLayer(e, part);
            PutBack(part);
            Changed();
        }

        // Resets every part; the colours are kept.
        private void ResetAll() {
            PlayerFace f = creator.currentPlayerFace;
            if (f == null) return;
            FaceExtras prev = FaceStore.Get(f);
            FaceExtras e = new FaceExtras();
            // Colours are copied across before the fresh extras replace the old ones, so RESET
            // FACE keeps them.
            if (prev != null) Array.Copy(prev.Colors, e.Colors, e.Colors.Length);
            FaceStore.Set(f, e);
            // Every part slot is put back at its base position; PutBack skips empty and body
            // slots.
            for (int i = 0; i < FaceExtras.Parts; i++) PutBack(i);
            Changed();
        }

        private void PutBack(int p) {
            Transform tr = FaceApply.FindPart(equipper, p);
            if (tr == null || FaceApply.IsBody(tr.gameObject)) return;
            CharacterItem ci = tr.GetComponent<CharacterItem>();
            if (ci == null) return;
            // The base position is the item's offset times the equipper's scaleM, and the stored
            // offset goes back to zero.
            tr.localPosition = ci.offset * equipper.scaleM;
            SetOffset(creator, Vector2.zero, ci);
        }

        // Puts a part back at its index position among the others and renumbers the order.
        private static void DefaultLayer(FaceExtras e, int p) {
            // Example with four parts: resetting part 2 while the others are ordered [3,0,1]
            // inserts it after the count of lower indices (0 and 1, so 2), giving [3,0,2,1];
            // orders 0..3 are then reassigned along that list.
            List<int> rest = Enumerable.Range(0, FaceExtras.Parts).Where(i => i != p).OrderBy(i => e.Tweaks[i].Order).ToList();
            rest.Insert(rest.Count(i => i < p), p);
            for (int i = 0; i < rest.Count; i++) e.Tweaks[rest[i]].Order = i;
        }

        private string ColorToken(HudPart k) {
            FaceExtras e = creator != null ? FaceStore.Get(creator.currentPlayerFace) : null;
            // Null when the face has no extras; HudColors.Label receives that null for an unset
            // colour.
            return e != null ? e.Colors[(int)k] : null;
        }

        private void CycleColor(HudPart k) {
            // Colour clicks only change the stored token; the Run wrapper refreshes the labels
            // afterwards.
            FaceExtras e = FaceStore.GetOrCreate(creator.currentPlayerFace);
            if (e == null) return;
            e.Colors[(int)k] = HudColors.Next(k, e.Colors[(int)k]);
        }

        private void ResetColors() {
            FaceExtras e = FaceStore.Get(creator.currentPlayerFace);
            if (e == null) return;
            // Every token is cleared to null; a face with no extras has nothing to reset.
            for (int i = 0; i < e.Colors.Length; i++) e.Colors[i] = null;
        }

        // Never let a click throw out of its handler.
        private void Run(Action a) {
            try {
                // The refresh after each action is what updates colour labels, since the colour
                // actions don't refresh themselves.
                a();
                Refresh();
            } catch (Exception e) {
                CustomizationsPlugin.Log.LogWarning("Face editor button failed: " + e);
            }
        }

        // --- the button group -------------------------------------------------

        private void Refresh() {
            if (ui == null || ui.root == null || creator == null) return;
            // Reading through Defaults shows default values for a face without extras without
            // creating any.
            FaceExtras e = FaceStore.Get(creator.currentPlayerFace) ?? Defaults;
            Transform tr = part >= 0 ? FaceApply.FindPart(equipper, part) : null;
            // Three cases: body parts and empty slots get a set message and disabled part buttons;
            // otherwise the line shows scale, rotation, layer position out of the adjustable
            // count, and FLIPPED when set. Example: scale 1.1025, rotation -15, second of three
            // layers reads "FACE  1.10x  -15°  LAYER 2/3".
            bool body = tr != null && FaceApply.IsBody(tr.gameObject);
            bool editable = tr != null && !body;
            string info;
            if (body) {
                info = "FACE  BODY SHAPE - LEFT AS IS";
            } else if (tr == null) {
                info = "FACE  NOTHING ON THIS PART";
            } else {
                PartTweak p = e.Tweaks[part];
                List<int> layers = AdjustableByLayer(e);
                int layer = layers.IndexOf(part);
                info = "FACE  " + p.Scale.ToString("0.00", CultureInfo.InvariantCulture) + "x  " +
                       string.Format("{0}°  LAYER {1}/{2}", p.Rotation.ToString("0", CultureInfo.InvariantCulture), layer + 1, layers.Count) +
                       (p.Flip ? "  FLIPPED" : "");
            }
            SetText(ui.faceInfo, info);

            // Interactable is written only when it differs; RESET FACE is not in this list and
            // stays clickable.
            foreach (Button b in ui.partButtons) {
                if (b != null && b.interactable != editable) b.interactable = editable;
            }

            foreach ((Button b, Func<string> text) in ui.live) {
                if (b == null) continue;
                string s = text();
                // The selector and colour buttons use sizes measured at build time so the font
                // does not jump as labels change; other live buttons fit their own rect. Nothing
                // is redone when the text is unchanged.
                float size = b == ui.selector ? ui.selectorSize : ui.colorButtons.Contains(b) ? ui.colorSize : 0f;
                foreach (TMP_Text t in b.GetComponentsInChildren<TMP_Text>(true)) {
                    if (t.text == s) continue;
                    t.text = s;
                    if (size > 0f) {
                        t.enableAutoSizing = false;
                        t.fontSize = size;
                    } else {
                        FitText(t, t.rectTransform.rect.height * 0.8f);
                    }
                }
                // Legacy UI Text children get the same label without sizing.
                foreach (UnityEngine.UI.Text t in b.GetComponentsInChildren<UnityEngine.UI.Text>(true)) {
                    if (t.text != s) t.text = s;
                }
            }
        }

        /// <summary>
        /// Resizes only when the text actually changes.
        /// </summary>
        private static void SetText(TMP_Text t, string s) {
            if (t == null || t.text == s) return;
            t.text = s;
            FitText(t, t.rectTransform.rect.height * 0.8f);
        }

        // Measures the text at a large size, then scales the font down to fit its rect.
        internal static void FitText(TMP_Text t, float maxSize) {
            if (t == null) return;
            Rect r = t.rectTransform.rect;
            // Zero-sized rects and empty text are left as they are.
            if (r.width <= 0f || r.height <= 0f || string.IsNullOrEmpty(t.text)) return;
            t.enableAutoSizing = false;
            float orig = t.fontSize;
            const float discover = 100f;
            t.fontSize = discover;
            // Measured unbounded at size 100; a failed measure falls back to the smaller of the
            // old size and maxSize.
            Vector2 pref = t.GetPreferredValues(t.text, float.PositiveInfinity, float.PositiveInfinity);
            if (pref.x <= 0f || pref.y <= 0f || float.IsInfinity(pref.x)) {
                t.fontSize = Mathf.Min(orig, maxSize);
                return;
            }
            // Text size scales linearly, so 100 × available / measured is the size that just fits
            // each axis. Example: rect 200×40, maxSize 32, measured 500×120 gives min(32, 40,
            // 33.3) = 32; the result is never below 1.
            t.fontSize = Mathf.Max(1f, Mathf.Min(maxSize, discover * r.width / pref.x, discover * r.height / pref.y));
        }

        // One font size for all the labels: the smallest that fits each of them.
        private static void SameSize(IEnumerable<Button> buttons, float maxFrac) {
            List<TMP_Text> all = buttons.Where(b => b != null)
                .SelectMany(b => b.GetComponentsInChildren<TMP_Text>(true)).ToList();
            // Each label is fitted on its own, the smallest fitted size among non-empty labels is
            // taken, and every label, empty ones included, gets it with auto-sizing off; if all
            // labels are empty each keeps its own fit.
            float size = float.MaxValue;
            foreach (TMP_Text t in all) {
                FitText(t, t.rectTransform.rect.height * maxFrac);
                if (!string.IsNullOrEmpty(t.text)) size = Mathf.Min(size, t.fontSize);
            }
            if (size == float.MaxValue) return;
            foreach (TMP_Text t in all) { t.enableAutoSizing = false; t.fontSize = size; }
        }

        private Ui GetUi(CharacterCreator c) {
            // A cached panel is reused while its root exists; otherwise a new one is built and
            // cached. A build that throws is logged and returns null, which Update retries later.
            if (uis.TryGetValue(c, out Ui u) && u.root != null) return u;
            Ui ui = null;
            try {
                ui = Build(c);
            } catch (Exception e) {
                CustomizationsPlugin.Log.LogWarning("Could not add the face buttons under DONE: " + e);
            }
            if (ui != null) uis[c] = ui;
            return ui;
        }

        internal static Button FindDone(CharacterCreator c) {
            // Two passes over buttons, inactive ones included: first one whose serialized onClick
            // calls Finish or EndCustomization, then one whose label trims to DONE or SAVE in any
            // case.
            Button[] all = c.GetComponentsInChildren<Button>(true);
            // The wired-up one first
            foreach (Button b in all) {
                Button.ButtonClickedEvent e = b.onClick;
                for (int i = 0; i < e.GetPersistentEventCount(); i++) {
                    string m = e.GetPersistentMethodName(i);
                    if (m == "Finish" || m == "EndCustomization") return b;
                }
            }
            foreach (Button b in all) {
                TMP_Text t = b.GetComponentInChildren<TMP_Text>(true);
                string text = t != null && t.text != null ? t.text.Trim() : "";
                if (text.Equals("DONE", StringComparison.OrdinalIgnoreCase) ||
                    text.Equals("SAVE", StringComparison.OrdinalIgnoreCase)) return b;
            }
            return null;
        }

        // The bounding box of a container's active children, in another transform's space.
        private static bool ChildBounds(Transform container, RectTransform space, out Rect r) {
            // Only active RectTransform children count; each one's four corners are mapped into
            // space and folded into the min/max. Returns false with a default rect when none
            // count.
            r = default;
            bool any = false;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            Vector3[] corners = new Vector3[4];
            foreach (Transform c in container) {
                if (!c.gameObject.activeSelf) continue;
                RectTransform rt = c as RectTransform;
                if (rt == null) continue;
                rt.GetWorldCorners(corners);
                foreach (Vector3 w in corners) {
                    Vector3 p = space.InverseTransformPoint(w);
                    minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                    minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
                }
                any = true;
            }
            if (any) r = Rect.MinMaxRect(minX, minY, maxX, maxY);
            return any;
        }

        private Ui Build(CharacterCreator c) {
            Button done = FindDone(c);
            // Without DONE no panel is built; the warning is logged once and Update keeps retrying
            // every half second.
            if (done == null) {
                if (!warnedNoDone) {
                    warnedNoDone = true;
                    CustomizationsPlugin.Log.LogWarning("Couldn't find the DONE button in the face editor; the face buttons can't be added.");
                }
                return null;
            }
            // DONE's scale is set to its resting value for the measurement and restored in finally
            // even if the build fails.
            RectTransform doneRt = (RectTransform)done.transform;
            // build from DONE at its resting scale, not mid-animation
            Vector3 prev = doneRt.localScale;
            doneRt.localScale = Pop.RestScale(done.gameObject);
            try {
                return BuildUnder(c, done);
            } finally {
                if (doneRt != null) doneRt.localScale = prev;
            }
        }

        private Ui BuildUnder(CharacterCreator c, Button done) {
            RectTransform doneRt = (RectTransform)done.transform;
            RectTransform parent = (RectTransform)doneRt.parent;
            // Layout is forced first so DONE's corners reflect the current frame. Corners 0 and 2
            // are bottom-left and top-right; min/max keeps the box correct even under a negative
            // scale.
            Canvas.ForceUpdateCanvases();
            Vector3[] corners = new Vector3[4];
            doneRt.GetWorldCorners(corners);
            Vector3 minL = parent.InverseTransformPoint(corners[0]);
            Vector3 maxL = parent.InverseTransformPoint(corners[2]);
            float doneX = Mathf.Min(minL.x, maxL.x);
            float doneRight = Mathf.Max(minL.x, maxL.x);
            float doneY = Mathf.Min(minL.y, maxL.y);
            float doneH = Mathf.Abs(maxL.y - minL.y);
            float doneW = doneRight - doneX;
            // A DONE under one unit in either size, such as one not laid out yet, aborts the build
            // so Update retries.
            if (doneW < 1f || doneH < 1f) return null;

            Canvas rootCanvas = done.GetComponentInParent<Canvas>();
            if (rootCanvas != null) rootCanvas = rootCanvas.rootCanvas;
            // Overlay canvases need a null camera; otherwise the canvas camera, the game's main
            // camera or Camera.main, in that order.
            Camera cam = rootCanvas == null || rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : rootCanvas.worldCamera != null ? rootCanvas.worldCamera
                : MainCam.instance != null ? MainCam.instance.cam
                : Camera.main;

            // the screen's bottom-left corner in the parent's space
            float screenLeft = doneX - doneW * 6f;
            float screenBottom = doneY - doneH * 20f;
            // When mapping the screen's pixel origin into the parent succeeds, it replaces the
            // rough estimate of six DONE widths left and twenty DONE heights down.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, Vector2.zero, cam, out Vector2 sp)) {
                screenLeft = sp.x;
                screenBottom = sp.y;
            }
            // the group stops before the item grid
            float gridX = doneRight + doneW * 3f;
            // The right limit defaults to three DONE widths past DONE's right edge, and becomes
            // the left edge of the active item buttons when that lies right of DONE's left edge.
            Transform items = c.transform.Find("Canvas/Items");
            if (items != null && ChildBounds(items, parent, out Rect itemBounds) && itemBounds.xMin > doneX)
                gridX = itemBounds.xMin;

            // Sizes derive from DONE: buttons are 68% of its height capped at 30, so DONE 50 tall
            // gives 20.4; panel width is DONE's width but at least 200, split into two columns
            // with a 6-unit gap.
            const float pad = 10f, colG = 6f;
            float panelW = Mathf.Max(doneW, 200f);
            float colW = (panelW - colG) / 2f;
            float panelH = Mathf.Min(doneH, 30f) * 0.68f;
            float rowG = panelH * 0.28f;
            float headH = panelH * 1.15f;
            float bandGap = panelH * 0.35f;
            float bandPad = panelH * 0.9f;
            float maxW = panelW;

            float minLeft = screenLeft + pad;
            float maxRight = gridX - pad;
            float scale0 = 1f;
            // If the gap between the screen edge and the item grid is narrower than the panel, the
            // panel is scaled down, never below half; 150 units free for a 200-wide panel gives
            // 0.75. It is then centred under DONE and clamped into that gap.
            if (maxRight - minLeft < maxW) scale0 = Mathf.Max(0.5f, (maxRight - minLeft) / maxW);
            float groupX = Mathf.Clamp((doneX + doneRight) / 2f - maxW * scale0 / 2f,
                minLeft,
                Mathf.Max(minLeft, maxRight - maxW * scale0));
            float groupRight = groupX + maxW;

            float selectorH = panelH * 1.15f;
            float sectionGap = rowG * 1.8f;
            // Part section: heading, selector row and five button rows (four tool rows plus the
            // reset row). Colour section: heading plus (8 + 1) / 2 + 1 = 5 rows, four of colours
            // and one for RESET COLORS.
            float partsH = headH + bandGap + selectorH + sectionGap + 5f * (panelH + rowG);
            int colorRows = (ColorOrder.Length + 1) / 2 + 1;
            float colorsH = headH + bandGap + colorRows * (panelH + rowG);
            float groupH = partsH + bandPad + colorsH;
            // The top edge sits 14 units below DONE's bottom; the top-left pivot makes children
            // extend downward from there.
            float groupTop = doneY - 14f;

            GameObject go = new GameObject("Customizations.FaceButtons", typeof(RectTransform), typeof(LayoutElement));
            go.layer = done.gameObject.layer;
            // ignoreLayout keeps any layout group on DONE's parent from moving the panel, and as
            // last sibling it draws over its siblings.
            go.GetComponent<LayoutElement>().ignoreLayout = true;
            RectTransform root = (RectTransform)go.transform;
            root.SetParent(parent, false);
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
            root.pivot = new Vector2(0f, 1f);
            root.sizeDelta = new Vector2(groupRight - groupX, groupH);
            root.localPosition = new Vector3(groupX, groupTop, 0f);
            root.SetAsLastSibling();

            // shrink further if the group would run past the bottom of the screen
            float toolScale = scale0;
            // If the scaled panel would cross the bottom screen edge plus padding, the scale drops
            // to what fits, clamped to 0.5..1, and never rises above scale0.
            if (groupTop - groupH * toolScale < screenBottom + pad)
                toolScale = Mathf.Min(toolScale, Mathf.Clamp((groupTop - screenBottom - pad) / groupH, 0.5f, 1f));
            root.localScale = new Vector3(toolScale, toolScale, 1f);

            var ui = new Ui { root = root, canvas = rootCanvas, done = doneRt };

            float col2X = colW + colG;                // second column's x

            // Clones are made under this inactive holder so they stay inactive while their
            // components are stripped; the holder is destroyed in finally even if a clone fails.
            GameObject holder = new GameObject("hold");
            holder.SetActive(false);
            Button resetColors;
            try {
                ui.faceInfo = Heading(done, holder, root, "FACE", 0f, 0f, panelW, headH, doneH);
                float y = headH + bandGap;
                // Arrows are 1.35 times as wide as tall; the selector fills the width between them
                // and, like the right arrow, steps forward.
                float arrowW = selectorH * 1.35f;
                Button previousTool = Copy(done, holder, root, "<", () => SelectStep(-1), false, 0f, y, arrowW, selectorH, doneH);
                Button selector = Copy(done, holder, root, "", () => SelectStep(1), false, arrowW + colG, y,
                    panelW - 2f * (arrowW + colG), selectorH, doneH);
                Button nextTool = Copy(done, holder, root, ">", () => SelectStep(1), false, panelW - arrowW, y, arrowW, selectorH, doneH);
                selector.gameObject.name = "Customizations Selector";
                previousTool.gameObject.name = nextTool.gameObject.name = "Customizations Arrow";
                ui.selector = selector;
                // The selector label follows part on each Refresh.
                Live(ui, selector, () => PartNames[Mathf.Clamp(part, 0, 3)]);
                y += selectorH + sectionGap;
                ui.partButtons.Add(Tool("SMALLER", () => Scale(1f / SizeStep), true, 0f, y));
                ui.partButtons.Add(Tool("BIGGER", () => Scale(SizeStep), true, col2X, y));
                y += panelH + rowG;
                ui.partButtons.Add(Tool("TURN LEFT", () => Turn(TurnStep), true, 0f, y));
                ui.partButtons.Add(Tool("TURN RIGHT", () => Turn(-TurnStep), true, col2X, y));
                y += panelH + rowG;
                ui.partButtons.Add(Tool("SEND BACK", () => MoveLayer(-1), false, 0f, y));
                ui.partButtons.Add(Tool("BRING FRONT", () => MoveLayer(1), false, col2X, y));
                y += panelH + rowG;
                ui.partButtons.Add(Tool("FLIP", ToggleFlip, false, 0f, y));
                ui.partButtons.Add(Tool("CENTER", CenterPart, false, col2X, y));
                y += panelH + rowG;
                ui.partButtons.Add(Tool("RESET PART", ResetPart, false, 0f, y));
                ui.resetAll = Tool("RESET FACE", ResetAll, false, col2X, y);
                // Jumps to the precomputed colour section start, so both sections line up with the
                // heights used for groupH.
                y = partsH + bandPad;
                Heading(done, holder, root, "TEXT AND BAR COLORS", 0f, y, panelW, headH, doneH);
                y += headH + bandGap;
                // Even indices go in the left column, odd ones in the right and then move down a
                // row; k is declared per iteration, so each button's closures keep their own HUD
                // part.
                for (int i = 0; i < ColorOrder.Length; i++) {
                    HudPart k = ColorOrder[i];
                    Button col = Tool("", () => CycleColor(k), false, (i % 2 == 0 ? 0f : col2X), y);
                    Live(ui, col, () => HudColors.Label(k, ColorToken(k)));
                    ui.colorButtons.Add(col);
                    if (i % 2 == 1) y += panelH + rowG;
                }
                // An odd count would leave a half row, so y moves down before the reset row.
                if (ColorOrder.Length % 2 == 1) y += panelH + rowG;
                resetColors = Copy(done, holder, root, "RESET COLORS", ResetColors, false, 0f, y, panelW, panelH, doneH);
            } finally {
                Destroy(holder);
            }

            // The live labels change, so fix their sizes now from every text they can show.
            TMP_Text selectorText = ui.selector.GetComponentInChildren<TMP_Text>(true);
            if (selectorText != null) {
                selectorText.text = "DETAIL 2";
                FitText(selectorText, selectorText.rectTransform.rect.height * 0.8f);
                ui.selectorSize = selectorText.fontSize;
                selectorText.text = "";
            }
            // The tool buttons, RESET FACE and RESET COLORS share one size.
            SameSize(ui.partButtons.Concat(new[] { ui.resetAll, resetColors }), 0.8f);
            ui.colorSize = float.MaxValue;
            for (int i = 0; i < ui.colorButtons.Count && i < ColorOrder.Length; i++) {
                TMP_Text ct = ui.colorButtons[i].GetComponentInChildren<TMP_Text>(true);
                if (ct == null) continue;
                foreach (string label in HudColors.AllLabels(ColorOrder[i])) {
                    ct.text = label;
                    FitText(ct, ct.rectTransform.rect.height * 0.8f);
                    ui.colorSize = Mathf.Min(ui.colorSize, ct.fontSize);
                }
                ct.text = "";
            }
            // Zero tells Refresh to fit colour labels individually when nothing could be measured.
            if (ui.colorSize == float.MaxValue) ui.colorSize = 0f;

            // Logs DONE's box, the limits used and the final panel placement and scale.
            CustomizationsPlugin.Log.LogInfo($"Face buttons added under '{done.name}' (x {doneX:F0}..{doneRight:F0}, {doneW:F0} x {doneH:F0}) in '{parent.name}': " +
                $"group x {groupX:F0}..{groupX + maxW * toolScale:F0}, item grid at {gridX:F0}, screen left {screenLeft:F0} bottom {screenBottom:F0}, " +
                $"top {groupTop:F0}, {groupH * toolScale:F0} tall, scale {toolScale:F2}; buttons {colW:F0} x {panelH:F0}.");
            return ui;

            // Helper for a half-width tool button in one column, reusing DONE, the holder and the
            // sizes captured above.
            Button Tool(string text, Action act, bool repeat, float x, float y) {
                return Copy(done, holder, root, text, act, repeat, x, y, colW, panelH, doneH);
            }
        }

        private static void Live(Ui ui, Button b, Func<string> text) { ui.live.Add((b, text)); }

        // A clone of DONE, stripped of its click handlers, localisation, animation and layout
        // drivers, sized to w x h in DONE's units and placed at (x, -y) under root.
        private Button Copy(Button done, GameObject holder,
                            RectTransform root, string text,
                            Action action, bool repeat,
                            float x, float y, float w, float h, float doneH) {
            RectTransform doneRt = (RectTransform)done.transform;
            // The clone starts under the inactive holder so none of its copied behaviours run
            // before being removed.
            GameObject go = UnityEngine.Object.Instantiate(done.gameObject, holder.transform);
            go.name = "Customizations " + (text.Length > 0 ? text : "setting");

            RectTransform rt = (RectTransform)go.transform;
            // The clone's scale is DONE's times h / doneH, and its size is divided by that scale
            // so it spans w × h in root's units. Example: DONE 40 tall at scale 1 with h 20 gives
            // scale 0.5 and sizeDelta (2w, 40).
            float k = h / doneH;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.localScale = doneRt.localScale * k;
            float us = Mathf.Abs(rt.localScale.y) > 1e-6f ? Mathf.Abs(rt.localScale.y) : 1f;
            rt.sizeDelta = new Vector2(w / us, h / us);

            Button b = go.GetComponent<Button>();
            // A fresh onClick drops DONE's serialized handlers; event triggers, behaviours whose
            // type name contains Locali, and Pop animations are removed immediately so none act on
            // the copy.
            b.onClick = new Button.ButtonClickedEvent();
            foreach (EventTrigger et in go.GetComponentsInChildren<EventTrigger>(true))
                UnityEngine.Object.DestroyImmediate(et);
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (mb != null && mb.GetType().Name.IndexOf("Locali", StringComparison.OrdinalIgnoreCase) >= 0)
                    UnityEngine.Object.DestroyImmediate(mb);
            foreach (Pop p in go.GetComponentsInChildren<Pop>(true))
                UnityEngine.Object.DestroyImmediate(p);
            // Repeat buttons act while held through HoldRepeat, others on click; both go through
            // Run.
            if (repeat) {
                var hold = go.AddComponent<HoldRepeat>();
                hold.Init(() => Run(action));
            } else {
                b.onClick.AddListener(() => Run(action));
            }
            // Layout drivers are removed so the stretch below is not overridden.
            foreach (ContentSizeFitter csf in go.GetComponentsInChildren<ContentSizeFitter>(true))
                UnityEngine.Object.DestroyImmediate(csf);
            foreach (LayoutGroup lg in go.GetComponentsInChildren<LayoutGroup>(true))
                UnityEngine.Object.DestroyImmediate(lg);

            float pxH = h / us * 0.16f;   // labels never touch a button's edge
            float pxW = h / us * 0.14f;
            // Every child is stretched to fill the button with identity scale and rotation; text
            // children are inset by a fraction of the height, others fill it edge to edge.
            foreach (var child in go.GetComponentsInChildren<RectTransform>(true)) {
                if (child == rt) continue;
                bool isText = child.GetComponent<TMP_Text>() != null ||
                              child.GetComponent<UnityEngine.UI.Text>() != null;
                Stretch(child, isText ? pxH : 0f, isText ? pxW : 0f);
            }

            // TMP labels are centred on one line, overflowing instead of wrapping, then fitted to
            // at most 60% of the height.
            foreach (TMP_Text t in go.GetComponentsInChildren<TMP_Text>(true)) {
                t.richText = true;
                t.enableWordWrapping = false;
                t.overflowMode = TextOverflowModes.Overflow;
                t.alignment = TextAlignmentOptions.Center;
                t.margin = Vector4.zero;
                t.text = text;
                FitText(t, h / us * 0.6f);
            }
            // Legacy Text uses best fit, capped by its own font size and 62% of the height.
            foreach (UnityEngine.UI.Text t in go.GetComponentsInChildren<UnityEngine.UI.Text>(true)) {
                t.text = text;
                t.alignment = TextAnchor.MiddleCenter;
                t.resizeTextForBestFit = true;
                t.resizeTextMinSize = 1;
                t.resizeTextMaxSize = Mathf.Max(1, Mathf.Min(t.fontSize, Mathf.RoundToInt(h / us * 0.62f)));
            }
            // Placed only after stripping, with y measured downward from root's top-left pivot,
            // then activated.
            rt.SetParent(root, false);
            rt.localPosition = new Vector3(x, -y, 0f);
            go.SetActive(true);

            // auto-size may shrink labels inside their buttons but never grow them past the fit
            foreach (TMP_Text t in go.GetComponentsInChildren<TMP_Text>(true)) {
                // Refitted once active, when rects are final; the fitted size becomes auto-size's
                // maximum with a minimum of 1.
                FitText(t, h / us * 0.6f);
                float fit = t.fontSize;
                t.enableAutoSizing = true;
                t.fontSizeMin = 1;
                t.fontSizeMax = fit;
            }

            // DONE's hierarchy is logged once per game session, on the first copy made.
            if (!loggedDone) {
                loggedDone = true;
                LogLayout(done.transform, "");
            }
            return b;
        }

        /// <summary>
        /// Static, so shared by every FacePanel.
        /// </summary>
        private static bool loggedDone;

        // Everything under the edit screen with its placement.
        internal static void DumpEditor(CharacterCreator c) {
            // Logs the screen size, then the creator's hierarchy.
            ManualLogSource log = CustomizationsPlugin.Log;
            log.LogInfo($"EDITOR> screen {Screen.width}x{Screen.height}");
            DumpNode(c.transform, "", 0, log);
        }

        private static void DumpNode(Transform t, string indent, int depth, ManualLogSource log) {
            // Stops seven levels below the starting node.
            if (depth > 7) return;
            StringBuilder sb = new StringBuilder();
            sb.Append("EDITOR> ").Append(indent).Append(t.name).Append(t.gameObject.activeSelf ? "" : " (off)");
            // Lists component type names, leaving out the Transform and CanvasRenderer that every
            // UI node has.
            var comps = t.GetComponents<Component>().Where(x => x != null && !(x is Transform) && !(x is CanvasRenderer))
                .Select(x => x.GetType().Name);
            sb.Append(" [").Append(string.Join(",", comps)).Append("]");
            Vector3[] corners = new Vector3[4];
            // UI nodes report their screen rectangle from world corners; other nodes report
            // renderer bounds on screen with sorting layer and order when a renderer and main
            // camera exist, else local position and scale.
            if (t is RectTransform rt) {
                Canvas cv = t.GetComponentInParent<Canvas>();
                Camera cam = cv == null || cv.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                    ? null : cv.rootCanvas.worldCamera;
                rt.GetWorldCorners(corners);
                Vector2 sMin = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
                Vector2 sMax = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
                sb.Append($" scr ({sMin.x:F0},{sMin.y:F0})-({sMax.x:F0},{sMax.y:F0})" +
                          $" rect {rt.rect.width:F0}x{rt.rect.height:F0} pos {rt.anchoredPosition.x:F0},{rt.anchoredPosition.y:F0}" +
                          $" scale {t.localScale.x:F2}");
            } else {
                Renderer rd = t.GetComponent<Renderer>();
                if (rd != null && MainCam.instance != null && MainCam.instance.cam != null) {
                    Vector2 bl = MainCam.instance.cam.WorldToScreenPoint(rd.bounds.min);
                    Vector2 tr = MainCam.instance.cam.WorldToScreenPoint(rd.bounds.max);
                    sb.Append($" world scr ({bl.x:F0},{bl.y:F0})-({tr.x:F0},{tr.y:F0}) order {rd.sortingLayerName}/{rd.sortingOrder}");
                } else sb.Append($" pos {t.localPosition.x:F2},{t.localPosition.y:F2} scale {t.localScale.x:F2}");
            }
            Canvas own = t.GetComponent<Canvas>();
            if (own != null) sb.Append($" canvas {own.renderMode} order {own.sortingLayerName}/{own.sortingOrder} plane {own.planeDistance:F0}");
            UnityEngine.UI.Image img = t.GetComponent<UnityEngine.UI.Image>();
            if (img != null) sb.Append($" img '{(img.sprite != null ? img.sprite.name : "-")}' {img.type} #{ColorUtility.ToHtmlStringRGBA(img.color)}");
            TMP_Text txt = t.GetComponent<TMP_Text>();
            if (txt != null) sb.Append($" text '{txt.text}' {txt.fontSize:F0} #{ColorUtility.ToHtmlStringRGBA(txt.color)} font {(txt.font != null ? txt.font.name : "-")}");
            GridLayoutGroup gg = t.GetComponent<GridLayoutGroup>();
            if (gg != null) sb.Append($" grid cell {gg.cellSize.x:F0}x{gg.cellSize.y:F0} gap {gg.spacing.x:F0} cols {gg.constraintCount} {gg.constraint}");
            HorizontalOrVerticalLayoutGroup ho = t.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (ho != null) sb.Append($" layout gap {ho.spacing:F0}");
            log.LogInfo(sb.ToString());
            // Under a grid layout only the first three children are dumped, followed by a count of
            // the rest; other parents list every child.
            int shown = 0;
            foreach (Transform c in t) {
                if (shown++ >= 3 && t.GetComponent<GridLayoutGroup>() != null) {
                    log.LogInfo("EDITOR> " + indent + "  ... " + (t.childCount - 3) + " more");
                    break;
                }
                DumpNode(c, indent + "  ", depth + 1, log);
            }
        }

        private static void LogLayout(Transform t, string indent) {
            // Indent grows by two per level, so this stops after seven levels.
            if (indent.Length > 12) return;
            RectTransform rt = t as RectTransform;
            string comps = string.Join(",", t.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(c => c.GetType().Name));
            string rect = rt != null ? $" rect {rt.rect.width:F0}x{rt.rect.height:F0} anchors ({rt.anchorMin.x:F2},{rt.anchorMin.y:F2})-({rt.anchorMax.x:F2},{rt.anchorMax.y:F2}) scale {t.localScale.x:F2}" : "";
            TMP_Text tm = t.GetComponent<TMP_Text>();
            string txt = tm != null ? $" text '{tm.text}' size {tm.fontSize:F1} auto {tm.enableAutoSizing}" : "";
            CustomizationsPlugin.Log.LogInfo($"DONE layout: {indent}{t.name} [{comps}]{rect}{txt}");
            foreach (Transform c in t) LogLayout(c, indent + "  ");
        }

        /// <summary>
        /// A heading is a DONE copy stripped to a label: images hidden and not raycast targets,
        /// hover and effect behaviours and the Button removed, the label centred, white and fitted.
        /// The returned label may be null.
        /// </summary>
        private TextMeshProUGUI Heading(Button done, GameObject holder, RectTransform root, string text, float x, float y, float w, float h, float doneH) {
            Button b = Copy(done, holder, root, text, () => { }, false, x, y, w, h, doneH);
            GameObject go = b.gameObject;
            go.name = "Customizations Heading";
            foreach (UnityEngine.UI.Image image in go.GetComponentsInChildren<UnityEngine.UI.Image>(true)) { image.enabled = false; image.raycastTarget = false; }
            foreach (HoverEvent hover in go.GetComponentsInChildren<HoverEvent>(true)) Destroy(hover);
            foreach (ToolFx fx in go.GetComponentsInChildren<ToolFx>(true)) DestroyImmediate(fx);
            foreach (ScaleShake shake in go.GetComponentsInChildren<ScaleShake>(true)) DestroyImmediate(shake);
            UnityEngine.Object.DestroyImmediate(b);
            TextMeshProUGUI label = go.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null) {
                label.alignment = TextAlignmentOptions.Center;
                label.raycastTarget = false; label.color = Color.white;
                FitText(label, label.rectTransform.rect.height * 0.8f);
            }
            return label;
        }

        private static void Stretch(RectTransform rt, float padX, float padY) {
            // Fills the parent inset by the given amounts: padX on left and right, padY on top and
            // bottom.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(padX, padY); rt.offsetMax = new Vector2(-padX, -padY);
            rt.localScale = Vector3.one; rt.localRotation = Quaternion.identity;
        }
    }
}

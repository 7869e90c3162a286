using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace Customizations
{
    /// <summary>
    /// Restyles the Edit Character screen from UI components already in the game:
    /// rounded translucent cards, rounded tiles, the player's colour for the highlight,
    /// the SelectedDot and the save button, category tabs whose highlight slides between
    /// them, a brief pop-in for the cards and a staggered reveal for the tiles.
    /// Purely cosmetic: if anything unexpected is found the vanilla layout stays.
    /// The layout only looks at the screen shape, so the left card, the item grid, the avatar,
    /// the saved-face squares, the credit and the hint fit the same way on any screen ratio.
    /// </summary>
    internal static class EditorStyle
    {
        // ---- palette ---------------------------------------------------------
        // A translucent panel with a faint light edge, flat icon tiles on the
        // panel colour, and the player's colour only on the parts that mark a
        // state (highlight frame, selected tile, save button).
        private static readonly Color PanelColor = new Color(0.07f, 0.08f, 0.105f, 0.84f);
        private static readonly Color EdgeColor  = new Color(1f, 1f, 1f, 0.07f);
        private static readonly Color TabColor   = new Color(0.15f, 0.16f, 0.20f, 0.96f);
        private static readonly Color TabText    = new Color(0.70f, 0.72f, 0.77f, 1f);
        private static readonly Color TileColor  = new Color(0.16f, 0.17f, 0.21f, 1f);
        private static readonly Color ToolColor  = new Color(0.14f, 0.15f, 0.19f, 0.96f);
        private const float PanelRadius = 12f;
        private const float TileRadius = 7f;
        private const float Pad = 12f;          // gap between the window edge and the cards, gap between cards
        private const float LeftW = 280f;       // width of the left card
        private const float ColumnGap = 40f;    // between the left card and the grid, so the avatar is never under the items
        private const float TabH = 26f;
        private const float TabGap = 8f;
        private const float CellGap = 4f;
        private const float CardH = 215f;        // the left card height
        private const float DemoH = 168f;        // the avatar card height
        private const float DemoGap = 12f;       // gap between the avatar card and the items card
        private const float SlotMax = 26f;       // largest saved-face square
        private const float SlotGap = 4f;        // gap between two saved-face squares
        private const string Credit = "Dialed by: <b>MineRen</b>";
        // ---- entrance timing ---------------------------------------------------
        // The cards pop in first, then the saved faces, the tabs and the tools
        // one after another.
        private const float CardDelay = 0.08f;
        private const float RevealStart = 0.16f, RevealStep = 0.022f, RevealTime = 0.26f;
        /// <summary>
        /// Frame time is unscaled, so a menu at timescale 0 still animates, and it is capped at
        /// 1/30 s, so a 0.2 s hitch moves every animation by only about 0.033 s instead of jumping
        /// to its end.
        /// </summary>
        internal static float Dt { get { return Mathf.Min(Time.unscaledDeltaTime, 1f / 30f); } }

        private sealed class State
        {
            public CharacterCreator c;
            public CharacterCreatorButtonSpawner spawner;
            public RectTransform canvas, items, categories, toggler, done, hint;
            public GridLayoutGroup grid;
            public Transform faces;                 // the Faces object (avatar overlay)
            public RectTransform backdrop, leftPanel, gridPanel, highlight;
            public bool ok, open;
            public bool styledTools;
            public int activeTab;
            public bool cascade;
            public float top;
            public float gridX, gridTop, gridW;
            public float tile;                       // step between two grid cells
            public int cols = 16;
            // the selection frame travels with a back-out slide when it changes tab
            public Vector2 hlFrom, hlTo, hlCur, hlSize;
            /// <summary>
            /// Slide progress from 0 to 1; 1 means at rest.
            /// </summary>
            public float hlP = 1f;
            public bool hlSet;
            // the items card grows while the grid gets longer instead of blinking
            public float gpFrom, gpTo, gpCur;
            public float gpP = 1f;
            public bool gpSet;
            // ---- saved faces / colours / controller ---------------------------
            public readonly List<FaceSlot> slots = new List<FaceSlot>();
            public Color accent;
            // the entrance timing is driven from the per-frame tick (no coroutines),
            // so timescale-0 menus and slow frames all animate the same way
            public float openedAt;
            public float clock;
            public int revealNext;
            public float left;                   // the left card's left edge, for the saved-face squares
            public int measureWait;              // frames left to let the new layout settle before measuring
            public RectTransform slotsRoot;
            public int slotPress = -1;
            /// <summary>
            /// Until Layout runs, 99 rows means no paging.
            /// </summary>
            public int visibleRows = 99;         // how many rows the grid card shows
            public int pagedPart = -1;           // which list the row offset belongs to
            public int lastNav = -1;             // the selection the last time we looked (controller)
            public float nextSlotsCheck;
            // the avatar card under the grid
            public RectTransform demo;
            // a scrollbar on the right of the grid at the mouse wheel's speed
            public RectTransform scrollTrack, scrollThumb;
            public int rowOffset;
            public int totalRows;
            // the credit line over the items card
            public TextMeshProUGUI credit;
        }
        private static CharacterCreator current;
        private static readonly Dictionary<CharacterCreator, State> states = new Dictionary<CharacterCreator, State>();
        /// <summary>
        /// The open section per screen; −1 until one is shown.
        /// </summary>
        private static readonly Dictionary<CharacterCreator, int> shownParts = new Dictionary<CharacterCreator, int>();
        // the screen is being opened: restyle and animate it in
        internal static void Opening(CharacterCreator c)
        {
            State prev;
            // Clearing current makes the next Tick treat the screen as new, and the closed flag
            // makes it run Open again.
            if (c != null && states.TryGetValue(c, out prev)) prev.open = false;   // re-open: animate in again
            current = null;
            Tick(c);
        }

        /// <summary>Runs once per frame while the Edit Character screen is open.</summary>
        internal static void Tick(CharacterCreator c)
        {
            try
            {
                if (c != current)
                {
                    State dead;
                    // A different screen becoming current marks the old one closed, so it animates
                    // in again when it returns.
                    if (current != null && states.TryGetValue(current, out dead)) dead.open = false;
                    current = c;
                }
                if (c == null) return;
                State s;
                if (!states.TryGetValue(c, out s)) states[c] = s = new State { c = c };

                if (!s.open)                                        // (re)opened: always animate in
                {
                    s.open = true;
                    Open(s);
                }
                else
                {
                    s.clock += Dt;
                }
                // Find runs once per opening. A screen that failed it keeps its vanilla look until
                // it is opened again.
                if (!s.ok) return;

                // Retried each frame until the face buttons exist.
                if (!s.styledTools) StyleTools(s);
                // Runs every frame so the small face copies and the hint stay hidden if the game
                // turns them back on.
                HideExtras(s);
                if (s.cascade) { s.cascade = false; Cascade(s, 0.05f); }
                ScrollInput(s);
                SlotInput(s);
                UpdateHighlight(s);
                UpdateGridPanel(s);
                // the selected square gains its dot once the player gets there
                if (Time.unscaledTime >= s.nextSlotsCheck)
                {
                    s.nextSlotsCheck = Time.unscaledTime + 0.5f;
                    UpdateSlots(s);
                }
            }
            catch (Exception ex) { if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Editor restyle failed: " + ex); }
        }

        // ---- restyling -------------------------------------------------------

        /// <summary>A category tab opened: remember the tab so we never parse button names.</summary>
        internal static void TabOpened(CharacterCreatorButtonSpawner sp, int id)
        {
            CharacterCreator c = sp != null ? sp.GetComponent<CharacterCreator>() : null;
            State s;
            // There are four tabs, so the index is kept in 0..3.
            if (c != null && states.TryGetValue(c, out s)) s.activeTab = Mathf.Clamp(id, 0, 3);
        }

        /// <summary>A section opened: remember which section (and which of its lists) is showing.</summary>
        internal static void SectionShown(CharacterCreatorButtonSpawner sp, CharacterItemType target, int slotNr)
        {
            CharacterCreator c = sp != null ? sp.GetComponent<CharacterCreator>() : null;
            if (c == null) return;
            int part = FaceExtras.PartIndex(target, slotNr);
            shownParts[c] = part;
            if (FacePanel.Instance != null) FacePanel.Instance.SectionOpened(c, part);
        }

        internal static int ShownPart(CharacterCreator c) { int p; return c != null && shownParts.TryGetValue(c, out p) ? p : -1; }

        /// <summary>The items were rebuilt: the tiles that were just built get the look and the reveal.</summary>
        internal static void ItemsRebuilt(CharacterCreatorButtonSpawner sp, int part)
        {
            try
            {
                CharacterCreator c = sp != null ? sp.GetComponent<CharacterCreator>() : null;
                State s;
                if (c != null && states.TryGetValue(c, out s) && s.ok && s.open)
                {
                    // Two ticks must pass before LowestTile is trusted, so the GridLayoutGroup has
                    // placed the new children first.
                    s.measureWait = 2;                    // pose the list first; the card is grown near the end
                    // The row offset belongs to one list. A different list starts at the top; the
                    // same list keeps its place.
                    if (part != s.pagedPart)
                    {
                        s.pagedPart = part;               // a different list: start at the top
                        s.rowOffset = 0;
                    }
                    // Paging must come before Cascade. Cascade only pops active tiles, so only the
                    // visible window animates.
                    ApplyPaging(s);                        // the new tiles come in for real
                    Cascade(s, 0.03f);
                }
            }
            catch (Exception ex)
            {
                if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Item cascade failed: " + ex.Message);
            }
        }

        /// <summary>The player switched to another saved face: redraw the squares.</summary>
        internal static void FaceSwitched(CharacterCreator c)
        {
            State s;
            if (c != null && states.TryGetValue(c, out s) && s.ok) UpdateSlots(s);
        }

        /// <summary>The face buttons were built: style them if the screen is already open.</summary>
        internal static void ToolsBuilt(CharacterCreator c)
        {
            try
            {
                State s;
                if (c != null && states.TryGetValue(c, out s) && s.ok && s.open && !s.styledTools) StyleTools(s);
            }
            catch (Exception ex) { if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Face button style failed: " + ex); }
        }

        // caps the number of warnings written to the log
        private static int errors;

        // ---- layout ----------------------------------------------------------

        private static void Open(State s)
        {
            if (!Find(s)) return;
            Layout(s);
            Style(s);
            try { MakeSlots(s); }
            catch (Exception ex) { if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Saved-face squares failed: " + ex); }
            // Cleared so the face buttons are styled and revealed again on every opening.
            s.styledTools = false;
            s.openedAt = Time.unscaledTime;
            s.clock = 0f;
            s.measureWait = 2;
            // the cards pop in first, then the saved faces, the tabs and SAVE one after another
            Pop.Run(s.leftPanel.gameObject, CardDelay, 0.45f);
            Pop.Run(s.faces.gameObject, CardDelay, 0.45f);
            Pop.Run(s.gridPanel.gameObject, CardDelay, 0.45f);
            if (s.demo != null) Pop.Run(s.demo.gameObject, CardDelay, 0.45f);
            if (s.credit != null) Pop.Run(s.credit.gameObject, CardDelay, 0.45f);
            var kids = new List<(GameObject go, Vector3? rest)>();
            // A square's rest scale is its k, because squares are full tiles scaled down to the
            // row.
            foreach (FaceSlot f in s.slots) if (f.tile != null) kids.Add((f.tile.gameObject, new Vector3(f.k, f.k, 1f)));
            for (int i = 0; i < s.categories.childCount; i++) kids.Add((s.categories.GetChild(i).gameObject, null));
            kids.Add((s.done.gameObject, null));
            for (int i = 0; i < kids.Count; i++)
                Pop.Run(kids[i].go, RevealStart + i * RevealStep, RevealTime, kids[i].rest ?? RestOf(kids[i].go));
            int squares = s.slots.Count;
            // The squares come first and then the tabs in the reveal list, so slot count + active
            // tab is the picked tab's own index. The frame pops at the same moment as its tab.
            Pop.Run(s.highlight.gameObject, RevealStart + (squares + Mathf.Clamp(s.activeTab, 0, 3)) * RevealStep, RevealTime);
            // RevealTools continues the stagger after these entries.
            s.revealNext = kids.Count;
            // the tiles already in the list come in; any other list arrives by paging
            Cascade(s, 0.2f);
        }

        /// <summary>
        /// Pops in every active child of the tool row, continuing the staggered
        /// reveal where the entrance left off.
        /// </summary>
        private static void RevealTools(State s, Transform root)
        {
            // Carries on the entrance stagger. With 8 squares, 4 tabs and SAVE, the next slot is
            // 0.16 + 13 × 0.022 = 0.446 s after opening. If the buttons appear at clock 0.30, the
            // first one waits 0.146 s; if they appear after 0.446 s, they start at once.
            float delay = Mathf.Max(0f, RevealStart + s.revealNext * RevealStep - s.clock);
            int i = 0;
            foreach (Transform ch in root)
            {
                // Inactive buttons are skipped and not counted, so the stagger has no gaps.
                if (!ch.gameObject.activeSelf) continue;
                Pop.Run(ch.gameObject, delay + i * RevealStep, RevealTime, RestOf(ch.gameObject));
                i++;
            }
        }

        private static Vector3? RestOf(GameObject go)                 // the scale a Pop pass returns to
        {
            ToolFx fx = go.GetComponent<ToolFx>();
            if (fx != null && fx.Inited) return Vector3.one * fx.BaseScale;
            if (go.GetComponent<ScaleShake>() != null) return null;    // over a ScaleShake: leave the transform alone
            return Pop.RestScale(go);
        }

        private static bool Find(State s)
        {
            CharacterCreator c = s.c;
            s.canvas = c.transform.Find("Canvas") as RectTransform;
            s.spawner = c.GetComponent<CharacterCreatorButtonSpawner>();
            s.faces = c.transform.Find("Faces");
            if (s.canvas != null)
            {
                s.items = s.canvas.Find("Items") as RectTransform;
                s.categories = s.canvas.Find("Categories") as RectTransform;
                s.toggler = s.canvas.Find("Toggler") as RectTransform;
            }
            Button d = FacePanel.FindDone(c);
            s.done = d != null ? (RectTransform)d.transform : null;
            s.hint = s.toggler != null ? s.toggler.Find("Dragging") as RectTransform : null;
            s.grid = s.items != null ? s.items.GetComponent<GridLayoutGroup>() : null;

            // The toggler and the hint are optional; everything else must be present.
            s.ok = s.canvas != null && s.items != null && s.categories != null && s.done != null
                   && s.grid != null && s.faces != null && s.spawner != null;
            // Shares the warning counter and logs only while fewer than three warnings have been
            // written.
            if (!s.ok && errors++ < 3)
                CustomizationsPlugin.Log.LogWarning("Edit Character screen isn't laid out as expected; keeping the game's own look.");
            return s.ok;
        }

        private static Camera Cam(State s)
        {
            Canvas c = s.canvas.GetComponent<Canvas>();
            return c != null && c.worldCamera != null ? c.worldCamera : (MainCam.instance != null ? MainCam.instance.cam : Camera.main);
        }

        private static Vector2 Local(State s, Vector2 screen)        // screen pixel -> canvas units (y up, canvas centre)
        {
            Vector2 l;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(s.canvas, screen, Cam(s), out l);
            return l;
        }

        /// <summary>
        /// Anchors sit at the centre, so left and top are canvas-centre coordinates, y up. With
        /// pivotCentre, left 100, top 50, w 200, h 40 put the centre at (200, 30).
        /// </summary>
        private static void Place(RectTransform rt, RectTransform canvas, float left, float top, float w, float h, bool pivotCentre = false)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = pivotCentre ? new Vector2(0.5f, 0.5f) : new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(w, h);
            Vector3 pos = pivotCentre ? new Vector3(left + w * 0.5f, top - h * 0.5f, 0f) : new Vector3(left, top, 0f);
            rt.position = canvas.TransformPoint(pos);
            // z is zeroed so the rect stays on the canvas plane.
            Vector3 lp = rt.localPosition; lp.z = 0f; rt.localPosition = lp;
        }

        /// <summary>
        /// Moves the rect so that its centre lands on the point, whatever its pivot.
        /// </summary>
        private static void PlaceCentre(RectTransform rt, RectTransform canvas, float x, float y)
        {
            // The offset from pivot to rect centre is added, so the centre lands on (x, y) for any
            // pivot or size.
            rt.position = canvas.TransformPoint(new Vector3(x, y, 0f)) + (rt.position - rt.TransformPoint(rt.rect.center));
        }

        private static int ItemCount(State s)
        {
            int n = 0;
            GameObject skip = s.spawner.sourceButton;
            foreach (Transform ch in s.items)
                if (ch.gameObject.activeSelf && !(skip != null && ch.gameObject == skip)) n++;
            return n;
        }

        private static int MaxItems()
        {
            CharacterCreatorItemLoader l = CharacterCreatorItemLoader.instance;
            // With no loader, 120 is used as the longest list.
            if (l == null) return 120;
            return Mathf.Max(l.eyes != null ? l.eyes.Length : 0, Mathf.Max(l.mouths != null ? l.mouths.Length : 0, l.accessories != null ? l.accessories.Length : 0));
        }

        /// <summary>
        /// GridHeight counts only active tiles, so after paging it measures the visible window. An
        /// empty grid still counts as one row. 50 tiles in 16 columns with a 47 step give 4 × 47 −
        /// 4 = 184.
        /// </summary>
        private static float GridHeight(State s) { return Mathf.CeilToInt(Mathf.Max(1, ItemCount(s)) / (float)s.cols) * s.tile - CellGap; }

        /// <summary>
        /// All dimensions are derived from the screen's canvas-unit size,
        /// so on any ratio the left card, the item grid with its tabs and the avatar all
        /// fit the window, without spilling into each other.
        /// </summary>
        private static void Layout(State s)
        {
            // The screen corners are mapped into canvas space, so every size below is in canvas
            // units whatever the canvas scaler does.
            Vector2 lo = Local(s, Vector2.zero), hi = Local(s, new Vector2(Screen.width, Screen.height));
            float w = hi.x - lo.x, h = hi.y - lo.y;                          // screen size in canvas units

            // 43 is used when the grid has no usable cell size.
            float cell = s.grid.cellSize.x > 1f ? s.grid.cellSize.x : 43f;
            s.tile = cell + CellGap;

            s.top = lo.y + h * 0.90f;
            float gridTop = s.top - TabH - 16f, gridBottom = lo.y + h * 0.15f;
            // the avatar card sits under the grid, so the grid fits fewer rows
            // instead of cutting an item in half at the window
            float reserve = gridTop - (gridBottom + DemoH + DemoGap + 12f);
            // Example at 1920×1080 units with a 47 step: top 432, grid top 390, grid bottom −378,
            // reserve 390 − (−186) = 576, and (576 + 4) / 47 gives 12 rows. Never fewer than 3.
            s.visibleRows = Mathf.Max(3, Mathf.FloorToInt((reserve + CellGap) / s.tile));
            // the grid takes most of the window (square-ish tiles); leftover width is centred
            int maxCols = Mathf.Clamp(Mathf.FloorToInt((w - ColumnGap * 2f - LeftW - ColumnGap + CellGap) / s.tile), 8, 20);
            // At least 14 columns, or enough that the longest list fits in the visible rows. With
            // 120 items over 12 rows that is 10, so 14 wins, and gridW is 14 × 47 − 4 = 654.
            s.cols = Mathf.Clamp(Mathf.Max(14, Mathf.CeilToInt(MaxItems() / (float)s.visibleRows)), 8, maxCols);
            s.gridW = s.cols * s.tile - CellGap;

            float cardW = LeftW + ColumnGap + s.gridW;
            float cardX = (lo.x + hi.x) * 0.5f;                              // centred
            // A card width of 280 + 40 + 654 = 974 centred on 0 puts the left edge at −487 and the
            // grid at −167.
            s.left = cardX - cardW * 0.5f;
            s.gridX = s.left + LeftW + ColumnGap;
            gridTop = s.gridTop = s.top - TabH - 16f;

            // Category row over the grid: four equal tabs, a tab gap apart.
            GridLayoutGroup cl = s.categories.GetComponent<GridLayoutGroup>();
            // Tabs are at most 130 wide. A 654 grid gives (654 − 24) / 4 = 157.5, so 130; the
            // 544-wide row is left-aligned over the grid.
            float tabW = Mathf.Min(130f, (s.gridW - TabGap * (4 - 1)) / 4f);
            if (cl != null)
            {
                cl.cellSize = new Vector2(tabW, TabH);
                cl.spacing = new Vector2(TabGap, 0f);
                cl.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                cl.constraintCount = 4;
                cl.childAlignment = TextAnchor.UpperLeft;
            }
            Place(s.categories, s.canvas, s.gridX, s.top, tabW * 4f + TabGap * (4 - 1), TabH);

            s.grid.spacing = new Vector2(CellGap, CellGap);
            s.grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            s.grid.constraintCount = s.cols;
            s.grid.childAlignment = TextAnchor.UpperLeft;
            Place(s.items, s.canvas, s.gridX, s.gridTop, s.gridW, GridHeight(s));

            // avatar in the middle of the left card
            float avatarY = s.top - CardH * 0.5f;                            // the left card's middle
            const float facesDy = 6f;                                        // nudged up a little
            float xc = s.left + LeftW * 0.5f;
            // Only x and y follow the card; the avatar keeps its own z.
            Vector3 fp = s.canvas.TransformPoint(new Vector3(xc, avatarY + facesDy, 0f));
            s.faces.position = new Vector3(fp.x, fp.y, s.faces.position.z);

            // SAVE under the avatar, centred in the left card
            float cardBottom = s.top - CardH;
            s.done.sizeDelta = new Vector2(216f, 34f);
            PlaceCentre(s.done, s.canvas, xc, cardBottom - 12f - 34f * 0.5f);

            HideExtras(s);

            // ---- drawn cards ------------------------------------------------
            if (s.backdrop == null) s.backdrop = Backdrop(s.canvas);
            if (s.leftPanel == null) s.leftPanel = Panel(s.backdrop, "Customizations.LeftCard");
            if (s.gridPanel == null) s.gridPanel = Panel(s.backdrop, "Customizations.ItemsCard");
            if (s.demo == null)
            {
                s.demo = Panel(s.backdrop, "Customizations.HudDemo");
                HudDemo demo = s.demo.gameObject.AddComponent<HudDemo>();
                var firstEq = s.c.GetComponentInChildren<CharacterCreatorItemEquipper>();
                demo.Init(s.c, s.faces != null ? s.faces.Find("PlayerScaler") : null, firstEq != null ? firstEq.scaleM : 1f);
            }

            // The credit line over the items card's right corner, the name in a bold font when one is loaded.
            if (s.credit == null)
            {
                GameObject go = new GameObject("Customizations.Credit", typeof(RectTransform));
                go.layer = s.backdrop.gameObject.layer;
                go.transform.SetParent(s.backdrop, false);
                s.credit = go.AddComponent<TextMeshProUGUI>();
                TMP_Text proto = s.done.GetComponentInChildren<TMP_Text>(true);
                // The credit borrows the save label's font.
                if (proto != null) s.credit.font = proto.font;
                s.credit.richText = true;
                s.credit.text = CreditText(s.credit.font);
                s.credit.fontSize = 15f;
                s.credit.color = Color.white;
                s.credit.alignment = TextAlignmentOptions.BottomRight;
                s.credit.enableWordWrapping = false;
                s.credit.overflowMode = TextOverflowModes.Overflow;
                s.credit.raycastTarget = false;
            }
            RectTransform cr = s.credit.rectTransform;
            cr.anchorMin = cr.anchorMax = new Vector2(0.5f, 0.5f);
            cr.pivot = new Vector2(1f, 0f);
            cr.sizeDelta = new Vector2(320f, 22f);
            // The credit's right edge ends 4 units inside the items card's right edge at gridX +
            // gridW + 12. Its bottom sits 6 units above the card's top at top + 12.
            cr.position = s.canvas.TransformPoint(new Vector3(s.gridX + s.gridW + 12f - 4f, s.top + 12f + 6f, 0f));
            Vector3 crl = cr.localPosition; crl.z = 0f; cr.localPosition = crl;

            // Paging runs before the card is measured, so the first height matches the visible
            // rows.
            ApplyPaging(s);                          // decide now which tiles belong in the list
            // Centre pivot: the top edge is at top + 12 and the height is CardH + 12, so the
            // bottom lands on top − CardH, where SAVE is placed below.
            Place(s.leftPanel, s.canvas, s.left, s.top + 12f, LeftW, CardH + 12f, true);
            // The items card snaps to its new height instead of animating.
            s.gpSet = false;                         // re-measure for the new screen
            UpdateGridPanel(s);
            if (s.highlight == null)
            {
                s.highlight = Rounded(s.backdrop, "Customizations.TabHighlight", 13f, Color.white);
                s.highlight.anchorMin = s.highlight.anchorMax = new Vector2(0.5f, 0.5f);
                s.highlight.pivot = new Vector2(0.5f, 0.5f);
            }
            s.highlight.SetAsLastSibling();          // above the other drawn cards
            s.hlSet = false;                         // the frame slides to its first tab

            CustomizationsPlugin.Log.LogInfo(string.Format(
                "Edit Character restyled: screen {0:F0} x {1:F0} units, {2} columns, left card at {3:F0}, items at {4:F0}, top {5:F0}.", w, h, s.cols, s.left, s.gridX, s.top));
        }

        /// <summary>
        /// A translucent card look: rounded tiles, the player's colour on the parts
        /// that mark a state - the highlight frame, the SelectedDot on the equipped
        /// tile, the save button - and dark rounded category tabs.
        /// </summary>
        private static void Style(State s)
        {
            // A negative player id falls back to skin 0. If the skin can't be read, orange is
            // used.
            try { s.accent = PlayerSkinBank.GetPlayerSkinColors(Mathf.Max(0, s.c.playerID)).color; }
            catch { s.accent = new Color(1f, 0.55f, 0.15f); }    // an orange if the skin can't be read
            s.accent.a = 1f;

            // Layout must run before Style, because the highlight is created in Layout.
            s.highlight.GetComponent<Image>().color = s.accent;
            Image flatImg = s.items.GetComponent<Image>();
            if (flatImg != null) flatImg.enabled = false;
            flatImg = s.categories.GetComponent<Image>();
            if (flatImg != null) flatImg.enabled = false;

            foreach (Transform cat in s.categories)
            {
                ProceduralImage cp = cat.GetComponent<ProceduralImage>();
                MakeRounded(cp, 13f, TabColor);
                foreach (TMP_Text t in cat.GetComponentsInChildren<TMP_Text>(true))
                {
                    t.color = TabText;
                    t.fontSize = 13f;
                }
            }

            // The source button is styled too, so tiles later copied from it start with the look.
            if (s.spawner.sourceButton != null) StyleTile(s, s.spawner.sourceButton.transform);
            foreach (Transform item in s.items) StyleTile(s, item);

            Color acc = new Color(s.accent.r, s.accent.g, s.accent.b, 0.92f);
            MakeRounded(s.done.GetComponent<ProceduralImage>(), 17f, acc);
            foreach (TMP_Text t in s.done.GetComponentsInChildren<TMP_Text>(true)) { t.color = Color.white; t.text = "SAVE"; }
            Interactive(s.done.gameObject, acc, Color.Lerp(acc, Color.white, 0.22f));
        }

        /// <summary>
        /// Gives a button the ToolFx press and hover behaviour with its hover tint from a
        /// colour pair. The button's "Image" child, its hover events and its colour
        /// transition are switched off.
        /// </summary>
        private static void Interactive(GameObject go, Color normal, Color hover)
        {
            Transform bg = go.transform.Find("Image");
            Image raw = bg != null ? bg.GetComponent<Image>() : null;
            if (raw != null) { raw.enabled = false; raw.raycastTarget = false; }
            foreach (HoverEvent he in go.GetComponents<HoverEvent>())
            {
                // Empty events replace the vanilla hover handlers, and the colour transition is
                // turned off, so ToolFx alone drives hover.
                he.enterEvent = new UnityEngine.Events.UnityEvent();
                he.exitEvent = new UnityEngine.Events.UnityEvent();
            }
            Button b = go.GetComponent<Button>();
            if (b != null) b.transition = Selectable.Transition.None;
            ToolFx fx = go.GetComponent<ToolFx>();
            if (fx == null) fx = go.AddComponent<ToolFx>();
            fx.Init(go.GetComponent<ProceduralImage>(), normal, hover);
        }

        private static void StyleTile(State s, Transform tile)
        {
            ProceduralImage pi = tile.GetComponent<ProceduralImage>();
            if (pi == null) return;
            MakeRounded(pi, TileRadius, TileColor);
            HoverEventColor hover = tile.GetComponent<HoverEventColor>();
            if (hover != null) hover.hoverColor = Color.Lerp(TileColor, s.accent, 0.35f);
            Transform dot = tile.Find("SelectedDot");
            ProceduralImage dp = dot != null ? dot.GetComponent<ProceduralImage>() : null;
            if (dp != null)
            {
                MakeRounded(dp, TileRadius, s.accent);
                dp.BorderWidth = 3f;
            }
        }

        /// <summary>
        /// The face buttons under the toggler, dressed like the save button.
        /// Runs once per screen, as soon as they exist.
        /// </summary>
        private static void StyleTools(State s)
        {
            Transform root = s.toggler != null ? s.toggler.Find("Customizations.FaceButtons") : null;
            if (root == null) return;
            s.styledTools = true;

            foreach (Button b in root.GetComponentsInChildren<Button>(true))
            {
                RectTransform brt = (RectTransform)b.transform;
                // A radius of half the height makes a pill.
                MakeRounded(b.GetComponent<ProceduralImage>(), brt.rect.height * 0.5f, ToolColor);
                foreach (TMP_Text t in b.GetComponentsInChildren<TMP_Text>(true)) t.color = Color.white;
                Interactive(b.gameObject, ToolColor, Color.Lerp(ToolColor, s.accent, 0.45f));
            }
            foreach (TextMeshProUGUI icon in root.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (icon.GetComponentInParent<Button>() == null) icon.color = Color.white;
            RevealTools(s, root);
        }

        // ---- drawing ---------------------------------------------------------

        /// <summary>
        /// Makes a ProceduralImage a rounded shape: a uniform radius, no border and the given colour.
        /// </summary>
        private static void MakeRounded(ProceduralImage pi, float radius, Color color)
        {
            if (pi == null) return;
            // Set only when it differs, so an existing modifier and its settings are kept.
            if (pi.ModifierType != typeof(UniformModifier)) pi.ModifierType = typeof(UniformModifier);
            UniformModifier um = pi.GetComponent<UniformModifier>();
            if (um != null) um.Radius = radius;
            pi.BorderWidth = 0f;
            pi.color = color;
        }

        private static RectTransform Rounded(RectTransform parent, string name, float radius, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            ProceduralImage pi = go.AddComponent<ProceduralImage>();
            pi.raycastTarget = false;
            MakeRounded(pi, radius, color);
            return rt;
        }

        private static RectTransform Backdrop(RectTransform canvas)
        {
            // Its own Canvas with overrideSorting draws one sort order under the screen's canvas.
            // Being the last sibling therefore doesn't put the cards over the buttons. Without a
            // parent Canvas, the order is −1.
            GameObject go = new GameObject("Customizations.Backdrop", typeof(RectTransform), typeof(Canvas));
            go.layer = canvas.gameObject.layer;
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(canvas, false);
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;   // full canvas
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            rt.SetAsLastSibling();
            Canvas panel = canvas.GetComponent<Canvas>();
            Canvas c = go.GetComponent<Canvas>();
            // Sibling order doesn't decide drawing here; the sort order does.
            c.overrideSorting = true;                               // drawn just behind the screen's own canvas
            if (panel != null) { c.sortingLayerID = panel.sortingLayerID; c.sortingOrder = panel.sortingOrder - 1; }
            else c.sortingOrder = -1;
            return rt;
        }

        /// <summary>
        /// A card: a translucent panel so most of the map still shows, with a faint
        /// light edge for contrast over the map.
        /// </summary>
        private static RectTransform Panel(RectTransform canvas, string name)
        {
            RectTransform card = Rounded(canvas, name, PanelRadius, PanelColor);
            RectTransform edge = Rounded(card, "Edge", PanelRadius, EdgeColor);
            edge.anchorMin = Vector2.zero; edge.anchorMax = Vector2.one;
            edge.offsetMin = edge.offsetMax = Vector2.zero;
            edge.GetComponent<ProceduralImage>().BorderWidth = 1.5f;
            return card;
        }

        // ---- the sliding selection frame ---------------------------------------

        private static void UpdateHighlight(State s)
        {
            if (s.highlight == null || s.categories.childCount == 0) return;
            RectTransform sel = s.categories.GetChild(Mathf.Clamp(s.activeTab, 0, s.categories.childCount - 1)) as RectTransform;
            if (sel == null) return;

            Vector2 targetPos = s.canvas.InverseTransformPoint(sel.TransformPoint(sel.rect.center));
            // 3 units larger than the tab on every side.
            s.hlSize = sel.rect.size + new Vector2(6f, 6f);
            // The first placement snaps to the tab with no slide.
            if (!s.hlSet) { s.hlCur = s.hlTo = s.hlFrom = targetPos; s.hlP = 1f; s.hlSet = true; }
            else if ((targetPos - s.hlTo).sqrMagnitude > 0.25f) { s.hlFrom = s.hlCur; s.hlTo = targetPos; s.hlP = 0f; }
            if (s.hlP < 1f)
            {
                s.hlP = Mathf.MoveTowards(s.hlP, 1f, Dt / 0.35f);
                // EaseOutBack overshoots past 1, hence the unclamped lerp. A slide lasts 0.35 s.
                s.hlCur = Vector2.LerpUnclamped(s.hlFrom, s.hlTo, Pop.EaseOutBack(s.hlP));
            }
            s.highlight.sizeDelta = s.hlSize;
            s.highlight.position = s.canvas.TransformPoint(new Vector3(s.hlCur.x, s.hlCur.y, 0f));
            for (int i = 0; i < s.categories.childCount; i++)     // the tab's words turn white while picked
                foreach (TMP_Text t in s.categories.GetChild(i).GetComponentsInChildren<TMP_Text>(true))
                {
                    // Colour is written only when it differs, so unchanged labels aren't touched
                    // every frame.
                    Color text = i == s.activeTab ? Color.white : TabText;
                    if (t.color != text) t.color = text;
                }
        }

        private static void UpdateGridPanel(State s)
        {
            if (s.gridPanel == null) return;
            float gridH = GridHeight(s);
            float target = TabH + 16f + gridH + 24f;                   // the tabs, the grid and the padding
            if (s.measureWait > 0) s.measureWait--;                    // the layout has to settle before we look
            else if (LowestTile(s, out float lowest))
                target = Mathf.Max(target, s.top + 12f - lowest + 12f);
            // The first measurement snaps. Later changes over 0.5 units animate over 0.40 s from
            // the current height.
            if (!s.gpSet) { s.gpFrom = s.gpTo = s.gpCur = target; s.gpP = 1f; s.gpSet = true; }
            else if (Mathf.Abs(target - s.gpTo) > 0.5f) { s.gpFrom = s.gpCur; s.gpTo = target; s.gpP = 0f; }
            if (s.gpP < 1f)
            {
                s.gpP = Mathf.MoveTowards(s.gpP, 1f, Dt / 0.40f);
                s.gpCur = Mathf.LerpUnclamped(s.gpFrom, s.gpTo, Pop.EaseOutBack(s.gpP));
            }
            Place(s.gridPanel, s.canvas, s.gridX - 12f, s.top + 12f, s.gridW + 24f, s.gpCur, true);
            // The grid rect is resized only when its height changes by more than half a unit.
            if (Mathf.Abs(s.items.sizeDelta.y - gridH) > 0.5f) s.items.sizeDelta = new Vector2(s.gridW, gridH);
            if (s.demo != null)                                         // below the items card
                Place(s.demo, s.canvas, s.gridX - 12f, s.top + 12f - s.gpCur - 12f, s.gridW + 24f, DemoH, true);
            UpdateScrollbar(s, gridH);
        }

        private static void UpdateScrollbar(State s, float gridH)
        {
            // Shown only when rows overflow and the items card has popped in to nearly full size,
            // so the bar never shows ahead of its card.
            bool show = s.totalRows > s.visibleRows && s.gridPanel.localScale.x > 0.98f;
            if (s.scrollTrack == null)
            {
                // Created only the first time a list overflows.
                if (!show) return;
                s.scrollTrack = Rounded(s.backdrop, "Customizations.ScrollTrack", 2f, new Color(1f, 1f, 1f, 0.06f));
                s.scrollThumb = Rounded(s.scrollTrack, "Thumb", 2f, new Color(1f, 1f, 1f, 0.30f));
            }
            if (s.scrollTrack.gameObject.activeSelf != show) s.scrollTrack.gameObject.SetActive(show);
            if (!show) return;
            // A 4-wide track whose left edge is 4 units right of the grid.
            Place(s.scrollTrack, s.canvas, s.gridX + s.gridW + 6f - 2f, s.gridTop, 4f, gridH);
            s.scrollThumb.pivot = s.scrollThumb.anchorMax = s.scrollThumb.anchorMin = new Vector2(0.5f, 1f);
            // Thumb length is proportional to the visible share. With a grid of 12 rows × 47 − 4 =
            // 560 and 30 rows in all, the thumb is 224 long, and at offset 9 it sits 168 down. It
            // is never shorter than 8.
            s.scrollThumb.sizeDelta = new Vector2(4f, Mathf.Max(8f, gridH * s.visibleRows / s.totalRows));
            s.scrollThumb.anchoredPosition = new Vector2(0f, -gridH * s.rowOffset / s.totalRows);
        }

        private static readonly List<Transform> sectionTiles = new List<Transform>();
        /// <summary>
        /// Instance ids, so a tile is styled only once across rebuilds.
        /// </summary>
        private static readonly HashSet<int> styledTiles = new HashSet<int>();

        /// <summary>Collects the grid's tiles (without the source button); returns how many come before the real items.</summary>
        private static int CollectSection(State s)
        {
            GameObject skip = s.spawner.sourceButton;
            sectionTiles.Clear();
            foreach (Transform ch in s.items)
                if (skip == null || ch.gameObject != skip) sectionTiles.Add(ch);
            // The game's items are at the end of the children. Anything before the last RealCount
            // tiles is leading and is not paged.
            return sectionTiles.Count - RealCount(s, sectionTiles.Count);
        }

        /// <summary>Which tiles are shown in the grid: a window of rows onto the tiles the game built for the open section.</summary>
        private static void ApplyPaging(State s)
        {
            int back = CollectSection(s), n = sectionTiles.Count - back;
            int cols = Mathf.Max(1, s.cols), rows = Mathf.Max(1, s.visibleRows);
            s.totalRows = Mathf.CeilToInt(n / (float)cols);
            // The offset is clamped to the list. With 100 items in 14 columns there are 8 rows,
            // and with 12 visible rows the offset stays 0.
            s.rowOffset = Mathf.Clamp(s.rowOffset, 0, Mathf.Max(0, s.totalRows - rows));
            // Style forces the accent's alpha to 1, so a non-zero alpha means Style has already
            // run. Before that the accent is all zero and no tile is styled here.
            bool styled = s.accent.a > 0f;
            for (int i = 0; i < n; i++)
            {
                int row = i / cols;
                bool show = row >= s.rowOffset && row < s.rowOffset + rows;
                Transform t = sectionTiles[back + i];
                if (styled && styledTiles.Add(t.GetInstanceID())) StyleTile(s, t);   // tiles found after Style() ran
                if (t.gameObject.activeSelf != show) t.gameObject.SetActive(show);
            }
        }

        /// <summary>Pages the window to a controller/keyboard selection that isn't in it.</summary>
        private static void FollowController(State s)
        {
            CharacterCreatorNavigation nav = s.c.nav;
            if (nav == null) return;
            // The navigation's x and y are folded into an items child index with a row width of
            // seven, whatever s.cols is.
            int idx = nav.x + nav.y * 7;
            // Acts only when the selection moves, so the wheel can page away without being pulled
            // straight back.
            if (idx == s.lastNav) return;
            s.lastNav = idx;
            // Index 0, an index past the children, and a list that already fits are all ignored.
            if (idx <= 0 || idx >= s.items.childCount || s.totalRows <= s.visibleRows) return;
            Transform sel = s.items.GetChild(idx);
            int back = CollectSection(s), i = sectionTiles.IndexOf(sel) - back;
            if (i < 0) return;
            int row = i / Mathf.Max(1, s.cols), before = s.rowOffset;
            if (row < s.rowOffset) s.rowOffset = row;
            else if (row >= s.rowOffset + s.visibleRows) s.rowOffset = row - s.visibleRows + 1;
            if (s.rowOffset == before) return;
            ApplyPaging(s);
            s.measureWait = 2;                       // the card resizes to the new rows
        }

        private static void ScrollInput(State s)
        {
            FollowController(s);
            if (s.totalRows <= s.visibleRows) return;
            float dy = Input.mouseScrollDelta.y;
            if (Mathf.Abs(dy) < 0.01f) return;
            if (!RectTransformUtility.RectangleContainsScreenPoint(s.gridPanel, Input.mousePosition, Cam(s))) return;
            int before = s.rowOffset;
            s.rowOffset += dy > 0f ? -1 : 1;
            ApplyPaging(s);
            // one row per notch; the card resizes to the new rows
            if (s.rowOffset != before) s.measureWait = 2;
        }

        // ---- saved faces: the row above the left card ---------------------------

        private sealed class FaceSlot
        {
            public RectTransform tile;
            public GameObject dot;
            public ProceduralImage bg;
            public float hover;
            public CharacterCreatorItemEquipper eq;
            public string shows;                     // face + extras currently drawn in the slot
            public float k = 1f;                     // the square's size / the grid's cell size
        }

        private static void SlotInput(State s)
        {
            if (s.slots.Count == 0) return;
            Vector2 mp = Input.mousePosition;
            Camera cam = Cam(s);
            int hit = -1;
            for (int i = 0; i < s.slots.Count; i++)
            {
                RectTransform t = s.slots[i].tile;
                // A square still scaling up from near zero can't be hit. The first hit in order
                // wins.
                if (t != null && t.gameObject.activeInHierarchy && t.localScale.x > 0.01f
                    && RectTransformUtility.RectangleContainsScreenPoint(t, mp, cam)) { hit = i; break; }
            }
            float dt = Dt;
            Color hoverColor = Color.Lerp(TileColor, s.accent, 0.35f);    // the same hover tint the item grid uses
            for (int i = 0; i < s.slots.Count; i++)
            {
                FaceSlot f = s.slots[i];
                // Hover fades in and out over 0.12 s.
                f.hover = Mathf.MoveTowards(f.hover, i == hit ? 1f : 0f, dt / 0.12f);
                if (f.bg != null)
                {
                    Color cr = Color.Lerp(TileColor, hoverColor, f.hover);
                    if (f.bg.color != cr) f.bg.color = cr;
                }
            }
            // A click is a press and a release over the same square. Pressing off the squares
            // stores −1, and releasing elsewhere cancels.
            if (Input.GetMouseButtonDown(0)) s.slotPress = hit;
            if (Input.GetMouseButtonUp(0))
            {
                if (s.slotPress >= 0 && s.slotPress == hit && FacePanel.Instance != null)
                {
                    // The click sound plays only when switching to a different face, and a sound
                    // error is ignored.
                    if (hit != s.c.portraitID) { try { SoundImplementation.SoundPlayerStatic.Instance.PlayButtonClick(); } catch { } }
                    FacePanel.Instance.SwitchToSlot(hit);
                }
                s.slotPress = -1;
            }
        }

        // ---- item tiles, staggered reveal --------------------------------------

        /// <summary>Staggered pop-in through the items of the open tab.</summary>
        private static void Cascade(State s, float start)
        {
            GameObject skip = s.spawner.sourceButton;
            List<Transform> tiles = new List<Transform>();
            foreach (Transform ch in s.items)
                if (ch.gameObject.activeSelf && (skip == null || ch.gameObject != skip)) tiles.Add(ch);
            // Tiles ahead of the real items are left without a pop.
            int n = RealCount(s, tiles.Count), shift = tiles.Count - n;     // the game's items are at the end of the list
            for (int i = shift; i < tiles.Count; i++)
            {
                if (styledTiles.Add(tiles[i].GetInstanceID())) StyleTile(s, tiles[i]);
                // Delays are spread so the last real tile starts 0.42 s after the first. With 43
                // tiles they are 0.01 s apart.
                float t = n > 1 ? (i - shift) / (float)(n - 1) : 0f;
                Pop.Run(tiles[i].gameObject, start + 0.42f * t, 0.45f);
            }
        }

        // the amount of real entries (from the loader) among what is shown
        private static int RealCount(State s, int showing)
        {
            CharacterCreatorItemLoader l = CharacterCreatorItemLoader.instance;
            if (l == null) return showing;
            // Tab 0 reads eyes, tab 1 mouths, and tabs 2 and 3 accessories.
            CharacterItem[] src = s.activeTab == 0 ? l.eyes : (s.activeTab == 1 ? l.mouths : l.accessories);
            return src != null ? Mathf.Min(showing, src.Length) : showing;
        }

        private static bool LowestTile(State s, out float lowest)
        {
            lowest = 0f;
            GameObject skip = s.spawner.sourceButton;
            // Scans from the last child. The first active non-source tile is the last in layout
            // order, so its bottom is the grid's lowest.
            for (int i = s.items.childCount - 1; i >= 0; i--)
            {
                RectTransform t = s.items.GetChild(i) as RectTransform;
                if (t == null || !t.gameObject.activeSelf || (skip != null && t.gameObject == skip)) continue;
                // Bottom edge in the grid's local space: pivot y minus pivot share of the height.
                Vector3 p = new Vector3(t.localPosition.x, t.localPosition.y - (t.pivot.y * t.rect.height), 0f);
                lowest = s.canvas.InverseTransformPoint(s.items.TransformPoint(p)).y;
                return true;
            }
            return false;
        }

        // ---- saved faces: the squares and what each one is showing -------------

        private static void MakeSlots(State s)
        {
            CharacterCreatorHandler h = CharacterCreatorHandler.instance;
            GameObject src = s.spawner.sourceButton;
            if (h == null || h.playerFaces == null || h.playerFaces.Length == 0 || src == null) return;

            if (s.slotsRoot == null)
            {
                GameObject go = new GameObject("Customizations.SavedFaces", typeof(RectTransform));
                go.layer = s.canvas.gameObject.layer;
                s.slotsRoot = (RectTransform)go.transform;
                s.slotsRoot.SetParent(s.canvas, false);
            }
            s.slotsRoot.SetAsLastSibling();
            if (s.backdrop != null) s.backdrop.SetAsLastSibling();

            int n = SlotCount(h);
            // With fewer faces than squares, the extra squares are destroyed from the end.
            for (int i = s.slots.Count - 1; i >= n; i--)             // fewer faces: drop the extra squares
            {
                if (s.slots[i].tile != null) UnityEngine.Object.Destroy(s.slots[i].tile.gameObject);
                s.slots.RemoveAt(i);
            }
            float tileSize = s.grid.cellSize.x > 1f ? s.grid.cellSize.x : 43f;
            // With 8 faces, (280 − 28) / 8 = 31.5, so squares are 26 and the row is 8 × 26 + 7 × 4
            // = 236 wide. n is at least 1 here, so there's no division by zero.
            float cell = Mathf.Min(SlotMax, (LeftW - SlotGap * (n - 1)) / n);
            float rowW = n * cell + (n - 1) * SlotGap;
            // The row is centred over the left card with its bottom 8 units above the card's top
            // at top + 12.
            Place(s.slotsRoot, s.canvas, s.left + (LeftW - rowW) * 0.5f, s.top + 12f + 8f + cell, rowW, cell);   // a row just above the left card
            for (int i = 0; i < n; i++)
            {
                if (i >= s.slots.Count) s.slots.Add(new FaceSlot());
                FaceSlot f = s.slots[i];
                if (f.tile == null) MakeSlot(s, f, i, src);
                if (f.tile == null) continue;
                // Squares are built at the source tile's size and then scaled. 26 / 43 ≈ 0.60.
                f.k = cell / tileSize;
                RectTransform rt = f.tile;
                rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(tileSize, tileSize);
                rt.localScale = new Vector3(f.k, f.k, 1f);
                // Square i is centred at i × (cell + 4) + cell / 2 from the row's left.
                rt.anchoredPosition = new Vector2(i * (cell + CellGap) + cell * 0.5f, -cell * 0.5f);
                if (f.eq == null) MakeMini(s, f);
                if (f.bg != null) MakeRounded(f.bg, TileRadius, TileColor);
            }
            UpdateSlots(s);
        }

        /// <summary>
        /// How many saved faces the game's own portrait row shows (the portraits with no
        /// player), at most the number of faces there are; eight if none is found.
        /// </summary>
        private static int SlotCount(CharacterCreatorHandler h)
        {
            int n = 0;
            CharacterCreatorPortrait[] all = Resources.FindObjectsOfTypeAll<CharacterCreatorPortrait>();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null && all[i].playerId == -1 && all[i].gameObject.scene.IsValid()) n = Mathf.Max(n, all[i].transform.GetSiblingIndex() + 1);
            if (n <= 0) n = Mathf.Min(8, h.playerFaces.Length);      // the game shows eight
            // Never more squares than saved faces.
            return Mathf.Min(n, h.playerFaces.Length);
        }

        /// <summary>A copy of the item tile stripped to a still square; its clicks are handled in SlotInput.</summary>
        private static void MakeSlot(State s, FaceSlot slot, int i, GameObject src)
        {
            // The copy starts from the item tile so it has the same background, SelectedDot and
            // ItemParent.
            GameObject go = UnityEngine.Object.Instantiate(src, s.slotsRoot, false);
            go.name = "Saved Face " + (i + 1);
            // Immediate destruction, so the stripped components are already gone when the copy is
            // used later this frame.
            Strip<HoverEvent_WobbleButton>(go);
            Strip<ToolFx>(go);
            Strip<Pop>(go);
            Strip<CharacterItemButton>(go);
            Strip<HoverEventColor>(go);
            Strip<UnityEngine.EventSystems.EventTrigger>(go);
            Strip<ScaleShake>(go);
            Strip<HoverEvent>(go);
            Strip<Button>(go);
            // Keeps any layout group from moving the square; it is placed by hand.
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            le.ignoreLayout = true;

            Transform raw = go.transform.Find("Image");              // the vanilla highlight image
            Image rawImg = raw != null ? raw.GetComponent<Image>() : null;
            if (rawImg != null) { rawImg.enabled = false; rawImg.raycastTarget = false; }
            Transform ip = go.transform.Find("ItemParent");
            // Emptied at once, so no item from the source tile shows in the square.
            if (ip != null) for (int c = ip.childCount - 1; c >= 0; c--) UnityEngine.Object.DestroyImmediate(ip.GetChild(c).gameObject);

            // The copy is activated explicitly, whatever state it was copied in.
            go.SetActive(true);
            Transform dot = go.transform.Find("SelectedDot");
            slot.dot = dot != null ? dot.gameObject : null;
            slot.bg = go.GetComponent<ProceduralImage>();
            slot.tile = (RectTransform)go.transform;
            slot.shows = null;                                        // force the first look
        }

        // ---- credit line over the items card --------------------------------------

        private static string CreditText(TMP_FontAsset font)
        {
            TMP_FontAsset bold = BoldOf(font);
            // Without a bold face, the plain font with a b tag is used.
            return bold != null ? "Dialed by: <font=\"" + bold.name + "\">MineRen</font>" : Credit;
        }

        /// <summary>
        /// The bold counterpart of <paramref name="font"/> among all the loaded font assets
        /// of the same family, registered so the font tag can find it.
        /// </summary>
        private static TMP_FontAsset BoldOf(TMP_FontAsset font)
        {
            if (font == null) return null;
            // The family is the name up to the first '-', space or '_', so "Name-Regular SDF"
            // gives "Name".
            string family = font.name.Split('-', ' ', '_')[0];
            TMP_FontAsset best = null;
            int rank = 0;
            TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            for (int i = 0; i < all.Length; i++)
            {
                TMP_FontAsset f = all[i];
                if (f == null || f == font || !f.name.StartsWith(family, StringComparison.OrdinalIgnoreCase)) continue;
                string n = f.name.ToLowerInvariant();
                // "semibold" is tested before "bold" because it contains "bold". The rank is bold
                // 3, semibold 2, black or heavy 1. A font with none of these words ranks 0 and is
                // never picked, and on a tie the first one found stays.
                int r = n.Contains("semibold") ? 2 : (n.Contains("bold") ? 3 : (n.Contains("black") || n.Contains("heavy") ? 1 : 0));
                if (r > rank) { best = f; rank = r; }
            }
            if (best != null)
            {
                // Registered so the rich-text font tag can resolve the asset by its name.
                MaterialReferenceManager.AddFontAsset(best);
                CustomizationsPlugin.Log.LogInfo("Credit: '" + font.name + "' with '" + best.name + "' for the name.");
            }
            return best;
        }

        // ---- saved faces: the mini faces --------------------------------------------
        // An inactive holder the copies are built under before they move into their squares.

        private static Transform staging;
        /// <summary>
        /// The holder is inactive so copies built under it stay inactive until moved, and it
        /// survives scene loads.
        /// </summary>
        private static Transform Staging()
        {
            if (staging == null)
            {
                GameObject go = new GameObject("Customizations.Staging");
                go.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(go);
                staging = go.transform;
            }
            return staging;
        }

        /// <summary>
        /// Hides the avatar overlay's small face copies and the dragging hint.
        /// </summary>
        private static void HideExtras(State s)
        {
            if (s.faces != null)
                foreach (Transform ch in s.faces)
                    if (ch.name.StartsWith("PlayerScaler_Small", StringComparison.Ordinal) && ch.gameObject.activeSelf)
                        ch.gameObject.SetActive(false);
            if (s.hint != null && s.hint.gameObject.activeSelf) s.hint.gameObject.SetActive(false);
        }

        private static void Strip<T>(GameObject go) where T : Component
        {
            // Includes inactive children.
            foreach (T x in go.GetComponentsInChildren<T>(true)) if (x != null) UnityEngine.Object.DestroyImmediate(x);
        }

        /// <summary>
        /// A copy of the avatar plate in each square, emptied of items, scaled so the face
        /// fills most of the square and centred on it, with its own equipper for the saved face.
        /// </summary>
        private static void MakeMini(State s, FaceSlot slot)
        {
            Transform src = s.faces != null ? s.faces.Find("PlayerScaler") : null;   // the avatar overlay's own plate
            if (src == null) return;
            GameObject go = UnityEngine.Object.Instantiate(src.gameObject, Staging(), false);
            go.name = "Mini Face";
            Visuals.Strip(go);
            Transform root = go.transform;
            Transform put = root.Find("PutItemsUnderHere");
            // Emptied so the copy shows only what its own equipper puts on.
            if (put != null) for (int c = put.childCount - 1; c >= 0; c--) UnityEngine.Object.DestroyImmediate(put.GetChild(c).gameObject);
            Transform faceT = root.Find("Face");
            SpriteRenderer face = faceT != null ? faceT.GetComponent<SpriteRenderer>() : null;
            HudDemo.UseCircle(face);
            // Parented with local values, then reset before sizing.
            root.SetParent(slot.tile, false);
            root.localPosition = Vector3.zero;
            root.localRotation = Quaternion.identity;
            root.localScale = Vector3.one;
            if (face != null)                                       // the face plate covers the cell
            {
                float fs = Mathf.Max(face.bounds.size.x, face.bounds.size.y);
                // The face fills 78% of the square's height in world units.
                float cellW = slot.tile.rect.height * Mathf.Abs(slot.tile.lossyScale.y) * 0.78f;
                // A zero-sized face or square leaves the scale at 1.
                if (fs > 1e-6f && cellW > 1e-6f) root.localScale = Vector3.one * (cellW / fs);
                Vector3 c = slot.tile.TransformPoint(slot.tile.rect.center) - face.bounds.center;
                // Only x and y move, so the plate keeps its depth.
                root.position += new Vector3(c.x, c.y, 0f);         // the face centres on the cell
            }
            CharacterCreatorItemEquipper eq = go.AddComponent<CharacterCreatorItemEquipper>();
            eq.itemParent = put != null ? put.gameObject : go;       // items land under the plate
            var firstEq = s.c.GetComponentInChildren<CharacterCreatorItemEquipper>();
            // Uses the same item scale as the main avatar.
            if (firstEq != null) eq.scaleM = firstEq.scaleM;
            slot.eq = eq;
        }

        private static void UpdateSlots(State s)
        {
            CharacterCreatorHandler h = CharacterCreatorHandler.instance;
            if (h == null || h.playerFaces == null) return;
            // Bounded by both the squares and the saved faces.
            for (int i = 0; i < s.slots.Count && i < h.playerFaces.Length; i++)
            {
                FaceSlot f = s.slots[i];
                if (f.tile == null) continue;
                bool sel = i == s.c.portraitID;
                if (f.dot != null && f.dot.activeSelf != sel) f.dot.SetActive(sel);
                PlayerFace face = h.playerFaces[i];
                if (f.eq != null && face != null)
                {
                    FaceExtras extras = FaceStore.Get(face);
                    // The signature covers the base face and its extras, so a change to either
                    // redraws the square.
                    string sig = FaceStore.Signature(face) + "|" + (extras != null ? extras.Serialize() : "");
                    if (sig == f.shows) continue;
                    f.shows = sig;                                   // remember what is drawn, even if drawing fails
                    try { f.eq.EquipFace(face); }
                    catch (Exception ex) { if (errors++ < 5) CustomizationsPlugin.Log.LogWarning("Could not draw saved face " + (i + 1) + ": " + ex.Message); }
                }
            }
        }
    }
}

// Stand-in for the game's Edit Character scene: the handler with a creator a local player (canvas, tabs, item grid, DONE, the face plate) and the item loader with its item prefabs.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public static partial class GameWorld
{
    private const int LocalPlayers = 4, SavedFaces = CharacterCreatorHandler.SavedFaces;

    // Edit Character for local player p, as the lobby opens it.
    public static void OpenEditor(int player)
    {
        // a new handler stands one frame in the lobby before anyone edits, as the game's does
        if (CharacterCreatorHandler.instance == null) { EditorScene(); StandIn.Frame(Time.unscaledDeltaTime > 0f ? Time.unscaledDeltaTime : 1f / 60f); }
        CharacterCreatorHandler.instance.EditCharacter(player);
    }

    private static CharacterCreatorHandler EditorScene()
    {
        if (CharacterCreatorHandler.instance != null) return CharacterCreatorHandler.instance;
        var l = new GameObject("CharacterCreatorItemLoader").AddComponent<CharacterCreatorItemLoader>();
        l.eyes = Items("Eyes", CharacterItemType.Eyes, 150, new Vector2(0f, 1f), 300, 100, 5);
        l.mouths = Items("Mouth", CharacterItemType.Mouth, 8, new Vector2(0f, -1.5f), 200, 60, 3);
        l.accessories = Items("Detail", CharacterItemType.Detail, 12, new Vector2(0f, 2.6f), 150, 150, 6);
        var h = new GameObject("CharacterCreatorHandler").AddComponent<CharacterCreatorHandler>();
        for (int p = 0; p < LocalPlayers; p++) Creator(h.transform, p);
        Portraits(h.transform);
        // the canvases as the scene saved them, then the creators wait closed
        Canvas.ForceUpdateCanvases();
        foreach (Transform c in h.transform) c.gameObject.SetActive(false);
        return h;
    }

    // Item prefabs with blank sprites; the last two details are body shapes, every fourth detail mirrors.
    private static CharacterItem[] Items(string kind, CharacterItemType type, int n, Vector2 offset, int w, int hgt, int order)
    {
        var list = new CharacterItem[n];
        for (int i = 0; i < n; i++)
        {
            bool body = type == CharacterItemType.Detail && i >= n - 2;
            var go = new GameObject(body ? "Body " + (i - n + 3) : kind + " " + (i + 1));
            CharacterItem ci = go.AddComponent<CharacterItem>();
            ci.itemType = type;
            ci.offset = body ? Vector2.zero : offset;
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = Blank(body ? 900 : w, body ? 900 : hgt);
            sr.sortingOrder = order;
            if (body) go.AddComponent<BodyCharacterItem>();
            else if (type == CharacterItemType.Detail && i % 4 == 3) go.AddComponent<CharacterItemMirror>();
            StandIn.MakeAsset(go);
            list[i] = ci;
        }
        return list;
    }

    private static Sprite Blank(int w, int h)
    {
        Sprite s = Sprite.Create(new Texture2D(w, h), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
        s.name = "Blank";
        return s;
    }

    private static void Creator(Transform handler, int p)
    {
        var go = new GameObject("CharacterCreator " + (p + 1));
        go.transform.SetParent(handler, false);
        var c = go.AddComponent<CharacterCreator>();
        c.nav = go.AddComponent<CharacterCreatorNavigation>();
        var spawner = go.AddComponent<CharacterCreatorButtonSpawner>();

        // the face plate in the world, with a small copy beside it
        Transform faces = new GameObject("Faces").transform;
        faces.SetParent(go.transform, false);
        faces.localPosition = new Vector3(-18.5f, 6f, 0f);
        Transform put = Plate(faces, "PlayerScaler").Find("PutItemsUnderHere");
        put.gameObject.AddComponent<CharacterCreatorDragging>();
        var eq = faces.gameObject.AddComponent<CharacterCreatorItemEquipper>();
        eq.itemParent = put.gameObject;
        eq.Wire(c);
        Transform small = Plate(faces, "PlayerScaler_Small");
        small.localPosition = new Vector3(8f, 3f, 0f);
        small.localScale = Vector3.one * 0.35f;
        small.Find("PutItemsUnderHere").gameObject.AddComponent<CopyChildren>().target = put.gameObject;

        // the canvas, on the main camera
        RectTransform canvas = Rect("Canvas", go.transform, Vector2.zero, Vector2.zero);
        Canvas cv = canvas.gameObject.AddComponent<Canvas>();
        cv.renderMode = RenderMode.ScreenSpaceCamera;
        cv.worldCamera = MainCam.instance.cam;
        canvas.gameObject.AddComponent<GraphicRaycaster>();

        RectTransform cats = Rect("Categories", canvas, new Vector2(260f, 420f), new Vector2(880f, 44f));
        cats.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.3f);
        var cg = cats.gameObject.AddComponent<GridLayoutGroup>();
        cg.cellSize = new Vector2(208f, 44f);
        cg.spacing = new Vector2(16f, 0f);
        cg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        cg.constraintCount = 4;
        string[] tabs = { "Eyes", "Mouths", "Details", "Details 2" };
        for (int i = 0; i < 4; i++)
        {
            RectTransform tab = Rect(tabs[i], cats, Vector2.zero, cg.cellSize);
            tab.gameObject.AddComponent<ProceduralImage>().color = new Color(0.3f, 0.3f, 0.3f);
            int id = i;
            tab.gameObject.AddComponent<Button>().onClick.AddListener(() => spawner.OpenMenu(id));
            Label(tab, tabs[i].ToUpperInvariant(), 24f);
        }

        RectTransform items = Rect("Items", canvas, new Vector2(260f, 380f), new Vector2(880f, 700f));
        items.pivot = new Vector2(0.5f, 1f);
        items.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.3f);
        var grid = items.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(43f, 43f);
        grid.spacing = new Vector2(4f, 4f);
        spawner.sourceButton = Tile(items);

        RectTransform toggler = Rect("Toggler", canvas, new Vector2(-500f, -160f), new Vector2(420f, 160f));
        var hint = Label(Rect("Dragging", toggler, new Vector2(0f, 40f), new Vector2(400f, 40f)), "DRAG A PART TO MOVE IT", 24f);
        hint.raycastTarget = false;
        RectTransform done = Rect("DONE", toggler, new Vector2(0f, -30f), new Vector2(220f, 56f));
        var doneImage = done.gameObject.AddComponent<ProceduralImage>();
        doneImage.color = new Color(0.9f, 0.55f, 0.15f);
        var b = done.gameObject.AddComponent<Button>();
        b.onClick.AddPersistentListener(c, "Finish");
        done.gameObject.AddComponent<HoverEvent>();
        var trigger = done.gameObject.AddComponent<EventTrigger>();
        var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        click.callback.AddListener(_ => SoundImplementation.SoundPlayerStatic.Instance?.PlayButtonClick());
        trigger.triggers.Add(click);
        Stretch(Rect("Image", done, Vector2.zero, Vector2.zero)).gameObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.1f);
        Label(done, "", 36f);
        done.gameObject.AddComponent<LocalizedText>().text = "DONE";
    }

    // a plate: the face sprite and the holder the parts go under
    private static Transform Plate(Transform faces, string name)
    {
        Transform plate = new GameObject(name).transform;
        plate.SetParent(faces, false);
        Transform face = new GameObject("Face").transform;
        face.SetParent(plate, false);
        SpriteRenderer sr = face.gameObject.AddComponent<SpriteRenderer>();
        sr.sprite = Blank(800, 800);
        sr.color = new Color(0.85f, 0.6f, 0.3f);
        new GameObject("PutItemsUnderHere").transform.SetParent(plate, false);
        return plate;
    }

    // the item tile the spawner copies: background, selection dot, highlight image, the item's place
    private static GameObject Tile(RectTransform items)
    {
        RectTransform t = Rect("ItemButton", items, Vector2.zero, new Vector2(43f, 43f));
        t.gameObject.AddComponent<ProceduralImage>().color = new Color(0.25f, 0.25f, 0.25f);
        t.gameObject.AddComponent<HoverEventColor>().hoverColor = new Color(0.45f, 0.45f, 0.45f);
        t.gameObject.AddComponent<Button>();
        t.gameObject.AddComponent<CharacterItemButton>();
        t.gameObject.AddComponent<ScaleShake>();
        t.gameObject.AddComponent<HoverEvent_WobbleButton>();
        RectTransform dot = Stretch(Rect("SelectedDot", t, Vector2.zero, Vector2.zero));
        dot.gameObject.AddComponent<ProceduralImage>().raycastTarget = false;
        dot.gameObject.SetActive(false);
        Stretch(Rect("Image", t, Vector2.zero, Vector2.zero)).gameObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.05f);
        Rect("ItemParent", t, Vector2.zero, Vector2.zero);
        t.gameObject.SetActive(false);
        return t.gameObject;
    }

    private static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        return rt;
    }

    private static RectTransform Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return rt;
    }

    private static TextMeshProUGUI Label(RectTransform parent, string text, float size)
    {
        var t = Stretch(Rect("Text", parent, Vector2.zero, Vector2.zero)).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        t.fontSize = size;
        t.alignment = TextAlignmentOptions.Center;
        return t;
    }
}

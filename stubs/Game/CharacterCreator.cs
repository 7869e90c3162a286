// Stand-in for the game's Edit Character screen: creator, handler, item spawner, dragging, equipper, items.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum CharacterItemType { Eyes, Mouth, Detail }

public partial class CharacterCreator : MonoBehaviour
{
    public int playerID = -1;
    public int portraitID;
    public PlayerFace currentPlayerFace = new PlayerFace();
    public GeneralInput.InputType inputType = GeneralInput.InputType.None;
    public CharacterCreatorNavigation nav;

    // DONE: the face goes into its preset slot and the screen closes
    public void Finish()
    {
        if (CharacterCreatorHandler.instance != null) CharacterCreatorHandler.instance.EndCustomization(this, true);
    }

    // stores a dragged part's offset on the face being edited
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetOffset(Vector2 offset, CharacterItemType itemType, int slotNr)
    {
        if (currentPlayerFace == null) return;
        if (itemType == CharacterItemType.Eyes) currentPlayerFace.eyeOffset = offset;
        else if (itemType == CharacterItemType.Mouth) currentPlayerFace.mouthOffset = offset;
        else if (slotNr == 0) currentPlayerFace.detailOffset = offset;
        else currentPlayerFace.detail2Offset = offset;
    }
}

public partial class CharacterCreatorHandler : MonoBehaviour
{
    public static CharacterCreatorHandler instance;
    public PlayerFace[] playerFaces = new PlayerFace[0];
    public int[] selectedFaceID = { 0, 1, 2, 3 };
    public PlayerFace[] selectedPlayerFaces = new PlayerFace[4];
    private readonly HashSet<int> locked = new HashSet<int>();

    public void LockPortrait(int portrait) { locked.Add(portrait); }
    public void ReleasePortrait(int portrait) { locked.Remove(portrait); }

    // Opens local player p's creator (child p) on a copy of the face that player has selected.
    public void EditCharacter(int p)
    {
        if (p < 0 || p >= transform.childCount || p >= selectedFaceID.Length) return;
        CharacterCreator c = transform.GetChild(p).GetComponent<CharacterCreator>();
        if (c.gameObject.activeSelf) return;
        c.playerID = p;
        c.portraitID = Mathf.Clamp(selectedFaceID[p], 0, playerFaces.Length - 1);
        LockPortrait(c.portraitID);
        c.currentPlayerFace = PlayerFace.CopyFace(playerFaces[c.portraitID]);
        c.inputType = GeneralInput.InputType.Keyboard;
        c.gameObject.SetActive(true);
        c.transform.Find("Faces").GetComponent<CharacterCreatorItemEquipper>().EquipFace(c.currentPlayerFace);
        c.GetComponent<CharacterCreatorButtonSpawner>().OpenMenu(0);
    }

    // Closes a creator; with keep (DONE) its face goes into its preset slot and is selected first.
    public void EndCustomization(CharacterCreator c, bool keep)
    {
        if (c == null || !c.gameObject.activeSelf) return;
        if (keep)
        {
            SetFacePreset(c.portraitID, c.currentPlayerFace);
            SelectFace(c.playerID, c.currentPlayerFace, c.portraitID);
        }
        ReleasePortrait(c.portraitID);
        c.inputType = GeneralInput.InputType.None;
        c.gameObject.SetActive(false);
    }
}

public partial class CharacterCreatorButtonSpawner : MonoBehaviour
{
    // the tile every item button is copied from (kept inactive in the grid)
    public GameObject sourceButton;
    // how many tiles this spawner has made
    public int built;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMenu(int id)
    {
        CharacterItemType target = id == 0 ? CharacterItemType.Eyes : id == 1 ? CharacterItemType.Mouth : CharacterItemType.Detail;
        OpenMenu(target, id == 3 ? 1 : 0);
    }

    // Fills the grid with one tile for each item of the section; a click on a tile puts its item on.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMenu(CharacterItemType target, int slotNr)
    {
        Transform items = transform.Find("Canvas/Items");
        if (items == null || sourceButton == null || CharacterCreatorItemLoader.instance == null) return;
        for (int i = items.childCount - 1; i >= 0; i--)
        {
            GameObject tile = items.GetChild(i).gameObject;
            if (tile != sourceButton) Destroy(tile);
        }
        CharacterItem[] list = CharacterCreatorItemLoader.instance.List(target);
        for (int i = 0; i < list.Length; i++)
        {
            GameObject tile = Instantiate(sourceButton, items, false);
            tile.name = list[i].name;
            CharacterItemButton ib = tile.GetComponent<CharacterItemButton>();
            ib.itemType = target;
            ib.slotNr = slotNr;
            ib.itemID = i;
            Transform icon = Instantiate(list[i], tile.transform.Find("ItemParent"), false).transform;
            icon.localPosition = Vector3.zero;
            icon.localScale = Vector3.one * 12f;
            int id = i;
            tile.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => Pick(target, slotNr, id));
            tile.SetActive(true);
            built++;
        }
    }

    private void Pick(CharacterItemType type, int slotNr, int id)
    {
        CharacterCreator c = GetComponent<CharacterCreator>();
        PlayerFace f = c.currentPlayerFace;
        if (f == null) return;
        f.SetPart(type, slotNr, id);
        transform.Find("Faces").GetComponent<CharacterCreatorItemEquipper>().Equip(type, slotNr, id, f.OffsetOf(type, slotNr));
    }

    // the dot marks the tile whose item the face wears
    private void Update()
    {
        Transform items = transform.Find("Canvas/Items");
        PlayerFace f = GetComponent<CharacterCreator>().currentPlayerFace;
        if (items == null || f == null) return;
        foreach (Transform t in items)
        {
            CharacterItemButton ib = t.GetComponent<CharacterItemButton>();
            Transform dot = t.Find("SelectedDot");
            if (t.gameObject == sourceButton || ib == null || dot == null) continue;
            bool on = f.PartOf(ib.itemType, ib.slotNr) == ib.itemID;
            if (dot.gameObject.activeSelf != on) dot.gameObject.SetActive(on);
        }
    }
}

public partial class CharacterCreatorDragging : MonoBehaviour
{
    private Transform draggedObject;
    private Vector2 lastMouse;
    private CharacterCreator creator;

    private void Awake() { creator = GetComponentInParent<CharacterCreator>(); }
    private void Update() { DoMouse(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoMouse()
    {
        if (MainCam.instance == null || MainCam.instance.cam == null) return;
        Vector2 mouse = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            float best = 1.5f;
            draggedObject = null;
            foreach (Transform part in transform)
            {
                float d = Vector2.Distance(mouse, part.position);
                if (d < best) { best = d; draggedObject = part; }
            }
        }
        if (draggedObject != null && !Input.GetKey(KeyCode.Mouse0))
        {
            CharacterItem item = draggedObject.GetComponent<CharacterItem>();
            if (item != null && creator != null) creator.SetOffset((Vector2)draggedObject.localPosition - item.offset, item.itemType, item.SlotNr);
            draggedObject = null;
        }
        else if (draggedObject != null)
        {
            draggedObject.position += (Vector3)(mouse - lastMouse);
            // the game keeps a part within 4.5 of the face's middle
            draggedObject.localPosition = Vector2.ClampMagnitude(draggedObject.localPosition, 4.5f);
        }
        lastMouse = mouse;
    }
}

public partial class CharacterCreatorItemEquipper : MonoBehaviour
{
    // where the parts go
    public GameObject itemParent;
    public float scaleM = 1f;
    // wired up in the editor's scene; null on equippers made at runtime
    private CharacterCreator creator;
    internal void Wire(CharacterCreator c) { creator = c; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EquipFace(PlayerFace face)
    {
        if (face == null) return;
        Equip(CharacterItemType.Eyes, 0, face.eyeID, face.eyeOffset);
        Equip(CharacterItemType.Mouth, 0, face.mouthID, face.mouthOffset);
        Equip(CharacterItemType.Detail, 0, face.detailID, face.detailOffset);
        Equip(CharacterItemType.Detail, 1, face.detail2ID, face.detail2Offset);
    }

    public void SpawnPlayerFace(PlayerFace face) { EquipFace(face); }

    // puts one part on, replacing the part in the same slot
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Equip(CharacterItemType itemType, int slotNr, int itemID, Vector2 offset)
    {
        Transform parent = (itemParent != null ? itemParent : gameObject).transform;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            CharacterItem old = parent.GetChild(i).GetComponent<CharacterItem>();
            if (old != null && old.itemType == itemType && old.SlotNr == slotNr) DestroyImmediate(old.gameObject);
        }
        CharacterItem source = CharacterCreatorItemLoader.instance != null ? CharacterCreatorItemLoader.instance.Get(itemType, itemID) : null;
        if (source == null) return;
        CharacterItem item = Instantiate(source, parent, false);
        item.SetSlot(itemType, slotNr);
        item.transform.localPosition = (item.offset + offset) * scaleM;
        item.transform.localScale = Vector3.one * item.scale * scaleM;
    }
}

public partial class CharacterCreatorItemLoader : MonoBehaviour
{
    public static CharacterCreatorItemLoader instance;
    public CharacterItem[] eyes = new CharacterItem[0];
    public CharacterItem[] mouths = new CharacterItem[0];
    public CharacterItem[] accessories = new CharacterItem[0];
    private void Awake() { instance = this; }

    public CharacterItem[] List(CharacterItemType type) => type == CharacterItemType.Eyes ? eyes : type == CharacterItemType.Mouth ? mouths : accessories;

    public CharacterItem Get(CharacterItemType type, int id)
    {
        CharacterItem[] list = List(type);
        return id >= 0 && id < list.Length ? list[id] : null;
    }
}

public partial class CharacterItem : MonoBehaviour
{
    public CharacterItemType itemType;
    public Vector2 offset;
    public float scale = 1f;
    private int slotNr;
    internal int SlotNr => slotNr;
    internal void SetSlot(CharacterItemType type, int slot) { itemType = type; slotNr = slot; }
}

// a part that is the player's body shape rather than a face part
public partial class BodyCharacterItem : MonoBehaviour { }

public partial class CharacterCreatorNavigation : MonoBehaviour
{
    public int x, y;
}

public partial class CharacterCreatorPortrait : MonoBehaviour
{
    public int playerId = -1;
}

public partial class CharacterItemButton : MonoBehaviour
{
    public CharacterItemType itemType;
    public int itemID;
    public int slotNr;
}

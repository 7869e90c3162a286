// Stand-in for the game's Edit Character extras: the saved-face portrait row, the portraits' locks, the arrow-key navigation over the items and the scene's fonts.
using TMPro;
using UnityEngine;

public static partial class GameWorld
{
    // The lobby's row of saved-face portraits (no player holds them) and the fonts the editor's labels were made with.
    private static void Portraits(Transform handler)
    {
        var row = new GameObject("Portraits").transform;
        for (int i = 0; i < SavedFaces; i++)
        {
            var go = new GameObject("Portrait " + (i + 1));
            go.transform.SetParent(row, false);
            go.AddComponent<CharacterCreatorPortrait>();
        }
        TMP_FontAsset regular = Font("Sans-Regular SDF");
        Font("Sans-Bold SDF");
        foreach (TMP_Text t in handler.GetComponentsInChildren<TMP_Text>(true)) if (t.font == null) t.font = regular;
    }

    private static TMP_FontAsset Font(string name)
    {
        var f = ScriptableObject.CreateInstance<TMP_FontAsset>();
        f.name = name;
        return f;
    }
}

public partial class CharacterCreatorHandler
{
    internal bool IsLocked(int portrait) => locked.Contains(portrait);
}

public partial class CharacterCreatorPortrait
{
    // the portrait's face is being edited by someone
    public bool locked => CharacterCreatorHandler.instance != null && CharacterCreatorHandler.instance.IsLocked(transform.GetSiblingIndex());
}

// The keyboard's selection over the item grid: x across seven columns, y down the rows, kept on the grid's children.
public partial class CharacterCreatorNavigation
{
    private const int Columns = 7;

    private void Update()
    {
        CharacterCreator c = GetComponent<CharacterCreator>();
        Transform items = transform.Find("Canvas/Items");
        if (c == null || items == null || c.inputType == GeneralInput.InputType.None) return;
        int nx = x, ny = y;
        if (Input.GetKeyDown(KeyCode.RightArrow)) nx++;
        if (Input.GetKeyDown(KeyCode.LeftArrow)) nx--;
        if (Input.GetKeyDown(KeyCode.DownArrow)) ny++;
        if (Input.GetKeyDown(KeyCode.UpArrow)) ny--;
        nx = Mathf.Clamp(nx, 0, Columns - 1);
        ny = Mathf.Max(0, ny);
        if (nx + ny * Columns < items.childCount) { x = nx; y = ny; }
    }
}

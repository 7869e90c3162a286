// Stand-in for the game's face presets: the handler's saved faces and each local player's selected face; CopyChildren (small copies of the face) and CharacterItemMirror.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CharacterCreatorHandler
{
    internal const int SavedFaces = 8;

    // Starts with every saved face loaded from its slot (a slot never saved keeps the starter face)
    // and each local player on its selected one.
    private void Awake()
    {
        instance = this;
        playerFaces = new PlayerFace[SavedFaces];
        for (int i = 0; i < SavedFaces; i++)
        {
            playerFaces[i] = new PlayerFace { eyeID = i, mouthID = i, detailID = i, detail2ID = (i + 3) % 10 };
            playerFaces[i].LoadFace(i.ToString());
        }
        for (int p = 0; p < selectedFaceID.Length; p++) SelectFace(p, playerFaces[selectedFaceID[p]], selectedFaceID[p]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetFacePreset(int faceID, PlayerFace face)
    {
        if (faceID < 0 || faceID >= playerFaces.Length || face == null) return;
        playerFaces[faceID] = face;
        face.SaveFace(faceID.ToString());
    }

    // The local player wears its own copy of the preset.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SelectFace(int playerID, PlayerFace face, int faceID)
    {
        if (playerID < 0 || playerID >= selectedPlayerFaces.Length || face == null) return;
        selectedPlayerFaces[playerID] = PlayerFace.CopyFace(face);
        selectedFaceID[playerID] = faceID;
    }
}

// A smaller copy of the face: its children are copies of the target's children, made again when those
// change, and placed where the target's are each frame.
public partial class CopyChildren : MonoBehaviour
{
    public GameObject target;
    private readonly List<Transform> copied = new List<Transform>();
    private void Update() { DoUpdate(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoUpdate()
    {
        if (target == null) return;
        Transform src = target.transform;
        bool same = copied.Count == src.childCount && transform.childCount == src.childCount;
        for (int i = 0; same && i < copied.Count; i++) same = copied[i] == src.GetChild(i);
        if (!same)
        {
            for (int i = transform.childCount - 1; i >= 0; i--) DestroyImmediate(transform.GetChild(i).gameObject);
            copied.Clear();
            foreach (Transform child in src)
            {
                Instantiate(child.gameObject, transform, false).name = child.name;
                copied.Add(child);
            }
        }
        for (int i = 0; i < src.childCount; i++) transform.GetChild(i).localPosition = src.GetChild(i).localPosition;
    }
}

// A part that faces the middle of the face: left of it the part is mirrored, and it stands upright.
public partial class CharacterItemMirror : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Vector3 s = transform.localScale;
        float x = transform.localPosition.x < 0f ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
        transform.localScale = new Vector3(x, s.y, s.z);
        transform.localRotation = Quaternion.identity;
    }
}

// Stand-in for the game's PlayerFace: the ids and offsets of a face's four parts, saved in the player prefs.
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PlayerFace
{
    public int eyeID, mouthID, detailID, detail2ID;
    public Vector2 eyeOffset, mouthOffset, detailOffset, detail2Offset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadFace(string key)
    {
        string[] f = PlayerPrefs.GetString("PlayerFace" + key, "").Split(',');
        if (f.Length != 12) return;
        float F(int i) => float.Parse(f[i], CultureInfo.InvariantCulture);
        eyeID = int.Parse(f[0]); eyeOffset = new Vector2(F(1), F(2));
        mouthID = int.Parse(f[3]); mouthOffset = new Vector2(F(4), F(5));
        detailID = int.Parse(f[6]); detailOffset = new Vector2(F(7), F(8));
        detail2ID = int.Parse(f[9]); detail2Offset = new Vector2(F(10), F(11));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveFace(string key)
    {
        PlayerPrefs.SetString("PlayerFace" + key, string.Format(CultureInfo.InvariantCulture, "{0},{1:R},{2:R},{3},{4:R},{5:R},{6},{7:R},{8:R},{9},{10:R},{11:R}",
            eyeID, eyeOffset.x, eyeOffset.y, mouthID, mouthOffset.x, mouthOffset.y, detailID, detailOffset.x, detailOffset.y, detail2ID, detail2Offset.x, detail2Offset.y));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static PlayerFace CopyFace(PlayerFace currentPlayerFace)
    {
        PlayerFace f = currentPlayerFace;
        return new PlayerFace { eyeID = f.eyeID, eyeOffset = f.eyeOffset, mouthID = f.mouthID, mouthOffset = f.mouthOffset,
            detailID = f.detailID, detailOffset = f.detailOffset, detail2ID = f.detail2ID, detail2Offset = f.detail2Offset };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static PlayerFace CreateFace(int eyeID, Vector2 eyeOffset, int mouthID, Vector2 mouthOffset, int detailID, Vector2 detailOffset, int detail2ID, Vector2 detail2Offset)
    {
        return new PlayerFace { eyeID = eyeID, eyeOffset = eyeOffset, mouthID = mouthID, mouthOffset = mouthOffset,
            detailID = detailID, detailOffset = detailOffset, detail2ID = detail2ID, detail2Offset = detail2Offset };
    }

    // a part's item id and offset by type and slot, as the editor reads and sets them
    internal int PartOf(CharacterItemType type, int slot) => type == CharacterItemType.Eyes ? eyeID : type == CharacterItemType.Mouth ? mouthID : slot == 0 ? detailID : detail2ID;
    internal Vector2 OffsetOf(CharacterItemType type, int slot) => type == CharacterItemType.Eyes ? eyeOffset : type == CharacterItemType.Mouth ? mouthOffset : slot == 0 ? detailOffset : detail2Offset;
    internal void SetPart(CharacterItemType type, int slot, int id)
    {
        if (type == CharacterItemType.Eyes) eyeID = id;
        else if (type == CharacterItemType.Mouth) mouthID = id;
        else if (slot == 0) detailID = id;
        else detail2ID = id;
    }
}

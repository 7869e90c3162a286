// Stand-in for the game's online play: joining a room as an actor, and a remote player's character coming into the round.
using Photon.Pun;
using UnityEngine;

public static partial class GameWorld
{
    // Offline mode off, in a room as that actor; my characters' views become that actor's.
    public static void GoOnline(int actor)
    {
        int old = PhotonNetwork.LocalPlayer.ActorNumber;
        PhotonNetwork.LocalPlayer = new Photon.Realtime.Player(actor, PhotonNetwork.NickName);
        PhotonNetwork.CurrentRoom = new Photon.Realtime.Room();
        PhotonNetwork.OfflineMode = false;
        if (PlayerManager.instance == null) return;
        foreach (Player p in PlayerManager.instance.players)
            if (p != null && p.data.view.OwnerActorNr == old) p.data.view.OwnerActorNr = actor;
    }

    // Another actor's character: its view not mine, wearing the face its owner sent (the ids and offsets of saved face slot).
    public static Player Join(int actor, int slot)
    {
        PlayerFace sent = EditorScene().playerFaces[slot];
        int id = PlayerManager.instance.players.Count;
        Player p = SpawnPlayer(id, new Vector3(id * 8f, 0f, 0f), actor);
        var face = new GameObject("Face").AddComponent<CharacterCreatorItemEquipper>();
        face.transform.SetParent(p.transform, false);
        face.transform.localScale = Vector3.one * 0.2f;
        face.itemParent = face.gameObject;
        face.EquipFace(PlayerFace.CreateFace(sent.eyeID, sent.eyeOffset, sent.mouthID, sent.mouthOffset,
            sent.detailID, sent.detailOffset, sent.detail2ID, sent.detail2Offset));
        return p;
    }
}

// Stand-in for Photon PUN: PhotonNetwork (offline by default), PhotonView, Room and Player.
using UnityEngine;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        /// <summary>
        /// OfflineMode starts true in this stub, unlike Photon PUN, where it is false until code
        /// sets it.
        /// </summary>
        public static bool OfflineMode { get; set; } = true;
        public static Photon.Realtime.Room CurrentRoom { get; set; }
        public static Photon.Realtime.Player LocalPlayer { get; set; } = new Photon.Realtime.Player(1, "");
        public static string NickName => LocalPlayer != null ? LocalPlayer.NickName : "";
    }

    public partial class PhotonView : MonoBehaviour
    {
        public int OwnerActorNr;
        public bool IsMine => PhotonNetwork.OfflineMode || PhotonNetwork.LocalPlayer == null || OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;
    }
}

namespace Photon.Realtime
{
    public partial class Room { }

    public partial class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; }
        public Player(int actorNumber, string nickName) { ActorNumber = actorNumber; NickName = nickName; }
    }
}

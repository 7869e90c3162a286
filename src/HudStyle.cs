using System;
using System.Linq;
using UnityEngine;

namespace Customizations
{
    /// <summary>
    /// One player's HUD colors, one slot per recolorable part (<see cref="HudPart"/>). A null
    /// slot keeps the game/theme color for that part.
    /// </summary>
    internal class HudStyle
    {
        /// <summary>
        /// Slot i belongs to HudPart i. It holds resolved colors, not tokens, so GAME and SAME are
        /// already null here.
        /// </summary>
        public readonly Color?[] Colors = new Color?[HudColors.Count];

        /// <summary>
        /// Built from all-null tokens, yet not every slot is null: DAMAGE is red. One instance is
        /// shared by every player without a style of their own.
        /// </summary>
        public static readonly HudStyle Defaults = FromTokens(null);

        public Color? Ammo          { get { return Colors[(int)HudPart.Ammo]; } }
        public Color? Ring          { get { return Colors[(int)HudPart.Ring]; } }
        public Color? Bar           { get { return Colors[(int)HudPart.Bar]; } }
        public Color? BarBack       { get { return Colors[(int)HudPart.BarBack]; } }
        public Color? BarDeplete    { get { return Colors[(int)HudPart.BarDeplete]; } }
        public Color? Health        { get { return Colors[(int)HudPart.Health]; } }
        public Color? Damage        { get { return Colors[(int)HudPart.Damage]; } }
        public Color? Heal          { get { return Colors[(int)HudPart.Heal]; } }

        /// <summary>Resolved colors from per-part tokens (<c>tokens[i]</c> for <see cref="HudPart"/> <c>i</c>); null token = the part's home entry.</summary>
        public static HudStyle FromTokens(string[] tokens)
        {
            var s = new HudStyle();
            for (int i = 0; i < HudColors.Count; i++)
                s.Colors[i] = HudColors.Resolve((HudPart)i, tokens != null && i < tokens.Length ? tokens[i] : null);
            return s;
        }

        /// <summary>
        /// Textual form sent in the style message. Version 3 is the current layout: one RRGGBB
        /// (or "-") per part in <see cref="HudPart"/> order. Version 1/2 are older layouts
        /// ("1|..." is AMMO|BAR|HEALTH|DAMAGE|HEAL, "2|..." adds RING) and still parse.
        /// </summary>
        public string Serialize()
        {
            // The defaults serialise as "3|-|-|-|-|-|-|FF3B30|-", nine fields. A "-" tells the
            // receiver to use its own game color for that part.
            return "3|" + string.Join("|", Colors.Select(c => c.HasValue ? ColorUtility.ToHtmlStringRGB(c.Value) : "-"));
        }

        public static HudStyle Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            string[] f = s.Split('|');
            var st = new HudStyle();
            if (f[0] == "3" && f.Length >= 9)               // current layout, one slot per HudPart
            {
                // An unreadable field becomes null rather than rejecting the whole message. Fields
                // past the ninth are ignored.
                for (int i = 0; i < HudColors.Count; i++) st.Colors[i] = Slot(f[i + 1]);
                return st;
            }
            // Parts the older layouts lack stay null. "1" never sets RING, and neither does a "2"
            // with only six fields.
            if ((f[0] == "1" || f[0] == "2") && f.Length >= 6)  // AMMO|BAR|HEALTH|DAMAGE|HEAL[|RING]
            {
                st.Colors[(int)HudPart.Ammo] = Slot(f[1]);
                st.Colors[(int)HudPart.Bar] = Slot(f[2]);
                st.Colors[(int)HudPart.Health] = Slot(f[3]);
                st.Colors[(int)HudPart.Damage] = Slot(f[4]);
                st.Colors[(int)HudPart.Heal] = Slot(f[5]);
                if (f[0] == "2" && f.Length >= 7) st.Colors[(int)HudPart.Ring] = Slot(f[6]);
                return st;
            }
            // An unknown version or too few fields; the receiver then keeps whatever it already
            // had for that player.
            return null;
        }

        internal static Color? Slot(string v)
        {
            // Only hex is read here. A "#" is added first, so a name like "Red" fails and gives
            // null.
            return v == "-" ? null : HudColors.Parse("#" + v);
        }
    }

    /// <summary>
    /// Every player's HUD colors: local slots by playerID and remote ones by Photon actor
    /// number, keyed so colors follow the character even if array slots shift around a room.
    /// </summary>
    internal static class Styles
    {
        private const int LocalSlots = 4;

        private static readonly HudStyle[] local = Enumerable.Repeat(HudStyle.Defaults, LocalSlots).ToArray();
        /// <summary>
        /// Starts as null, which never equals a key (at least ""), so the first Tick fills every
        /// slot, raises Changed and queues a send.
        /// </summary>
        private static readonly string[] localKey = new string[LocalSlots];
        private static readonly System.Collections.Generic.Dictionary<int, HudStyle> remote =
            new System.Collections.Generic.Dictionary<int, HudStyle>();

        /// <summary>Bumped on any change.</summary>
        public static int Version;

        /// <summary>
        /// Slot 0 is the only local style sent to other players.
        /// </summary>
        public static HudStyle Mine { get { return local[0]; } }

        public static void Tick()
        {
            var cc = CharacterCreatorHandler.instance;
            bool changed = false; bool mineChanged = false;
            for (int i = 0; i < LocalSlots; i++)
            {
                FaceExtras fe = FaceStore.Get(cc != null && cc.selectedPlayerFaces != null && i < cc.selectedPlayerFaces.Length
                    ? cc.selectedPlayerFaces[i] : null);
                string key = fe != null ? fe.ColorKey() : "";
                // Rebuild only when the face's color key changes, so the quarter-second Tick is
                // cheap when nothing moves.
                if (key == localKey[i]) continue;
                localKey[i] = key;
                local[i] = fe != null ? HudStyle.FromTokens(fe.Colors) : HudStyle.Defaults;
                changed = true;
                if (i == 0) mineChanged = true;
            }
            if (changed) Changed();
            if (mineChanged) StyleNet.SendLocalSoon();
        }

        public static void SetRemote(int actor, HudStyle s) { remote[actor] = s; Changed(); }

        private static void Changed()
        {
            Version++;
            CustomizationsPlugin.SettingsVersion++;
            TooMuchHudHooks.RefreshHealthTexts();
        }

        /// <summary>Offline each local player uses the slot of their playerID; in a room my own
        /// characters use mine and others use what reached me over the network.</summary>
        public static HudStyle For(Player p)
        {
            if (p == null) return HudStyle.Defaults;
            var view = p.data != null ? p.data.view : null;
            // In a room, every character whose view is mine, or that has no view, uses slot 0
            // whatever its playerID.
            if (!Photon.Pun.PhotonNetwork.OfflineMode && Photon.Pun.PhotonNetwork.CurrentRoom != null)
            {
                if (view != null && !view.IsMine)
                {
                    HudStyle s;
                    // Until that actor's message arrives, the defaults.
                    return remote.TryGetValue(view.OwnerActorNr, out s) ? s : HudStyle.Defaults;
                }
                return Mine;
            }
            int id = p.playerID;
            if (id < 0 || id >= LocalSlots) return HudStyle.Defaults;
            return local[id];
        }
    }

    /// <summary>Sends my HUD colors to the other players in the room.</summary>
    internal static class StyleNet
    {
        /// <summary>
        /// Ships my style shortly after a change instead of right away, so several edits in a
        /// row are sent only once.
        /// </summary>
        public static void SendLocalSoon() { sendAt = UnityEngine.Time.unscaledTime + 0.5f; }

        /// <summary>
        /// Negative means nothing is pending. Each SendLocalSoon moves the deadline, so edits at
        /// 10.0 s and 10.3 s are sent once, at 10.8 s. Unscaled time keeps this running while the
        /// game is paused.
        /// </summary>
        private static float sendAt = -1f;

        public static void Tick()
        {
            if (sendAt >= 0f && UnityEngine.Time.unscaledTime >= sendAt)
            {
                // Cleared before sending, so a send that returns early is not retried every frame.
                sendAt = -1f;
                SendLocal();
            }
        }

        /// <summary>(Re)broadcasts my own style, for late joiners and mid-game color changes.</summary>
        public static void SendLocal()
        {
            if (Photon.Pun.PhotonNetwork.OfflineMode || Photon.Pun.PhotonNetwork.CurrentRoom == null
                || Photon.Pun.PhotonNetwork.LocalPlayer == null) return;
            // RPC_Others skips the sender. The actor number travels in the message because the
            // receiver stores the style under it.
            UnboundLib.NetworkingManager.RPC_Others(typeof(StyleNet), "RPCA_Style",
                Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber, Styles.Mine.Serialize());
        }

        [UnboundLib.Networking.UnboundRPC]
        private static void RPCA_Style(int actor, string data)
        {
            var s = HudStyle.Parse(data);
            if (s != null) Styles.SetRemote(actor, s);
        }
    }

    /// <summary>When a player stands up (new round / join), ship my style and face to them.</summary>
    [HarmonyLib.HarmonyPatch(typeof(Player), "Start")]
    internal static class Player_Start_Share
    {
        /// <summary>
        /// Far in the past so the first remote start is always answered.
        /// </summary>
        private static float lastShare = -10f;

        private static void Postfix(Player __instance)
        {
            // Caught so a failure here never propagates out of Player.Start.
            try
            {
                if (Photon.Pun.PhotonNetwork.OfflineMode || Photon.Pun.PhotonNetwork.CurrentRoom == null) return;
                bool mine = __instance.data != null && __instance.data.view != null && __instance.data.view.IsMine;
                // Remote starts are throttled so two clients don't keep answering each other.
                if (!mine && UnityEngine.Time.unscaledTime - lastShare < 1f) return;
                // Also stamped on my own starts, so a remote start within a second after one of
                // mine is skipped.
                lastShare = UnityEngine.Time.unscaledTime;
                // Tick first so Mine reflects the current face choice, not one up to 0.25 s old.
                Styles.Tick();
                StyleNet.SendLocal();
                FaceNet.Send(CharacterCreatorHandler.instance?.selectedPlayerFaces?[0]);
            }
            catch (Exception e) { CustomizationsPlugin.Log.LogWarning("Could not share colors/face: " + e.Message); }
        }
    }
}

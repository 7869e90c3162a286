// Stand-in for UnboundLib: the library's plug-in (client-side mods, mod menus, the UNBOUND title label) and its networking.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UnboundLib
{
    [BepInPlugin("com.willis.rounds.unbound", "UnboundLib", "3.2.0")]
    public partial class Unbound : BaseUnityPlugin
    {
        public static Unbound Instance { get; private set; }
        public static readonly List<string> ClientSideMods = new List<string>();
        public static readonly List<ModMenu> Menus = new List<ModMenu>();
        public static TMP_FontAsset LibraryFont;
        private TextMeshProUGUI title;

        private void Awake()
        {
            Instance = this;
            if (LibraryFont == null) { LibraryFont = ScriptableObject.CreateInstance<TMP_FontAsset>(); LibraryFont.name = "Library Font"; }
        }

        public static void RegisterClientSideMod(string GUID) { if (!ClientSideMods.Contains(GUID)) ClientSideMods.Add(GUID); }

        public static void RegisterMenu(string name, UnityAction buttonAction, Action<GameObject> guiAction, GameObject parentForMenu = null, bool showInPauseMenu = false)
        {
            Menus.Add(new ModMenu { Name = name, ButtonAction = buttonAction, GuiAction = guiAction });
        }

        // The library's big UNBOUND label on the title screen.
        internal void AddTitleLabel(Transform titleCanvas)
        {
            if (title != null) return;
            var go = new GameObject("UNBOUND", typeof(RectTransform));
            go.transform.SetParent(titleCanvas, false);
            var rt = (RectTransform)go.transform;
            rt.anchoredPosition = new Vector2(0f, 300f);
            rt.sizeDelta = new Vector2(1200f, 120f);
            title = go.AddComponent<TextMeshProUGUI>();
            title.font = LibraryFont;
            title.fontSize = 80f;
            title.color = new Color(1f, 0.55f, 0.15f);
            title.alignment = TextAlignmentOptions.Center;
            title.text = "UNBOUND";
        }
    }

    public partial class ModMenu
    {
        private static GameObject options;
        public string Name;
        public UnityAction ButtonAction;
        public Action<GameObject> GuiAction;
        public GameObject Page;

        // A click on the mod's entry in the options menu: a fresh page under the options canvas, filled by the mod's builder.
        public GameObject Open()
        {
            if (options == null) options = new GameObject("MODS", typeof(RectTransform), typeof(Canvas));
            if (Page != null) UnityEngine.Object.DestroyImmediate(Page);
            Page = new GameObject(Name, typeof(RectTransform));
            Page.transform.SetParent(options.transform, false);
            ButtonAction?.Invoke();
            GuiAction?.Invoke(Page);
            return Page;
        }
    }

    public static partial class NetworkingManager
    {
        // In a room it goes to the other players (the host prints it); offline there is no one to send to.
        public static void RPC_Others(Type targetType, string methodName, params object[] data)
        {
            if (Photon.Pun.PhotonNetwork.OfflineMode || Photon.Pun.PhotonNetwork.CurrentRoom == null) return;
            Console.WriteLine("RPC to others: " + targetType.Name + "." + methodName + "(" + string.Join(", ", data) + ")");
        }

        // What arrives from another player: the [UnboundRPC] static method of that name runs, the arguments as its parameters' types.
        public static void Receive(Type targetType, string methodName, params object[] data)
        {
            MethodInfo m = targetType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetCustomAttribute<Networking.UnboundRPC>() == null) throw new MissingMethodException(targetType.Name, methodName);
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length != data.Length) throw new ArgumentException(methodName + " takes " + ps.Length + " arguments, not " + data.Length + ".");
            var args = new object[data.Length];
            for (int i = 0; i < data.Length; i++)
                args[i] = data[i] == null || ps[i].ParameterType.IsInstanceOfType(data[i]) ? data[i]
                    : Convert.ChangeType(data[i], ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            m.Invoke(null, args);
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public partial class UnboundRPC : Attribute { }
}

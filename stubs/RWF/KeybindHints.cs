// Stand-in for RWF: its plug-in and the lobby's keybind hints (RWF.UI.KeybindHints), rows stacked on a screen-space canvas.
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RWF
{
    [BepInPlugin(Guid, "RWF", "2.0.0")]
    public class RWFMod : BaseUnityPlugin
    {
        public const string Guid = "rwf.standin";

        // The lobby the game opens on shows its keys.
        private void Start()
        {
            UI.KeybindHints.AddHint("[E] EDIT CHARACTER");
            UI.KeybindHints.AddHint("[SPACE] READY");
            UI.KeybindHints.AddHint("[ESC] LEAVE LOBBY");
        }
    }
}

namespace RWF.UI
{
    public static class KeybindHints
    {
        private static GameObject _KeybindHintsHolder;

        // The holder (made on first use): bottom-left of an overlay canvas, rows from its top down.
        public static GameObject KeybindHintsHolder
        {
            get
            {
                if (_KeybindHintsHolder != null) return _KeybindHintsHolder;
                var canvas = new GameObject("KeybindHints", typeof(RectTransform), typeof(Canvas));
                Object.DontDestroyOnLoad(canvas);
                Canvas c = canvas.GetComponent<Canvas>();
                c.renderMode = RenderMode.ScreenSpaceOverlay;
                c.sortingOrder = 10;
                _KeybindHintsHolder = new GameObject("KeybindHintsHolder", typeof(RectTransform));
                var rt = (RectTransform)_KeybindHintsHolder.transform;
                rt.SetParent(canvas.transform, false);
                rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
                rt.sizeDelta = new Vector2(520f, 170f);
                rt.anchoredPosition = new Vector2(30f, 30f);
                var group = _KeybindHintsHolder.AddComponent<VerticalLayoutGroup>();
                group.childAlignment = TextAnchor.UpperLeft;
                group.spacing = 6f;
                group.padding = new RectOffset(0, 0, 4, 4);
                group.childForceExpandHeight = false;
                return _KeybindHintsHolder;
            }
        }

        // One more row under the others.
        public static TextMeshProUGUI AddHint(string hint)
        {
            var row = new GameObject("Hint", typeof(RectTransform));
            row.transform.SetParent(KeybindHintsHolder.transform, false);
            var text = row.AddComponent<TextMeshProUGUI>();
            text.text = hint;
            text.fontSize = 26f;
            text.raycastTarget = false;
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)KeybindHintsHolder.transform);
            return text;
        }
    }
}

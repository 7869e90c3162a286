// Stand-in for TooMuchHUD's HealthBarText: the health number on a player's health bar, and its look of the bar.
using System.Globalization;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace TooMuchHUD
{
    public class HealthBarText : MonoBehaviour
    {
        public Player player;
        private TextMeshProUGUI tm;
        private float lastHealth = -1f;

        // Puts the number on the bar's canvas, drawn above everything else (it raises the canvas's sorting).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start()
        {
            Canvas canvas = GetComponentInChildren<Canvas>(true);
            if (canvas == null) return;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 100;
            Place(canvas.transform.Find("PlayerName"), StatusHUDMod.ShowPlayerName.Value, StatusHUDMod.PlayerNameHeight.Value);
            Place(canvas.transform.Find("Image"), StatusHUDMod.ShowHealthBar.Value, StatusHUDMod.HealthBarHeight.Value);
            var go = new GameObject("HealthText", typeof(RectTransform));
            go.transform.SetParent(canvas.transform, false);
            go.transform.localPosition = new Vector3(0f, StatusHUDMod.HealthTextHeight.Value, 0f);
            go.SetActive(StatusHUDMod.ShowHealthNumbers.Value);
            tm = go.AddComponent<TextMeshProUGUI>();
            tm.fontSize = StatusHUDMod.HealthTextSize.Value;
            tm.alignment = TextAlignmentOptions.Center;
        }

        private static void Place(Transform t, bool shown, float y)
        {
            if (t == null) return;
            t.gameObject.SetActive(shown);
            t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (tm == null || player == null || player.data == null) return;
            float health = player.data.health;
            if (health == lastHealth) return;
            lastHealth = health;
            tm.text = Mathf.CeilToInt(health).ToString(CultureInfo.InvariantCulture);
        }
    }
}

using TMPro;
using UnityEngine;

namespace Customizations
{
    /// <summary>
    /// While the title screen shows, puts the modpack's words (Modpack/Title) in the library's
    /// UNBOUND label, so they keep that label's font, size and color. An empty title keeps UNBOUND.
    /// </summary>
    internal class TitleText : MonoBehaviour
    {
        private const string Library = "UNBOUND";
        private TextMeshProUGUI label;
        private float nextLook;

        private void Update()
        {
            if (label == null)
            {
                // The label is looked for at most twice a second until it is found.
                if (Time.unscaledTime < nextLook) return;
                nextLook = Time.unscaledTime + 0.5f;
                foreach (var t in FindObjectsOfType<TextMeshProUGUI>())
                    if (t.text == Library) { label = t; break; }
                if (label == null) return;
            }
            if (!label.isActiveAndEnabled) return;
            string title = CustomizationsPlugin.MenuTitle != null ? CustomizationsPlugin.MenuTitle.Value : null;
            string want = string.IsNullOrWhiteSpace(title) ? Library : title.Trim();
            if (label.text != want) label.text = want;
        }
    }
}

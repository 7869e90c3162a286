// Stand-in for UnboundLib's menu builder: texts, sliders, toggles and buttons stacked in a mod's options page.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib.Utils.UI
{
    public static partial class MenuHandler
    {
        private static GameObject Row(string name, GameObject parent, float height)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(800f, height);
            return go;
        }

        private static TextMeshProUGUI Label(GameObject row, string text, int fontSize)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(row.transform, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = fontSize;
            return t;
        }

        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize = 60)
        {
            GameObject row = Row("Text " + text, parent, fontSize * 1.2f);
            uiText = Label(row, text, fontSize);
            return row;
        }

        public static GameObject CreateButton(string text, GameObject parent, UnityAction onClickAction = null, int fontSize = 60)
        {
            GameObject row = Row("Button " + text, parent, fontSize * 1.2f);
            row.AddComponent<Image>();
            Button b = row.AddComponent<Button>();
            if (onClickAction != null) b.onClick.AddListener(onClickAction);
            Label(row, text, fontSize);
            return row;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, UnityAction<bool> onValueChangedAction = null, int fontSize = 60)
        {
            GameObject row = Row("Toggle " + text, parent, fontSize * 1.2f);
            var box = new GameObject("Toggle", typeof(RectTransform));
            box.transform.SetParent(row.transform, false);
            box.AddComponent<Image>();
            Toggle t = box.AddComponent<Toggle>();
            t.SetIsOnWithoutNotify(value);
            if (onValueChangedAction != null) t.onValueChanged.AddListener(onValueChangedAction);
            Label(row, text, fontSize);
            return row;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float min, float max, float value, UnityAction<float> onValueChangedAction, out Slider slider, bool wholeNumbers = false)
        {
            GameObject row = Row("Slider " + text, parent, fontSize * 1.5f);
            Label(row, text, fontSize);
            var bar = new GameObject("Slider", typeof(RectTransform));
            bar.transform.SetParent(row.transform, false);
            slider = bar.AddComponent<Slider>();
            slider.wholeNumbers = wholeNumbers;
            slider.minValue = min;
            slider.maxValue = max;
            slider.SetValueWithoutNotify(value);
            if (onValueChangedAction != null) slider.onValueChanged.AddListener(onValueChangedAction);
            return row;
        }
    }
}

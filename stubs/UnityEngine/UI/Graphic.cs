// Stand-in for UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, Text, GraphicRaycaster, TextAnchor.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        private Color colorRaw = Color.white;
        /// <summary>
        /// The setter only stores the colour in this stub; Unity's Graphic also marks its vertices
        /// dirty so the change is redrawn.
        /// </summary>
        public virtual Color color { get { return colorRaw; } set { colorRaw = value; } }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Radial360 }
        private float fill = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
        public bool preserveAspect { get; set; }
    }

    public partial class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster { }
}

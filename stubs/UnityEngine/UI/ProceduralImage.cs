// Stand-in for UnityEngine.UI.ProceduralImage: rounded images and their shape modifiers.

namespace UnityEngine.UI.ProceduralImage
{
    public partial class ProceduralImage : Image
    {
        public float BorderWidth { get; set; }

        // The shape comes from a modifier component beside the image; setting the type swaps it.
        public System.Type ModifierType
        {
            get { return GetComponent<ProceduralImageModifier>()?.GetType(); }
            set
            {
                ProceduralImageModifier old = GetComponent<ProceduralImageModifier>();
                if (old != null && old.GetType() == value) return;
                if (old != null) Object.DestroyImmediate(old);
                if (value != null) gameObject.AddComponent(value);
            }
        }
    }

    public abstract partial class ProceduralImageModifier : MonoBehaviour { }

    public partial class UniformModifier : ProceduralImageModifier
    {
        public float Radius { get; set; }
    }
}

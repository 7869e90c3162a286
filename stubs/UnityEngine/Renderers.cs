// Stand-in for UnityEngine renderers and assets: Renderer, SpriteRenderer, Line/Trail/MeshRenderer, SpriteMask, Sprite, Material, Shader, Gradient, AnimationCurve, SortingLayer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask }
    public enum GradientMode { Blend, Fixed }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        public int sortingOrder;
        public SpriteMaskInteraction maskInteraction;
        private Material shared, own;
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        public Material sharedMaterial { get { return shared; } set { shared = value; own = null; } }
        // Reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get { if (own == null) { own = shared != null ? new Material(shared) : new Material((Shader)null); shared = own; } return own; }
            set { shared = own = value; }
        }
        /// <summary>
        /// Every renderer but SpriteRenderer gets a zero-size box at its position in this stub,
        /// unlike Unity, whose bounds enclose what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 s = transform.lossyScale;
                Vector3 size = sprite.bounds.size;
                return new Bounds(transform.TransformPoint(sprite.bounds.center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
            }
        }
    }

    public partial class LineRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
    }

    public partial class TrailRenderer : Renderer
    {
        public float time = 5f;
        public AnimationCurve widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public float widthMultiplier = 1f;
        public int numCapVertices;
        public float minVertexDistance = 0.1f;
        public Gradient colorGradient = new Gradient();
        /// <summary>
        /// Does nothing in this stub; Unity's Clear removes every point of the trail.
        /// </summary>
        public void Clear() { }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class MeshFilter : Component { }

    public partial class SpriteMask : Renderer
    {
        public Sprite sprite;
        public bool isCustomRangeActive;
        public int frontSortingLayerID, frontSortingOrder, backSortingLayerID, backSortingOrder;
    }

    public static partial class SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };
        /// <summary>
        /// An unknown name is added as a new layer with the next list index in this stub; Unity
        /// never creates sorting layers at runtime.
        /// </summary>
        public static int NameToID(string name) { int i = names.IndexOf(name); if (i < 0) { names.Add(name); i = names.Count - 1; } return i; }
        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
    }

    public partial class Texture : Object { }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public sealed partial class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        // local bounds in world units, the pivot at the origin
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        // pivot is normalised (0..1), as in the engine's call
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public partial class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Copies only shader, color and name here; Unity copies every property of the source.
        /// </summary>
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public partial class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        // copies, as in the engine
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])colors.Clone(); } set { colors = (GradientColorKey[])value.Clone(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])alphas.Clone(); } set { alphas = (GradientAlphaKey[])value.Clone(); } }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    // Nothing evaluates a curve here, so it keeps no keys.
    [Serializable]
    public partial class AnimationCurve
    {
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve();
    }
}

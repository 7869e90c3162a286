// Stand-in for the game's small UI behaviours and camera holder: HoverEvent, HoverEventColor, HoverEvent_WobbleButton, ScaleShake, MainCam.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class HoverEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UnityEvent enterEvent = new UnityEvent();
    public UnityEvent exitEvent = new UnityEvent();
    public void OnPointerEnter(PointerEventData eventData) { enterEvent.Invoke(); }
    public void OnPointerExit(PointerEventData eventData) { exitEvent.Invoke(); }
}

// tints the object's graphic while the pointer is over it
public partial class HoverEventColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Color hoverColor = Color.white;
    private Color normal;
    private bool over;
    public void OnPointerEnter(PointerEventData eventData)
    {
        Graphic g = GetComponent<Graphic>();
        if (g == null || over) return;
        over = true; normal = g.color; g.color = hoverColor;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        Graphic g = GetComponent<Graphic>();
        if (g == null || !over) return;
        over = false; g.color = normal;
    }
}

// gives the button's ScaleShake a push as the pointer comes over it
public partial class HoverEvent_WobbleButton : MonoBehaviour, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData) { GetComponent<ScaleShake>()?.AddForce(0.5f); }
}

// springs the object's scale toward a target
public partial class ScaleShake : MonoBehaviour
{
    public bool useTimeScale = true;
    public float spring = 1f;
    public float drag = 1f;
    public float multiplier = 1f;
    private float target = 1f, velocity;

    public void SetTarget(float scale) { target = scale; }
    public void AddForce(float force) { velocity += force * multiplier; }

    private void Update()
    {
        float dt = useTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
        float s = transform.localScale.x;
        velocity += (target - s) * spring * 60f * dt;
        velocity -= velocity * drag * 10f * dt;
        s += velocity * dt * 10f;
        transform.localScale = new Vector3(s, s, s);
    }
}

public partial class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;
    private void Awake() { instance = this; if (cam == null) cam = GetComponent<Camera>(); }
}

// the game's localised label: writes its text into the label below it when it wakes, as the scene loads
public partial class LocalizedText : MonoBehaviour
{
    public string text = "";
    private void Awake()
    {
        TMPro.TMP_Text label = GetComponentInChildren<TMPro.TMP_Text>(true);
        if (label != null) label.text = text;
    }
}

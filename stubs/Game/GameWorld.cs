// Stand-in for the game's world as the host drives it: boot and the title screen (the round, Edit Character and online play are in partial files beside it).
using UnityEngine;

public static partial class GameWorld
{
    private static GameObject title;

    // The scene the game starts with: the main camera and the managers.
    public static void Boot()
    {
        if (MainCam.instance != null) return;
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.position = new Vector3(0f, 0f, -100f);
        cam.AddComponent<Camera>().orthographicSize = 20f;
        cam.AddComponent<MainCam>();
        var managers = new GameObject("Managers");
        managers.AddComponent<PlayerManager>();
        managers.AddComponent<SoundImplementation.SoundPlayerStatic>();
        // the player assigner holds its prefab from the start, as in the game's scene
        _ = PlayerPrefab;
    }

    // The title screen: a screen-space canvas "Title"; UnboundLib puts its UNBOUND label on it.
    public static void ShowTitle()
    {
        if (title == null)
        {
            title = new GameObject("Title", typeof(RectTransform), typeof(Canvas));
            title.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var rt = (RectTransform)title.transform;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
        title.SetActive(true);
        if (UnboundLib.Unbound.Instance != null) UnboundLib.Unbound.Instance.AddTitleLabel(title.transform);
    }
}

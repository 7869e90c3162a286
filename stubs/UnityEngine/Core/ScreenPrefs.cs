// Stand-in for UnityEngine.Screen's start-up size: the window size the player's prefs keep, as a standalone player restores it.
namespace UnityEngine
{
    public static partial class Screen
    {
        static Screen()
        {
            width = PlayerPrefs.GetInt("Screenmanager Resolution Width", width);
            height = PlayerPrefs.GetInt("Screenmanager Resolution Height", height);
        }
    }
}

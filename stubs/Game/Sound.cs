// Stand-in for the game's sound player.
namespace SoundImplementation
{
    public partial class SoundPlayerStatic : UnityEngine.MonoBehaviour
    {
        public static SoundPlayerStatic Instance;
        public int ButtonClicks { get; private set; }
        private void Awake() { Instance = this; }
        /// <summary>
        /// Only counts the click here; the game's plays a click sound.
        /// </summary>
        public void PlayButtonClick() { ButtonClicks++; }
    }
}

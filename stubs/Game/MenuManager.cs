// Stand-in for the game's MenuManager: the current page and the menu's click and hover sounds.
using UnityEngine;

public partial class MenuManager : MonoBehaviour
{
    public enum MenuClickEffectType { Tick }
    public static MenuManager instance;
    public MenuPage currentMenuPage;
    public Sound soundTick, soundHover;

    void Awake() { instance = this; }

    public void MenuEffectClick(MenuClickEffectType effectType, MenuPage parentPage = null, float pitch = -1f, float volume = -1f)
    {
        Sound sound = soundTick;
        if (pitch != -1f) sound.Pitch = pitch;
        if (volume != -1f) sound.Volume = volume;
        sound.Play(transform.position);
    }

    public void MenuEffectHover() => soundHover.Play(transform.position);
}

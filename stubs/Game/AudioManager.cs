// Stand-in for the game's AudioManager: the one-shot source prefab, the mixer groups and the audio listener.
using UnityEngine;
using UnityEngine.Audio;

public partial class AudioManager : MonoBehaviour
{
    public enum AudioType { Default, Music }
    public static AudioManager instance;
    public GameObject AudioDefault;
    public AudioMixerGroup SoundMasterGroup, MusicMasterGroup;
    public AudioListenerFollow AudioListener;

    private void Awake() => instance = this;

    public AudioMixerGroup Group(AudioType type) => type == AudioType.Music ? MusicMasterGroup : SoundMasterGroup;
}

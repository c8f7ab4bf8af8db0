// Stand-in for the game's MusicEnemySighting: plays a sighting stinger when an enemy is seen.
using System.Collections;
using UnityEngine;

public partial class MusicEnemySighting : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] sightingClips = new AudioClip[0];
    public float cooldown = 5f;
    bool active;

    public void Sighted() { if (!active) StartCoroutine(Logic()); }

    IEnumerator Logic()
    {
        active = true;
        audioSource.clip = sightingClips[Random.Range(0, sightingClips.Length)];
        audioSource.Play();
        yield return new WaitForSeconds(cooldown);
        active = false;
    }
}

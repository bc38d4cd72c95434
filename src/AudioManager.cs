/*
 * Keeps itself in the static instance when Awake runs, and plays through its AudioSource the first
 * clip whose name matches a request.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    public AudioSource source;
    public AudioClip[] clips;

    void Awake()
    {
        instance = this;
    }

    // A name with no clip plays nothing.
    public void PlaySfxRequest(string name)
    {
        var clip = System.Array.Find(clips, c => c.name == name);
        if (clip != null)
        {
            source.PlayOneShot(clip);
        }
    }
}

// Stand-in for the engine's UnityEngine; the sound device writes each sound to the console.
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
}

public class MonoBehaviour : Object { }

public class GameObject : Object
{
    public GameObject(string name) { this.name = name; }

    public T AddComponent<T>() where T : Object, new()
    {
        var component = new T { name = name };
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }
}

public class AudioClip : Object
{
    /// <summary>
    /// Keeps only the name; Unity's clip also keeps length, channels and frequency.
    /// </summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new() { name = name };
}

public class AudioSource : Object
{
    public void PlayOneShot(AudioClip clip) => Console.WriteLine($"sound: {clip.name}");
}

// Stand-in for UnityEngine's TextAsset, ScriptableObject, AudioClip, AudioSource (the sound device:
// prints what would play) and PolygonCollider2D (Unity can't be had here).
using System;
using System.Globalization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public class AudioClip : Object
    {
        // A named clip; the stand-in has no sound data.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        public void Play()
        {
            Sound(clip, volume, loop);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Sound(clip, volume * volumeScale, false);
        }

        void Sound(AudioClip c, float v, bool loops)
        {
            if (c == null)
            {
                return;
            }
            Debug.Log("[Sound] play " + c.name + " volume " + v.ToString(CultureInfo.InvariantCulture) + (loops ? " loop" : ""));
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] stored = new Vector2[0];

        // Copies in and out, as Unity's does, so a caller's array never aliases the collider's.
        public Vector2[] points
        {
            get { return (Vector2[])stored.Clone(); }
            set { stored = (Vector2[])value.Clone(); }
        }
    }
}

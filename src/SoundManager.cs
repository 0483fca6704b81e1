/*
 * Looks up a clip by name in Clips and plays it on the one AudioSource, which Awake finds or adds.
 * Looping play replaces the source's clip, while one-shots overlap whatever is playing.
 */
using ElvoZa;
using UnityEngine;

/// <summary>
/// Plays the game's named clips through one AudioSource. Mute is kept in PlayerPrefs.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    private const string SOUND_MUTE_KEY = "GAME_SOUND_MUTE";

    public AudioClip[] Clips;

    private AudioSource source;

    public bool IsMute
    {
        get { return PlayerPrefs.GetInt(SOUND_MUTE_KEY, 0) == 1; }
        // Stored as 1 or 0; unset reads as not muted.
        set { PlayerPrefs.SetInt(SOUND_MUTE_KEY, value ? 1 : 0); }
    }

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
    }

    public void PlaySound(string name, bool loop = false, float volume = 1f)
    {
        // Muting only stops new sounds; a loop already playing keeps going.
        if (IsMute || Clips == null)
        {
            return;
        }
        for (int i = 0; i < Clips.Length; i++)
        {
            // The first clip whose name matches is played; an unknown name plays nothing.
            if (Clips[i] != null && Clips[i].name == name)
            {
                if (loop)
                {
                    source.clip = Clips[i];
                    source.loop = true;
                    source.volume = volume;
                    source.Play();
                }
                else
                {
                    source.PlayOneShot(Clips[i], volume);
                }
                return;
            }
        }
    }
}

/*
 * Exposes the volumes of the music and effect AudioSources and plays effects as one-shots on the
 * effect source.
 */
using UnityEngine;

/// <summary>
/// 声音控制：背景音乐和音效的音量，播放音效
/// </summary>
public class SoundController : MonoBehaviour
{
    public static SoundController instance;

    public AudioSource backgroundMusic;
    public AudioSource effectSound;

    public float BackgroundMusicVolume
    {
        get { return backgroundMusic.volume; }
        set { backgroundMusic.volume = value; }
    }

    public float EffectSoundVolume
    {
        get { return effectSound.volume; }
        set { effectSound.volume = value; }
    }

    void Awake()
    {
        instance = this;
    }

    public void PlaySoundEffect(AudioClip clip, bool loop, float volume)
    {
        // PlayOneShot scales by the source volume, so EffectSoundVolume 0.5 with volume 0.8 plays
        // at 0.4.
        effectSound.PlayOneShot(clip, volume);
    }
}

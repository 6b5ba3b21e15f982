/*
 * Plays sound effects and looping background music from clips loaded through Resources. Each clip
 * path is loaded once and then reused from mClips. One-shot sounds draw on a pool of child
 * AudioSources, while music has its own source made in Awake, which must run before any play call.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    Dictionary<string, AudioClip> mClips;

    public const string boomAudioPath = "Audio/boom";

    public const string propAudioPath = "Audio/prop";

    public const string winAudioPath = "Audio/win";

    public const string eventAudioPath = "Audio/event";

    private string defaultBgm = "default_bgm";

    private AudioSource bgmSource;
    private void Awake()
    {
        var go = new GameObject();
        go.name = "bgmSource";
        go.transform.parent = transform;
        bgmSource = go.AddComponent<AudioSource>();
        mClips = new Dictionary<string, AudioClip>();
    }

    List<AudioSource> mSources = new List<AudioSource>();

    /// <summary>
    /// Hands back the first pooled source that is idle or has no clip; only when all are busy does
    /// it add a new child source, so the pool grows to the peak number of overlapping sounds.
    /// </summary>
    public AudioSource GetAudioSource()
    {
        for (int i = 0; i < mSources.Count; i++)
        {
            var item = mSources[i];
            if (item.clip == null || !item.isPlaying)
            {
                return item;
            }
        }
        var go = new GameObject();
        go.name = "source";
        go.transform.parent = transform;
        var source = go.AddComponent<AudioSource>();
        mSources.Add(source);
        return source;
    }
    public void Play(AudioClip clip, float volume = 1, bool isLoop = false)
    {
        var source = GetAudioSource();
        source.clip = clip;
        source.loop = isLoop;
        source.volume = volume;
        source.Play();
    }

    public void PlayBgm(AudioClip clip)
    {
        // Assigning the clip that is already set does not restart the music.
        if (bgmSource.clip != clip)
        {
            bgmSource.clip = clip;
            bgmSource.loop = true;
            bgmSource.volume = 0.2f;
            bgmSource.Play();
        }
    }

    public void CloseBgm()
    {
        bgmSource.Stop();
        // Clearing the clip lets a later PlayBgm with the same track pass the check above and
        // start again.
        bgmSource.clip = null;
    }

    public void PlayBgm(string bgmName)
    {
        // A null or empty name falls back to default_bgm, loaded from Audio/default_bgm.
        if(string.IsNullOrEmpty(bgmName))
        {
            bgmName = defaultBgm;
        }
        string path = $"Audio/{bgmName}";
        Debug.Log(path);
        if (!mClips.ContainsKey(path))
        {
            AudioClip clip = Resources.Load<AudioClip>(path);
            // A clip missing from Resources is cached as null as well, so the load is not retried.
            mClips.Add(path, clip);
        }
        PlayBgm(mClips[path]);
    }

    public void PlayBoom()
    {
        if (!mClips.ContainsKey(boomAudioPath))
        {
            AudioClip clip = Resources.Load<AudioClip>(boomAudioPath);
            mClips.Add(boomAudioPath, clip);
        }
        Play(mClips[boomAudioPath], 0.2f, false);
    }

    public void PlayPropAudio()
    {
        if (!mClips.ContainsKey(propAudioPath))
        {
            AudioClip clip = Resources.Load<AudioClip>(propAudioPath);
            mClips.Add(propAudioPath, clip);
        }
        Play(mClips[propAudioPath], 0.6f, false);
    }

    public void PlayAudio(string path,float volume = 1)
    {
        if (!mClips.ContainsKey(path))
        {
            AudioClip clip = Resources.Load<AudioClip>(path);
            mClips.Add(path, clip);
        }
        Play(mClips[path], volume, false);
    }
}

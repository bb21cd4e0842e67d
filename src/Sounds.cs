using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On Android audio goes through native plugins with integer ids; elsewhere clips are streamed from
/// StreamingAssets into two AudioSources.
/// </summary>
public class Sounds : Singleton<Sounds>
{
    private int musicId;

    // Dictionary with SoundName - soundId
    private Dictionary<SoundName, int> soundIds = new Dictionary<SoundName, int>();

    private Dictionary<SoundName, AudioClip> soundAudioClips = new Dictionary<SoundName, AudioClip>();

    /// <summary>
    /// AudioSource where you can play music
    /// </summary>
    private AudioSource audioSourceMusic;

    /// <summary>
    /// AudioSource where you can play in-game sounds
    /// </summary>
    private AudioSource audioSourceSounds;

    private AudioClip musicAudioClip;

    private const string path = "Sounds/";
    private const string musicFileName = "Music.mp3";
    private string filePath;

    private const string poolError = "Use makePool() before load()";

    private const float soundVolume = 0.25f;


    /// <summary>
    /// Is music playing?
    /// </summary>
    private static bool isMusicPlaying;
    /// <summary>
    /// wasMusicPlaying stays true after StopMusic, so the music handle is released at quit if it
    /// was ever played.
    /// </summary>
    private bool wasMusicPlaying;
    /// <summary>
    /// Game time until which sounds are not played (DisableSoundsForATime).
    /// </summary>
    private float soundsDisabledUntil;


    private void Start()
    {
        DontDestroyOnLoad(gameObject);

        if (Application.platform == RuntimePlatform.Android)
        {
            // OnMusicLoaded starts playback if music is enabled.
            musicId = ANAMusic.load(path + musicFileName, false, true, OnMusicLoaded);

            // pool for playing sound
            AndroidNativeAudio.makePool((Enum.GetValues(typeof(SoundName)).Length));
            // loading all sounds up
            foreach (SoundName soundName in Enum.GetValues(typeof(SoundName)))
            {
                // The pool is sized to the number of SoundName values, one slot per sound.
                if (!soundIds.ContainsKey(soundName))
                {
                    soundIds.Add(soundName, AndroidNativeAudio.load(path + soundName.ToString() + ".mp3"));
                }
            }
        }
        else
        {
            filePath = "file://" + Application.streamingAssetsPath.Replace("//", "/") + "//Sounds//";
            audioSourceMusic = gameObject.AddComponent<AudioSource>();
            audioSourceSounds = gameObject.AddComponent<AudioSource>();
            audioSourceSounds.volume = soundVolume;


            StartCoroutine(LoadMusic());


            // loading all sounds up
            foreach (SoundName soundName in Enum.GetValues(typeof(SoundName)))
            {
                StartCoroutine(LoadSound(soundName));
            }
        }
    }


    private void OnMusicLoaded(int musicId)
    {
        // Settings may not be ready when the callback fires; any exception retries once after one
        // second.
        try
        {
            if (Singleton<Settings>.Instance.data.isMusicOn)
            {
                PlayMusic();
            }
        }
        catch
        {
            StartCoroutine(OnMusicLoaded(1f));
        }
    }

    private IEnumerator OnMusicLoaded(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (Singleton<Settings>.Instance.data.isMusicOn)
        {
            PlayMusic();
        }
    }


    /// <summary>
    /// Try to load and play music
    /// </summary>
    public void PlayMusic()
    {
        // The static flag stops repeated calls from restarting music that is already playing.
        if (!isMusicPlaying)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                ANAMusic.setLooping(musicId, true);
                ANAMusic.play(musicId);
            }
            // A paused source reports not playing, so the assigned clip tells a first start from a
            // resume.
            else if (audioSourceMusic.clip != musicAudioClip)
            {
                audioSourceMusic.clip = musicAudioClip;
                audioSourceMusic.loop = true;
                audioSourceMusic.Play();
            }
            else
            {
                audioSourceMusic.UnPause();
            }
            isMusicPlaying = true;
            wasMusicPlaying = true;
        }
    }


    /// <summary>
    /// Stop music which can be eventually played later
    /// </summary>
    public void StopMusic()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            ANAMusic.pauseAll();
        }
        else
        {
            audioSourceMusic.Pause();
        }
        isMusicPlaying = false;
    }


    /// <summary>
    /// Try to load and play given sound
    /// </summary>
    public void PlaySound(SoundName soundName)
    {
        if (Singleton<Settings>.Instance.data.isSoundOn && Time.time >= soundsDisabledUntil)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // Sounds removed by RemoveSoundsOfButtons or OnPoolProblem are loaded again on
                // demand here.
                if (!soundIds.ContainsKey(soundName))
                {
                    try
                    {
                        soundIds.Add(soundName, AndroidNativeAudio.load(path + soundName.ToString() + ".mp3"));
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains(poolError))
                        {
                            OnPoolProblem(soundName);
                        }
                    }
                }
                try
                {
                    int streamId = AndroidNativeAudio.play(soundIds[soundName], soundVolume, soundVolume, 1, 0, 1);
                    // A stream id of 0 means the sound is still loading; playback is retried each
                    // frame until it starts.
                    if (streamId == 0) // sound is loading so play it in next frame
                    {
                        StartCoroutine(PlaySoundInNextFrame(soundName));
                    }
                }
                catch
                {
                    // Any play failure rebuilds the pool and retries next frame, which can loop
                    // every frame while the failure lasts.
                    OnPoolProblem(soundName);
                    StartCoroutine(PlaySoundInNextFrame(soundName));
                }
            }
            else if (soundAudioClips.ContainsKey(soundName))
            {
                audioSourceSounds.PlayOneShot(soundAudioClips[soundName]);
            }
        }
    }


    /// <summary>
    /// Rebuilding the pool drops all earlier ids, so only the requested sound is loaded again and
    /// the others reload on demand.
    /// </summary>
    private void OnPoolProblem(SoundName soundName)
    {
        AndroidNativeAudio.makePool((Enum.GetValues(typeof(SoundName)).Length));
        soundIds.Clear();
        soundIds.Add(soundName, AndroidNativeAudio.load(path + soundName.ToString() + ".mp3"));
    }

    private IEnumerator PlaySoundInNextFrame(SoundName soundName)
    {
        yield return null; // wait for next frame to load
        PlaySound(soundName);
    }


    private IEnumerator LoadMusic()
    {
        WWW www = new WWW(filePath + musicFileName);
        yield return www;
        musicAudioClip = www.GetAudioClip(false, false, AudioType.MPEG);

        OnMusicLoaded(0);
    }


    private IEnumerator LoadSound(SoundName soundName)
    {
        WWW www = new WWW(filePath + soundName.ToString() + ".mp3");
        yield return www;
        // Add throws if the same sound loads twice; each name is loaded once in Start.
        soundAudioClips.Add(soundName, www.GetAudioClip(false, false, AudioType.MPEG));
    }


    /// <summary>
    /// Stop all sounds which is playing right now
    /// </summary>
    public void StopSounds()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidNativeAudio.pauseAll();
        }
        else
        {
            audioSourceSounds.Stop();
        }
    }


    public void OnApplicationQuit()
    {
        // Native audio is released on quit unless the leaving flow already marked the game as
        // closed.
        if (Application.platform == RuntimePlatform.Android && !LeavingGame.gameWasClosed)
        {
            ReleaseMusicAndSounds();
        }
    }


    private void ReleaseMusicAndSounds()
    {
        if (wasMusicPlaying)
        {
            ANAMusic.release(musicId);
        }
        AndroidNativeAudio.releasePool();
        soundIds.Clear();
    }


    /// <summary>
    /// Turn off sounds for a given time
    /// </summary>
    /// <param name="time">Time for disabling sound</param>
    public IEnumerator DisableSoundsForATime(float time)
    {
        // The player's setting is left alone; overlapping calls end with the last one.
        soundsDisabledUntil = Mathf.Max(soundsDisabledUntil, Time.time + time);
        yield break;
    }


    public void ReleasePool()
    {
        AndroidNativeAudio.releasePool();
    }


    /// <summary>
    /// When SoundName.ButtonPressed or SoundName.PanelClosed is played too many times in short time, audio stutters or resets the pool.
    /// Its because of AndroidNativeAudio class - all sounds are loading in first frame and only button pressed and panel closed sound
    /// must be also save somewhere and loading only when needed and not playing multiple times simultaneously.
    /// </summary>
    public void RemoveSoundsOfButtons()
    {
        soundIds.Remove(SoundName.ButtonPressed);
        soundIds.Remove(SoundName.PanelClosed);
    }
}

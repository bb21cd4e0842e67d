// Stands in for the Android Native Audio music player (ANAMusic): silent, keeps each music's id and state.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ANAMusic
{
    private class Music
    {
        public bool playing;
        public bool looping;
    }

    private static readonly Dictionary<int, Music> musics = new Dictionary<int, Music>();
    private static int lastId;

    static ANAMusic()
    {
        Simulation.WasReset += () =>
        {
            musics.Clear();
            lastId = 0;
        };
    }

    // The load finishes on the next frame, where loadedCallback gets the id.
    public static int load(string audioFile, bool usePersistentDataPath = false, bool loadAsync = true, Action<int> loadedCallback = null)
    {
        int id = ++lastId;
        musics[id] = new Music();
        if (loadedCallback != null)
        {
            Simulation.Post(() => loadedCallback(id));
        }
        return id;
    }

    public static void play(int musicID)
    {
        if (musics.TryGetValue(musicID, out Music music))
        {
            music.playing = true;
        }
    }

    public static void setLooping(int musicID, bool looping)
    {
        if (musics.TryGetValue(musicID, out Music music))
        {
            music.looping = looping;
        }
    }

    /// <summary>
    /// A music keeps playing until pauseAll or release, because nothing here ever reaches the end
    /// of a music. The real player stops a music that is not looping once it ends.
    /// </summary>
    public static bool isPlaying(int musicID)
    {
        return musics.TryGetValue(musicID, out Music music) && music.playing;
    }

    public static void pauseAll()
    {
        foreach (Music music in musics.Values)
        {
            music.playing = false;
        }
    }

    public static void release(int musicID)
    {
        musics.Remove(musicID);
    }

    public static void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            pauseAll();
        }
    }
}

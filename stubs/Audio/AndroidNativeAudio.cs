// Stands in for the Android Native Audio sound pool (AndroidNativeAudio): silent, keeps the pool, file ids and streams.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AndroidNativeAudio
{
    private static bool poolMade;
    private static readonly HashSet<int> files = new HashSet<int>();
    private static readonly HashSet<int> streams = new HashSet<int>();
    private static int lastFileId;
    private static int lastStreamId;

    static AndroidNativeAudio()
    {
        Simulation.WasReset += () =>
        {
            releasePool();
            lastFileId = 0;
            lastStreamId = 0;
        };
    }

    // A new pool drops the files loaded into the earlier one.
    public static void makePool(int maxStreams = 16)
    {
        poolMade = true;
        files.Clear();
        streams.Clear();
    }

    public static int load(string audioFile, bool usePersistentDataPath = false)
    {
        if (!poolMade)
        {
            throw new Exception("Use makePool() before load()");
        }
        files.Add(++lastFileId);
        return lastFileId;
    }

    // Returns the stream id; a file not loaded in the current pool throws.
    public static int play(int fileID, float leftVolume = -1f, float rightVolume = -1f, int priority = 1, int loop = 0, float rate = 1f)
    {
        if (!files.Contains(fileID))
        {
            throw new Exception("File " + fileID + " is not loaded");
        }
        streams.Add(++lastStreamId);
        return lastStreamId;
    }

    public static void pauseAll()
    {
        streams.Clear();
    }

    public static void releasePool()
    {
        poolMade = false;
        files.Clear();
        streams.Clear();
    }
}

// Stands in for Google Play Games (GooglePlayGames, .BasicApi, .BasicApi.SavedGame): saved games are files in the "cloud" folder under Application.persistentDataPath.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadNetworkOnly
    }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success,
        InternalError
    }

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public class SavedGameMetadataUpdate
    {
        // The folder keeps only the data, so the description and played time go nowhere.
        public class Builder
        {
            public Builder WithUpdatedDescription(string description)
            {
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public ISavedGameClient SavedGame { get; private set; }

        private PlayGamesPlatform()
        {
            SavedGame = new SavedGameFolder();
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform();
        }

        /// <summary>
        /// Activate does nothing here, while the real PlayGamesPlatform.Activate makes this
        /// platform Social.Active.
        /// </summary>
        public static void Activate()
        {
        }

        private class Metadata : ISavedGameMetadata
        {
            public Metadata(string filename)
            {
                Filename = filename;
            }

            public string Filename { get; private set; }
        }

        /// <summary>
        /// Each saved game is the file persistentDataPath/cloud/<name>. Opening a name nobody saved
        /// gives an empty game; a file that can't be written ends the commit in InternalError;
        /// results come on the next frame.
        /// </summary>
        private class SavedGameFolder : ISavedGameClient
        {
            private static string PathOf(ISavedGameMetadata metadata)
            {
                return Path.Combine(Application.persistentDataPath, "cloud", metadata.Filename);
            }

            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                var metadata = new Metadata(filename);
                // The source and resolution strategy are ignored and the open always succeeds with
                // no network; the real client fetches the save from Play Games and settles
                // conflicts by the given strategy.
                Simulation.Post(() => callback(SavedGameRequestStatus.Success, metadata));
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                string path = PathOf(metadata);
                var status = SavedGameRequestStatus.Success;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, updatedBinaryData);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    status = SavedGameRequestStatus.InternalError;
                }
                Simulation.Post(() => callback(status, metadata));
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                string path = PathOf(metadata);
                byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                Simulation.Post(() => completedCallback(SavedGameRequestStatus.Success, data));
            }
        }
    }
}

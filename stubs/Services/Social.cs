// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser: signing in always gives the local player.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    /// <summary>
    /// The local player signs in on the next frame and stays signed in until Simulation.Reset.
    /// </summary>
    public static class Social
    {
        private static readonly LocalPlayer player = new LocalPlayer();

        static Social()
        {
            Simulation.WasReset += () => player.authenticated = false;
        }

        public static ILocalUser localUser
        {
            get { return player; }
        }

        private class LocalPlayer : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                Simulation.Post(() =>
                {
                    authenticated = true;
                    callback(true);
                });
            }
        }
    }
}

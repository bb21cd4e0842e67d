// Stand-in for UnityEngine.Animator: keeps the parameters the game sets; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public void SetBool(string name, bool value)
        {
            // Any name is stored, even one the controller lacks; Unity warns that such a parameter
            // does not exist.
            parameters[StringToHash(name)] = value;
        }

        public void SetBool(int id, bool value)
        {
            parameters[id] = value;
        }

        public void SetInteger(string name, int value)
        {
            parameters[StringToHash(name)] = value;
        }

        public void SetTrigger(int id)
        {
            parameters[id] = true;
        }

        // The state the game asked for last.
        internal string playing;

        public void Play(string stateName)
        {
            playing = stateName;
        }
    }
}

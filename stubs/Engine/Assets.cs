// Stand-in for UnityEngine's assets: Sprite, Texture2D, Font, AudioClip, AudioType and ScriptableObject (blank, no pixels or sound).
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        // A blank sprite: 100x100 pixels at 100 pixels per unit.
        public Rect rect { get { return new Rect(0, 0, 100, 100); } }

        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(1, 1, 0)); } }
    }

    // Keeps the bytes it was loaded with and gives them back as its PNG.
    public sealed class Texture2D : Object
    {
        byte[] data = new byte[0];

        public Texture2D(int width, int height)
        {
        }

        public bool LoadImage(byte[] data)
        {
            this.data = data ?? new byte[0];
            return this.data.Length > 0;
        }

        public byte[] EncodeToPNG()
        {
            return (byte[])data.Clone();
        }
    }

    public sealed class Font : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}

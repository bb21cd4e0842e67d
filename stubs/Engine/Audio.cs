// Stand-in for UnityEngine.AudioSource and WWW: silent playback state; WWW loads nothing and is done at once.
using System.Text;
using System.Web;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public sealed class WWW : CustomYieldInstruction
    {
        readonly string address;

        public WWW(string url)
        {
            address = url;
        }

        public override bool keepWaiting { get { return false; } }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            AudioClip clip = new AudioClip();
            // Unlike Unity, the clip holds no audio; only its name is set, from the address's file
            // name.
            clip.name = System.IO.Path.GetFileNameWithoutExtension(address);
            return clip;
        }

        public static string EscapeURL(string s, Encoding e)
        {
            return HttpUtility.UrlEncode(s, e);
        }
    }
}

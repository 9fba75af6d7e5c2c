// Stand-in for the Unity engine's audio and web-request types; it plays no sound.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using NAudio.Wave;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public int channels { get; internal set; }
    }

    public enum AudioType
    {
        WAV
    }

    public class MonoBehaviour : Object
    {
        // Requests finish at once here, so the routine runs to its end at once.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public class AudioSource : Object
    {
        // Native calls in the engine; not inlined, so that Harmony's patches take hold.
        public AudioClip clip { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        // What PlayOneShot was last handed, that is what would sound.
        public AudioClip oneShotClip { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShotClip = clip;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly string _path;

        internal UnityWebRequest(string url)
        {
            _path = new Uri(url).LocalPath;
        }

        public string error { get; private set; }
        public bool isNetworkError => error != null;
        public bool isHttpError => false;

        public object SendWebRequest()
        {
            try
            {
                using (WaveFileReader reader = new WaveFileReader(_path))
                    Clip = new AudioClip { length = (float)reader.TotalTime.TotalSeconds, channels = reader.WaveFormat.Channels };
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return null;
        }

        internal AudioClip Clip { get; private set; }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.Clip;
    }
}

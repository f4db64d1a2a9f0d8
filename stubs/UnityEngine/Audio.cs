// Stand-in for the Unity engine's audio (UnityEngine): AudioClip, AudioSource and AudioListener.
// Nothing is heard. A source keeps its clip, volume, loop and play state; its time runs on in its
// own Update by Time.deltaTime, and a source that does not loop stops when its clip's length has
// played. Setting clip stops the source; a paused source keeps its time.
// Resources.Load makes a blank clip with AudioClip.CreateBlank(name, length) (internal); tests and
// hosts can make one with the engine's public AudioClip.Create.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float lengthValue;

        public float length { get { return lengthValue; } }

        internal static AudioClip CreateBlank(string name, float length)
        {
            return new AudioClip { name = name, lengthValue = length };
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return CreateBlank(name, (float)lengthSamples / frequency);
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float time;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        bool paused;

        public AudioClip clip
        {
            get { return clipValue; }
            set { Stop(); clipValue = value; }
        }

        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }

        public bool isPlaying { get { return playing && !paused; } }

        public void Play()
        {
            paused = false;
            time = 0f;
            playing = clipValue != null && isActiveAndEnabled;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause() { paused = playing; }

        public void UnPause() { paused = false; }

        // As in the engine, a source set to play on awake starts each time it is enabled, and stops
        // when disabled.
        void OnEnable()
        {
            if (playOnAwake && clipValue != null)
                Play();
        }

        void OnDisable() { Stop(); }

        void Update()
        {
            if (!playing || paused)
                return;
            time += Time.deltaTime;
            if (time < clipValue.length)
                return;
            if (loop && clipValue.length > 0f)
                time %= clipValue.length;
            else
                Stop();
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}

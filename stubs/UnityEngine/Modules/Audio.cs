// Stand-in for UnityEngine.AudioSource and AudioClip: silent playback whose position follows scaled game time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A silent clip of lengthSamples samples at frequency Hz.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>The playback position is derived from Time.time: it advances with scaled time times
    /// pitch while playing, wraps when looping and otherwise stops at the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        AudioClip current;
        float pitchValue = 1, offset, since;
        bool running;

        public float volume { get; set; } = 1;
        public bool loop { get; set; }

        public AudioClip clip
        {
            get { return current; }
            set { if (value != current) { running = false; offset = 0; } current = value; }
        }

        public float pitch
        {
            get { return pitchValue; }
            set { Rebase(); pitchValue = value; }
        }

        public float time
        {
            get
            {
                if (!running || current == null) return offset;
                float len = current.length, t = offset + (Time.time - since) * pitchValue;
                if (len <= 0) return 0;
                if (loop) return t % len;
                return t < len ? t : len;
            }
            set { offset = value; since = Time.time; }
        }

        public bool isPlaying => running && current != null && (loop || time < current.length);

        public void Play() { if (running || offset >= (current?.length ?? 0)) offset = 0; since = Time.time; running = true; }
        public void Stop() { running = false; offset = 0; }
        public void Pause() { Rebase(); running = false; }
        public void UnPause() { since = Time.time; running = true; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { UnityEngine.StandIn.Host.OneShots.Add(clip?.name); }

        void Rebase() { offset = time; since = Time.time; }
    }
}

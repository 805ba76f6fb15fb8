// Stand-in for UnityEngine.Video: a VideoPlayer that prepares at once and counts frames while playing.
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip }
    public enum VideoAudioOutputMode { None, AudioSource }

    public class VideoClip : Object
    {
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
    }

    /// <summary>Nothing is decoded: Prepare succeeds at once, and after Play the frame index follows
    /// the real-time clock at the clip's frame rate up to its frameCount (-1 before playing).</summary>
    public class VideoPlayer : Behaviour
    {
        float started = -1;

        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public Texture texture { get; private set; }
        public ulong frameCount => clip?.frameCount ?? 0;

        public long frame => started < 0 ? -1 : (long)System.Math.Min((ulong)((Time.realtimeSinceStartup - started) * (clip?.frameRate ?? 0)), frameCount);

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void Prepare() { isPrepared = true; texture = new Texture(); }
        public void Play() { Prepare(); started = Time.realtimeSinceStartup; }
    }
}

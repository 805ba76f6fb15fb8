// Stand-in for UnityEngine.Input, Handheld and Social (with the UnityEngine.SocialPlatforms interfaces).
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>No pointer device: no button is ever held.</summary>
        public static bool GetMouseButton(int button) => false;
    }

    public enum FullScreenMovieControlMode { Hidden }
    public enum FullScreenMovieScalingMode { AspectFit }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }

        /// <summary>There is no screen to play on: logs the movie and returns at once, as after playback.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path);
            return true;
        }
    }

    public static class Social
    {
        /// <summary>The platform a plug-in activated; none before that.</summary>
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active?.localUser;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

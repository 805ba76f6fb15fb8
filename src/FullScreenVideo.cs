using System.Collections;
using UnityEngine;
using UnityEngine.Video;

public class FullScreenVideo : SingleScreen
{
    public VideoClip introMovie;
    public string introMovieUrl;

    public FullScreenVideo OpenIntroMovie()
    {
        // The coroutine is keyed "IntroMovie", so TryStartCoroutine can identify this run by that
        // name; the clip field is not used on this path, only the URL.
        TryStartCoroutine("IntroMovie", PlayHandheldVideo(introMovieUrl));
        return this;
    }

    // Uses handheld API to Play Video
    IEnumerator PlayHandheldVideo(string videoUrl)
    {
        // Start playback. Unity will pause game execution until the player
        // has finished playing.
        Handheld.PlayFullScreenMovie(videoUrl, Color.black,
            FullScreenMovieControlMode.Hidden,
            FullScreenMovieScalingMode.AspectFit);

        // Handheld.PlayFullScreenMovie blocks until playback ends, so one frame's wait is enough
        // before moving on with Next.
        yield return new WaitForEndOfFrame();

        Debug.Log("Movie finished:) -> " + videoUrl);
        Next();
    }

    /// <summary>
    /// Plays a clip through the screen's VideoPlayer, routing sound to the ambient music source,
    /// and calls Next once the last frame is reached.
    /// </summary>
    IEnumerator PlayVideo(VideoClip clip)
    {
        VideoPlayer videoPlayer = GetElemByName<VideoPlayer>("FullScreenVideoPlayer");

        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        videoPlayer.SetTargetAudioSource(0, Sound.ambientMusicAudioSource);
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = clip;
        videoPlayer.playOnAwake = false;

        videoPlayer.Prepare();

        WaitForSecondsRealtime waitTime = new WaitForSecondsRealtime(.2f);
        // Checks every 0.2 seconds of realtime until isPrepared is true.
        while (!videoPlayer.isPrepared)
        {
            Debug.Log("Preparing Movie");
            yield return waitTime;
        }

        Debug.Log("Done Preparing Movie");

        var image = videoPlayer.GetComponent<UnityEngine.UI.RawImage>();

        // The texture is read once the player is prepared.
        image.texture = videoPlayer.texture;

        videoPlayer.Play();

        image.color = Color.white;

        Open();

        // frame is a long and can be -1 before the first frame, so frameCount is cast to long
        // rather than frame to ulong.
        while (videoPlayer.frame < (long) videoPlayer.frameCount)
        {
            Debug.Log("video frame: " + videoPlayer.frame + "/" + videoPlayer.frameCount);
            yield return null;
        }

        Debug.Log("Done Playing Movie ");

        // Blacks out the image before Next so the last frame doesn't stay visible.
        image.color = Color.black;

        Next();
    }
}

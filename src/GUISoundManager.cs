/*
 * Plays looping music and one-shot interface sounds on separately assigned AudioSources. Menu
 * ambience and level song previews share the ambient source, so one replaces the other, while
 * button clicks go out as one-shots that can overlap. Looping playback restarts only when the
 * source is idle or the clip changes.
 */
using Assets.Scripts.Managers;
using UnityEngine;

public class GUISoundManager : Manager<GUISoundManager>
{
    public AudioSource ambientMusicAudioSource;
    [Header("Ambient clips")]
    public AudioClip menuAmbient;

    public AudioSource guiElemsCTAAudioSource;
    [Header("GUI elems CTA clips")]
    public AudioClip calibrationClick;
    public AudioClip anyButtonClick;
    public AudioClip openPromptClick;

    public AudioSource effectsAudioSource;

    public void PlayAmbient(bool play)
    {
        if (play)
        {
            PlayFromAudiosource( ambientMusicAudioSource, menuAmbient );
            return;
        }

        // Stops whatever the ambient source is playing, including a song preview.
        ambientMusicAudioSource.Stop();
    }

    public void PlaySongPreview(string levelName)
    {
        LevelSaveManager.LevelMetaInf lmi = LevelSaveManager.Instance.GetLevelMetaInf(levelName);
        // With no metadata or no preview clip, nothing changes and any current music keeps
        // playing.
        if (lmi != null && lmi.songPreview != null)
        {
            PlayFromAudiosource(ambientMusicAudioSource, lmi.songPreview);
        }
    }

    private void PlayFromAudiosource(AudioSource audioSrc, AudioClip clip)
    {
        // Calling again with the clip already playing does nothing, so the track does not restart
        // from the beginning.
        if (!audioSrc.isPlaying || audioSrc.clip != clip)
        {
            audioSrc.clip = clip;
            audioSrc.loop = true;
            audioSrc.Play();
        }
    }

    public void CalibrationClickSound()
    {
        PlayOneShotCTASound(calibrationClick);
    }

    public void AnyButtonClickSound()
    {
        PlayOneShotCTASound(anyButtonClick);
    }

    public void OpenPromptClickSound()
    {
        PlayOneShotCTASound(openPromptClick);
    }

    private void PlayOneShotCTASound(AudioClip ctaSound)
    {
        guiElemsCTAAudioSource.PlayOneShot(ctaSound);
    }
}

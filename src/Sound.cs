using Assets.Scripts.Managers;

/// <summary>
/// Shortcuts to the GUI sound manager for screens that import them with `using static Sound`.
/// </summary>
public static class Sound
{
	public static void PlayAmbient(bool play = true)
	{
		Manager<GUISoundManager>.Instance().PlayAmbient(play);
	}

	public static void PlaySongPreview(string levelName)
	{
		Manager<GUISoundManager>.Instance().PlaySongPreview(levelName);
	}
}

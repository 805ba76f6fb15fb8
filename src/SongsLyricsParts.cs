/*
 * Returns a random entry of texts, or defaultText when the array is empty; integer Random.Range
 * excludes its upper bound.
 */
using UnityEngine;
using Assets.Scripts.Managers;

public class SongsLyricsParts : Manager<SongsLyricsParts> {
    public string[] texts;
    public string defaultText = string.Empty;

    private static SongsLyricsParts instance = null;

    public string GetRandomText() {
        return texts.Length > 0 ? texts[Random.Range(0, texts.Length)] : defaultText;
    }
}

/*
 * Per-level record that maps string keys to best-score entries. It is not marked `Serializable`.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.LevelGeneration;

public class LevelSaveObject
{
    public Dictionary<string, LevelSaveScoreObject> highscores = new Dictionary<string, LevelSaveScoreObject>();

    public LevelSaveObject()
    { 
    }
}

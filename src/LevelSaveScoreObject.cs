/*
 * Best result and best star count for a level, both kept as secure integers.
 */
using UnityEngine;
using Assets.Scripts.Managers;

public class LevelSaveScoreObject
{
    public SecureInteger bestResult = new SecureInteger(0);
    public SecureInteger bestStars = new SecureInteger(0);

    public LevelSaveScoreObject()
    {
    }
}

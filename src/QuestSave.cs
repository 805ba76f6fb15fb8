/*
 * Serializable container for the list of quest save objects, with a property exposing that list
 * for reading and replacing.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Managers;

[System.Serializable]
public class QuestSave : Save
{
    [SerializeField]
    List<QuestSaveObject> questSaveObjects = new List<QuestSaveObject>();

    public QuestSave() : base()
    {
    }

    #region GameSaveNeutral

    public List<QuestSaveObject> QuestSaveObjects
    {
        get
        {
            return questSaveObjects;
        }
        set
        {
            questSaveObjects = value;
        }
    }

    #endregion
}

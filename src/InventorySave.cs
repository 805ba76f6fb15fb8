/*
 * Container that holds a single serialized `InventorySaveObject`. Its field name is the key that
 * `GameSave` reads when merging remote inventory data.
 */
using UnityEngine;
using System;

[System.Serializable]
public class InventorySave : Save
{
    [SerializeField]
    InventorySaveObject inventorySaveObject = new InventorySaveObject();

    public InventorySave()
        : base()
    {
    }

    #region GameSaveNeutral

    public InventorySaveObject InventorySaveObject
    {
        get
        {
            return inventorySaveObject;
        }
        set
        {
            inventorySaveObject = value;
        }
    }

    #endregion
}

using System;
using UnityEngine;

namespace Assets.Scripts.Managers.Classes
{
    /// <summary>
    /// One level of the content data: its scene, text keys, preview and skull count.
    /// </summary>
    [Serializable]
    public class LevelDataRecord
    {
        public string sceneName;
        public string titleId;
        public string descriptionId;
        public Sprite levelImage;
        public int skulls;
        public AudioClip songPreview;
    }
}

using System;
using System.Collections.Generic;

namespace Assets.Scripts.Managers.Classes
{
    /// <summary>
    /// The content asset given to MainManager: story-mode levels in story order, top-hits levels
    /// and skins. Scene names are unique across both level lists.
    /// </summary>
    [Serializable]
    public class ContentData
    {
        public List<LevelDataRecord> storyMode = new List<LevelDataRecord>();
        public List<LevelDataRecord> topHits = new List<LevelDataRecord>();
        public List<SkinDataRecord> skins = new List<SkinDataRecord>();
    }
}

/*
 * Copies the dictionary's pairs into two parallel serialized lists so Unity's serializer can store
 * them. OnBeforeSerialize fills the lists from the entries, and OnAfterDeserialize rebuilds the
 * entries from the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A string dictionary JsonUtility can store: the pairs are copied into two lists before
    /// serialization and back after it.
    /// </summary>
    [Serializable]
    public class StringToStringDictionary : Dictionary<string, string>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<string> keys = new List<string>();
        [SerializeField]
        private List<string> values = new List<string>();

        public StringToStringDictionary()
        {
        }

        public StringToStringDictionary(IDictionary<string, string> dictionary) : base(dictionary)
        {
        }

        public void OnBeforeSerialize()
        {
            // Clearing first keeps pairs from an earlier pass out of the lists.
            keys.Clear();
            values.Clear();
            foreach (KeyValuePair<string, string> pair in this)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            // Unpaired items are dropped: 3 keys and 2 values give 2 entries.
            for (int i = 0; i < Math.Min(keys.Count, values.Count); i++)
            {
                // The indexer lets a repeated key keep its last value instead of throwing, as Add
                // would.
                this[keys[i]] = values[i];
            }
        }
    }
}

// Stand-in for the DevToDev analytics SDK: logs what it is told.
using System.Collections.Generic;
using UnityEngine;

namespace DevToDev
{
    public class CustomEventParams
    {
        internal readonly List<string> pairs = new List<string>();

        public void AddParam(string key, string value) { pairs.Add(key + "=" + value); }
    }

    public static class Analytics
    {
        static bool log;

        public static void Initialize(string appId, string secret) { Debug.Log("DevToDev: initialized " + appId); }
        public static void SetActiveLog(bool isActive) { log = isActive; }

        /// <summary>
        /// Only logs the event, and only after SetActiveLog(true), where the SDK sends it whatever
        /// the log setting.
        /// </summary>
        public static void CustomEvent(string eventName, CustomEventParams eventParams)
        {
            if (log) Debug.Log("DevToDev: event " + eventName + " " + string.Join(", ", eventParams.pairs));
        }
    }
}

/*
 * Routes named events from publishers to listeners through the EventManager singleton, using two
 * registries: one for parameterless UnityEvents and one for UnityRtbEvents that carry an
 * RtbEventData payload. StartListening creates an event the first time its name is seen, and
 * TriggerEvent invokes every listener then registered under that name. The registries are
 * separate, so one name used with and without data means two unrelated events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Events management.
	/// </summary>
	public class EventManager : Manager<EventManager>
	{
		private Dictionary<string, UnityEvent> eventDictionary;
		private Dictionary<string, UnityRtbEvent> rtbEventDictionary;

		/// <summary>
		/// Both dictionaries exist only after this runs, and the static members reach them through
		/// Instance(), so they depend on it having run first.
		/// </summary>
		protected override void Prepare()
		{
			eventDictionary = new Dictionary<string, UnityEvent>();
			rtbEventDictionary = new Dictionary<string, UnityRtbEvent>();
		}

		public static void StartListening(string eventName, UnityAction<RtbEventData> listener)
		{
			UnityRtbEvent thisEvent = null;

			if (Manager<EventManager>.Instance().rtbEventDictionary.TryGetValue(eventName, out thisEvent))
			{
				thisEvent.AddListener(listener);
			}
			else
			{
				thisEvent = new UnityRtbEvent();
				thisEvent.AddListener(listener);
				Manager<EventManager>.Instance().rtbEventDictionary.Add(eventName, thisEvent);
			}
		}

        public static void StopListening(string eventName, UnityAction<RtbEventData> listener)
        {
			// Returns quietly when no instance is available, so listeners can still unregister
			// then; StartListening and TriggerEvent make no such check.
			if (Manager<EventManager>.Instance() == null)
			{
				return;
			}

            UnityRtbEvent thisEvent = null;

            if (Manager<EventManager>.Instance().rtbEventDictionary.TryGetValue(eventName, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        public static void TriggerEvent(string eventName, RtbEventData eventData)
		{
			UnityRtbEvent thisEvent = null;

			// A name that never had a listener is ignored, so triggering before anyone listens
			// does nothing.
			if (Manager<EventManager>.Instance().rtbEventDictionary.TryGetValue(eventName, out thisEvent))
			{
				thisEvent.Invoke(eventData);
			}
		}

		public static void StartListening(string eventName, UnityAction listener)
		{
			UnityEvent thisEvent = null;

			if (Manager<EventManager>.Instance().eventDictionary.TryGetValue(eventName, out thisEvent))
			{
				thisEvent.AddListener(listener);
			}
			else
			{
				thisEvent = new UnityEvent();
				thisEvent.AddListener(listener);
				Manager<EventManager>.Instance().eventDictionary.Add(eventName, thisEvent);
			}
		}

		public static void StopListening(string eventName, UnityAction listener)
		{
			if (Manager<EventManager>.Instance() == null)
			{
				return;
			}

			UnityEvent thisEvent = null;

			if (Manager<EventManager>.Instance().eventDictionary.TryGetValue(eventName, out thisEvent))
			{
				thisEvent.RemoveListener(listener);
			}
		}

		public static void TriggerEvent(string eventName)
		{
			UnityEvent thisEvent = null;

			if (Manager<EventManager>.Instance().eventDictionary.TryGetValue(eventName, out thisEvent))
			{
				thisEvent.Invoke();
			}
		}
	}

	/// <summary>
	/// Unity RTB events.
	/// </summary>
	[Serializable]
	public class UnityRtbEvent : UnityEvent<RtbEventData>
	{
	}

	/// <summary>
	/// Event meta-data when event is sent.
	/// 
	/// Use the event-name as the key.
	/// </summary>
	[Serializable]
	public class RtbEventData
	{
		[SerializeField]
		protected Utils.StringToStringDictionary metaData;

		public string GetMetaData(string key)
		{
			string value = string.Empty;

			// With a null dictionary, value keeps string.Empty; on a missing key TryGetValue sets
			// it to null, which the return turns back into string.Empty, so callers never get
			// null.
			metaData?.TryGetValue(key, out value);

			return value ?? string.Empty;
		}
	}
}

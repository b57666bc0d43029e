/*
 * Wraps Unity's Debug logging so that log, warning and error messages carry a fixed prefix, while
 * exceptions pass through unchanged. A private exception type carries a message with a stack trace
 * supplied by the caller. A private helper reads the event data singleton and gathers the active
 * meeting id, race id and horse name into a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public static class FF7Debug
	{
		/// <summary>
		/// Exception whose StackTrace is the string given at construction, not one captured when
		/// thrown, and whose ToString returns only the message.
		/// </summary>
		private class ErrorMessage : Exception
		{
			private string errorStackTrace;

			public override string StackTrace => errorStackTrace;

			public ErrorMessage(string message, string stackTrace) : base(message)
			{
				errorStackTrace = stackTrace;
			}

			public override string ToString()
			{
				return Message;
			}
		}

		public static void Log(string message)
		{
			Debug.Log("ALVATIA Log: " + message);
		}

		public static void LogWarning(string message)
		{
			Debug.LogWarning("ALVATIA Log: " + message);
		}

		public static void LogError(string message)
		{
			Debug.LogError("ALVATIA Log: " + message);
		}

		/// <summary>
		/// The prefix is joined to the format string itself, so args still fill the caller's
		/// placeholders, e.g. "x={0}" becomes "ALVATIA Log: x={0}".
		/// </summary>
		public static void LogErrorFormat(string message, params object[] args)
		{
			Debug.LogErrorFormat("ALVATIA Log: " + message, args);
		}

		public static void LogException(Exception e)
		{
			// No prefix is added here; the exception object goes to Unity as is.
			Debug.LogException(e);
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				LogError("ALVATIA Log: " + message);
			}
		}

		/// <summary>
		/// Returns an empty dictionary when the singleton is null, and adds each key only when its
		/// active item is non-null, so no key is guaranteed to be present.
		/// </summary>
		private static Dictionary<string, string> GetErrorProperties()
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			EventDataManager instance = Singleton<EventDataManager>.Instance;
			if (instance != null)
			{
				MeetingData activeMeeting = instance.ActiveMeeting;
				RaceData activeRace = instance.ActiveRace;
				RaceHorse activeHorse = instance.ActiveHorse;
				if (activeMeeting != null)
				{
					dictionary.Add("Active Meeting", activeMeeting.Id.MeetingId);
				}
				if (activeRace != null)
				{
					dictionary.Add("Active Race", activeRace.Id.EventId);
				}
				if (activeHorse != null)
				{
					dictionary.Add("Active Horse", activeHorse.Name);
				}
			}
			return dictionary;
		}
	}
}

/*
 * Forwards log and warning messages unchanged to Unity's Debug log.
 */
using UnityEngine;

namespace BrisaFen.Editor.Prefabs
{
	internal static class Console
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			Debug.LogWarning(message);
		}
	}
}

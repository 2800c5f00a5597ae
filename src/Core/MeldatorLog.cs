/*
 * Forwards messages and errors to Unity's Debug log.
 */
using UnityEngine;

namespace Meldator
{
    public static class MeldatorLog
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message, Object context)
        {
            Debug.LogError(message, context);
        }
    }
}

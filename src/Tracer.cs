/*
 * Static wrappers that forward messages to Unity's Debug log at the info, warning and error
 * levels.
 */
using UnityEngine;

public class Tracer : MonoBehaviour
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}

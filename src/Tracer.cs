using UnityEngine;

public class Tracer : MonoBehaviour
{
    public static void Log(string message)
    {
    }

    public static void LogWarning(string message)
    {
    }

    public static void LogError(string message)
    {
    }
}

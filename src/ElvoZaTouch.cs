using System;
using UnityEngine;

public class Gesture
{
    public Vector2 position;
    public int fingerIndex;
}

/// <summary>
/// Reads the first touch each frame: On_TouchStart on its first frame (then On_TouchDown too),
/// On_TouchDown every frame it is held, On_TouchUp on its release.
/// </summary>
public class ElvoZaTouch : MonoBehaviour
{
    public static event Action<Gesture> On_TouchStart;
    public static event Action<Gesture> On_TouchDown;
    public static event Action<Gesture> On_TouchUp;

    private bool wasHeld;
    private Gesture lastGesture = new Gesture();

    void Update()
    {
        bool held = false;
        bool began = false;
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            lastGesture = new Gesture() { position = touch.position, fingerIndex = touch.fingerId };
            held = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            began = touch.phase == TouchPhase.Began;
        }

        if (held)
        {
            if (began || !wasHeld)
            {
                Raise(On_TouchStart, lastGesture);
            }
            Raise(On_TouchDown, lastGesture);
        }
        else if (wasHeld)
        {
            Raise(On_TouchUp, lastGesture);
        }
        wasHeld = held;
    }

    // Listeners are never removed by some behaviours (GameManager), so skip destroyed ones.
    static void Raise(Action<Gesture> handlers, Gesture gesture)
    {
        if (handlers == null)
        {
            return;
        }
        foreach (Action<Gesture> handler in handlers.GetInvocationList())
        {
            UnityEngine.Object target = handler.Target as UnityEngine.Object;
            if ((object)target == null || target)
            {
                handler(gesture);
            }
        }
    }
}

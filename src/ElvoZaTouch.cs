using System;
using UnityEngine;

public class Gesture
{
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
            held = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            began = touch.phase == TouchPhase.Began;
        }

        if (held)
        {
            if (began || !wasHeld)
            {
                On_TouchStart?.Invoke(lastGesture);
            }
            On_TouchDown?.Invoke(lastGesture);
        }
        else if (wasHeld)
        {
            On_TouchUp?.Invoke(lastGesture);
        }
        wasHeld = held;
    }
}

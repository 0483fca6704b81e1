// Stand-in for UnityEngine's Input, Touch and TouchPhase (Unity can't be had here): one finger whose
// state the host sets with SetTouch; each frame moves its phase on.
namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static bool held;
        static Touch touch;

        public static int touchCount { get; private set; }

        public static Touch GetTouch(int index) => touch;

        // Host side: the finger is down or up, from the next frame on.
        public static void SetTouch(bool held)
        {
            Input.held = held;
        }

        // Began on the first frame held, Stationary while held, Ended on the frame after release, then none.
        internal static void NextFrame()
        {
            if (held)
            {
                touch.phase = touchCount == 1 && touch.phase != TouchPhase.Ended ? TouchPhase.Stationary : TouchPhase.Began;
                touchCount = 1;
            }
            else if (touchCount == 1 && touch.phase != TouchPhase.Ended)
                touch.phase = TouchPhase.Ended;
            else
                touchCount = 0;
        }

        internal static void Reset()
        {
            held = false;
            touchCount = 0;
            touch = new Touch();
        }
    }
}

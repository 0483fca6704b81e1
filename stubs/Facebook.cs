// Stand-in for the Facebook SDK (Facebook.Unity) (it can't be had here): app events only print.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        static FB()
        {
            EngineHost.OnReset += () => IsInitialized = false;
        }

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            Debug.Log("[Facebook] Init");
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }
    }
}

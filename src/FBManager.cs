/*
 * Makes sure the Facebook SDK is initialized and logs an app activation. This happens when this
 * object wakes and each time the app resumes from pause, initializing first if needed.
 */
using Facebook.Unity;
using UnityEngine;

public class FBManager : MonoBehaviour
{
    private void Awake()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            FB.Init(() =>
            {
                FB.ActivateApp();
            });
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // A false pauseStatus means the app is resuming; pausing does nothing.
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(() =>
                {
                    FB.ActivateApp();
                });
            }
        }
    }
}

/*
 * Declares an empty component with no fields or behavior.
 */
using UnityEngine;

namespace ElvoZa
{
    public class RemoteNotificationManager : MonoBehaviour
    {

    }
}

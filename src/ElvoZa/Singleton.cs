using UnityEngine;

namespace ElvoZa
{
    /// <summary>
    /// Base of the game's single behaviours. SharedInstance is the live instance: found in the
    /// scene when first read, or made on a new object when there is none.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T SharedInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }
    }
}

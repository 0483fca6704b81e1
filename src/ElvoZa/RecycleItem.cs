using UnityEngine;

namespace ElvoZa
{
    /// <summary>
    /// A row of a RecycleList; the list places it through its RectTransform.
    /// </summary>
    public class RecycleItem : MonoBehaviour
    {
        public RectTransform CachedRectTransform { get; private set; }

        protected virtual void Awake()
        {
            CachedRectTransform = GetComponent<RectTransform>();
        }
    }
}

// Stand-in for UnityEngine.UI's ScrollRect (Unity can't be had here).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_PrevPosition;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        // Where the view sits within the content, 0..1 on each axis (content laid out under the view).
        public Vector2 normalizedPosition
        {
            get
            {
                Rect view = (viewport != null ? viewport : (RectTransform)transform).rect;
                Rect c = content.rect;
                Vector2 p = content.anchoredPosition;
                return new Vector2(Normalized(view.x, p.x + c.x, view.width, c.width),
                                   Normalized(view.y, p.y + c.y, view.height, c.height));
            }
        }

        static float Normalized(float viewMin, float contentMin, float viewSize, float contentSize)
        {
            if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        // Unity checks this in LateUpdate: when the content moved since the last frame, the event fires.
        void Update()
        {
            if (content == null || content.anchoredPosition == m_PrevPosition) return;
            m_PrevPosition = content.anchoredPosition;
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}

// Stand-in for UnityEngine.UI's GridLayoutGroup, LayoutElement and AspectRatioFitter (Unity can't be had here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    public class LayoutElement : UIBehaviour
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}

// Stand-in for UnityEngine.UI's UIBehaviour, Graphic, MaskableGraphic, Image and Text (Unity can't be had here).
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        // Unity's shared default UI material, used by every graphic that has none of its own.
        static Material defaultMaterial;

        static Graphic()
        {
            EngineHost.OnReset += () => defaultMaterial = null;
        }

        Material m_Material;

        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Material material
        {
            get
            {
                if (m_Material != null) return m_Material;
                if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("UI/Default"));
                return defaultMaterial;
            }
            set { m_Material = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }
}

// Stand-in for UnityEngine's Transform and RectTransform (Unity can't be had here): a parent/child
// tree with position and scale, no rotation in the maths (euler angles are only kept).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 lossyScale => parentT == null ? localScale : Mul(parentT.lossyScale, localScale);

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + Mul(parentT.lossyScale, localPosition); }
            set { localPosition = parentT == null ? value : Div(value - parentT.position, parentT.lossyScale); }
        }

        public Vector3 eulerAngles
        {
            get { return parentT == null ? localEulerAngles : parentT.eulerAngles + localEulerAngles; }
            set { localEulerAngles = parentT == null ? value : value - parentT.eulerAngles; }
        }

        // A path of child names separated by '/'.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, parentT))
                return;
            bool was = owner.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            Detach();
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                localScale = p == null ? scale : Div(scale, p.lossyScale);
                eulerAngles = euler;
            }
            if (was != owner.activeInHierarchy)
                EngineHost.Propagate(owner);
        }

        internal void Detach()
        {
            parentT?.children.Remove(this);
            parentT = null;
        }

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // anchoredPosition is just the local x and y here, with no anchor point to measure
            // from as in Unity.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// The rect comes from sizeDelta and pivot alone, as if the anchors met at one point; Unity
        /// also adds the anchors' spread across the parent's rect.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}

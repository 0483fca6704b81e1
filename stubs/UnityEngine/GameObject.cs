// Stand-in for UnityEngine's GameObject, Component and Behaviour (Unity can't be had here).
// Every GameObject's transform is a RectTransform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        RectTransform rectTransform;
        bool dying;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            activeSelf = true;
            EngineHost.objects.Add(this);
            rectTransform = new RectTransform();
            Attach(rectTransform);
        }

        public Transform transform => rectTransform;
        public bool activeSelf { get; internal set; }
        /// <summary>
        /// An object whose root is AssetRoot counts as inactive, so levels built from bundles run
        /// nothing until they are instantiated. Unity keeps bundle assets outside any scene
        /// instead.
        /// </summary>
        public bool activeInHierarchy =>
            activeSelf && !destroyed && (rectTransform.parentT == null ? !ReferenceEquals(this, EngineHost.assetRoot) : rectTransform.parentT.owner.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
                EngineHost.Propagate(this);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null)
                    AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour b)
                EngineHost.behaviours.Add(b);
        }

        internal void DestroyTree()
        {
            if (dying)
                return;
            var all = Tree();
            var list = EngineHost.Behaviours(all);
            all.ForEach(g => g.dying = true);
            foreach (var b in list)
                b.Shutdown(false);
            foreach (var b in list)
                b.Shutdown(true);
            foreach (var g in all)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                EngineHost.objects.Remove(g);
            }
            rectTransform.Detach();
        }

        internal void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'.");
                return;
            }
            if (c is MonoBehaviour b)
            {
                b.Shutdown(false);
                b.Shutdown(true);
            }
            c.destroyed = true;
            components.Remove(c);
        }

        // This object and everything under it, in hierarchy order.
        internal List<GameObject> Tree()
        {
            var all = new List<GameObject> { this };
            foreach (Transform child in rectTransform)
                all.AddRange(child.gameObject.Tree());
            return all;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                    return;
                enabledField = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledField && owner != null && owner.activeInHierarchy;
    }
}

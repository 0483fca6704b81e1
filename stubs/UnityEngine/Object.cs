// Stand-in for UnityEngine.Object: names, "destroyed equals null", Destroy, FindObjectOfType and
// Instantiate (Unity can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // As in Unity, the object goes at the end of the frame (EngineHost.Frame); until then it lives.
        public static void Destroy(Object obj)
        {
            if (obj)
                EngineHost.pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
                go.DestroyTree();
            else if (obj is Component c)
                c.gameObject.DestroyComponent(c);
            else
                obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineHost.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T t)
                            return t;
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // There is no check here. Unity throws ArgumentException for a null original, but in
            // this stub a null ends in a NullReferenceException and a destroyed original is copied
            // as usual.
            if (original is Component comp)
            {
                var copy = Instantiate(comp.gameObject);
                return (T)(object)copy.components[comp.gameObject.components.IndexOf(comp)];
            }
            if (!(original is GameObject source))
            {
                // This is a shallow copy, so reference fields such as lists stay shared with the
                // original, whereas Unity gives a copied asset its own serialized data.
                var o = (T)original.MemberwiseClone();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, null, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            clone.activeSelf = source.activeSelf;
            EngineHost.Propagate(clone);
            return (T)(object)clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeSelf = false };
            map[source] = copy;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localEulerAngles = from.localEulerAngles;
            to.sizeDelta = from.sizeDelta;
            to.pivot = from.pivot;
            if (parent != null)
            {
                copy.activeSelf = source.activeSelf;
                to.SetParent(parent, false);
            }
            foreach (var c in source.components)
                if (!(c is Transform))
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    if (c is Behaviour b)
                        ((Behaviour)nc).enabledField = b.enabledField;
                    copy.Attach(nc);
                    map[c] = nc;
                }
            foreach (Transform child in from)
                CloneTree(child.gameObject, to, map);
            return copy;
        }

        // Unity serializes public and [SerializeField] fields; the engine stand-ins' own fields are all
        // copied (their state lives in private fields). Events and delegates stay the clone's own.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = false;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                engine |= t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        continue;
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(Remap(array.GetValue(i), map), i);
                return a;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    l.Add(Remap(item, map));
                return l;
            }
            // Other values, including instances of plain serializable classes, are passed on
            // unchanged, so clone and original share them, whereas Unity gives the clone its own
            // copies.
            return value;
        }
    }
}

// Stand-in for UnityEngine.Object: names, instance ids, Unity null semantics, Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        int m_instanceId;
        string m_name;
        internal bool m_destroyed;

        public Object()
        {
            m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
        }

        /// <summary>
        /// The name stays readable after the object is destroyed here; Unity throws when the name
        /// of a destroyed object is read.
        /// </summary>
        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null)
                return false;
            return Compare(this, o);
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        // A destroyed object compares equal to null, as in Unity.
        static bool Compare(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull && bNull)
                return true;
            if (aNull || bNull)
                return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return Compare(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !Compare(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !Compare(exists, null);
        }

        // Called when the object is really destroyed (end of frame or DestroyImmediate).
        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }

        // Copy of a plain (non-GameObject, non-Component) object, for Instantiate.
        internal virtual Object CloneObject()
        {
            // The copy is shallow, so a reference-type field is shared with the original, such as
            // a Material's colour and texture tables, where a SetColor on the clone also changes
            // the source; in Unity the copy is independent.
            Object o = (Object)MemberwiseClone();
            o.m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
            o.m_destroyed = false;
            o.m_name = m_name + "(Clone)";
            return o;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null)
                return;
            PlayerLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed)
                return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).gameObject;
            if ((object)go == null)
                return;
            // Marks the root of the given object's hierarchy; Unity applies this only to root
            // objects and warns when given a child or a child's component.
            go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in PlayerLoop.FindActive(type, true))
                return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in PlayerLoop.FindActive(typeof(T), false))
                list.Add((T)o);
            return list.ToArray();
        }
    }

    // Instantiate: deep clone of a GameObject tree; references inside the tree point at the clone's parts.
    internal static class Cloner
    {
        const int MaxDepth = 7;

        internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || original.m_destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if ((object)src == null && original is Component)
                src = ((Component)original).m_gameObject;
            if ((object)src == null)
                return original.CloneObject();

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component[]> pairs = new List<Component[]>();
            GameObject clone;
            PlayerLoop.BeginDefer();
            try
            {
                clone = CloneTree(src, map, pairs);
                clone.name = src.name + "(Clone)";
                foreach (Component[] p in pairs)
                    CopyFields(p[0], p[1], map, 0);
                Transform t = clone.m_transform;
                Transform st = src.m_transform;
                if (pos.HasValue)
                {
                    t.position = pos.Value;
                    t.rotation = rot.Value;
                }
                else
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            finally
            {
                PlayerLoop.EndDefer();
            }
            if (original is Component)
                return (Object)map[original];
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component[]> pairs)
        {
            GameObject g = new GameObject(src.name, src.m_transform is RectTransform);
            g.m_activeSelf = src.m_activeSelf;
            g.tag = src.tag;
            g.layer = src.layer;
            map[src] = g;
            map[src.m_transform] = g.m_transform;
            g.m_transform.CopyFrom(src.m_transform);
            foreach (Component c in src.m_components.ToArray())
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component nc = g.CreateComponent(c.GetType());
                g.m_components.Add(nc);
                map[c] = nc;
                pairs.Add(new Component[] { c, nc });
                Behaviour b = nc as Behaviour;
                if (b != null)
                {
                    b.SetEnabledRaw(((Behaviour)c).enabled);
                    PlayerLoop.Added(b);
                }
            }
            foreach (Transform child in src.m_transform.m_children.ToArray())
            {
                if (child.m_destroyed)
                    continue;
                GameObject gc = CloneTree(child.m_gameObject, map, pairs);
                gc.m_transform.m_parent = g.m_transform;
                g.m_transform.m_children.Add(gc.m_transform);
            }
            return g;
        }

        // Engine classes whose fields are engine state, not data.
        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
        }

        // Stand-in types copy all their fields; game types what Unity serializes.
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral)
                        continue;
                    bool engineField = t.Assembly == engine;
                    if (!engineField && (!Inspector.IsSerialized(f) || !IsSerializableType(f.FieldType)))
                        continue;
                    if (f.IsInitOnly && !engineField)
                        continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, depth));
                }
        }

        static bool IsSerializableType(Type t)
        {
            // Any struct counts here; Unity copies only its built-in value types and structs
            // marked [Serializable], so other struct fields come back at their defaults in a Unity
            // clone.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the clone, whereas Unity's serializer turns a null array,
            // list or plain serializable class into an empty one.
            if (v == null)
                return null;
            Type t = v.GetType();
            if (v is Object)
            {
                object m;
                return map.TryGetValue(v, out m) ? m : v;
            }
            if (t.IsValueType || v is string)
                return v;
            if (v is Delegate)
                return CopyDelegate((Delegate)v, map);
            if (depth >= MaxDepth)
                return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                if (et.IsValueType || et == typeof(string) || a.Rank != 1)
                    return a.Clone();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                    na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)v;
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object o in list)
                    nl.Add(Copy(o, map, depth + 1));
                return nl;
            }
            if (!IsSerializableType(t))
                return v;
            object n;
            try
            {
                // The copy takes the value's runtime type; Unity's serializer builds the field's
                // declared type and drops the data of a derived class.
                n = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                n = RuntimeHelpers.GetUninitializedObject(t);
            }
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                object target;
                Delegate nd = part;
                if (part.Target != null && map.TryGetValue(part.Target, out target))
                    nd = Delegate.CreateDelegate(part.GetType(), target, part.Method);
                result = Delegate.Combine(result, nd);
            }
            return result;
        }
    }
}

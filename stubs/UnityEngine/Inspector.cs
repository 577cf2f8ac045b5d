// Stand-in for Unity's scene/prefab loading: builder state, and blank filling of serialized fields (as the Inspector wiring would).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Builder
    {
        static int s_depth;

        public static bool IsBuilding
        {
            get { return s_depth > 0; }
        }

        // Runs a scene or prefab builder; Awake/OnEnable of what it creates wait until it returns.
        public static void Run(Action build)
        {
            s_depth++;
            PlayerLoop.BeginDefer();
            try
            {
                build();
            }
            finally
            {
                s_depth--;
                PlayerLoop.EndDefer();
            }
        }

        internal static void ResetState()
        {
            s_depth = 0;
        }
    }

    public static class Inspector
    {
        const int MaxDepth = 3;
        static int s_depth;
        static List<Type> s_chain = new List<Type>();

        // Fills the null serialized fields of a game component: arrays and lists empty, GameObject/Component
        // fields with a new child object named after the field (its component filled the same way).
        public static void FillBlanks(Component c)
        {
            if ((object)c == null || s_depth >= MaxDepth)
                return;
            Type ct = c.GetType();
            s_depth++;
            s_chain.Add(ct);
            try
            {
                Assembly engine = typeof(Object).Assembly;
                for (Type t = ct; t != null && t.Assembly != engine; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(f) || f.GetValue(c) != null)
                            continue;
                        Type ft = f.FieldType;
                        if (ft.IsArray)
                            f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                            f.SetValue(c, Activator.CreateInstance(ft));
                        else if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract)
                            f.SetValue(c, Activator.CreateInstance(ft));
                        else if (ft == typeof(GameObject))
                            f.SetValue(c, NewChild(c, f.Name, false));
                        else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !s_chain.Contains(ft))
                        {
                            GameObject child = NewChild(c, f.Name, ft == typeof(RectTransform));
                            if (ft == typeof(Transform) || ft == typeof(RectTransform))
                                f.SetValue(c, child.transform);
                            else
                            {
                                Component added = child.AddComponent(ft);
                                f.SetValue(c, added);
                                if (!Builder.IsBuilding)
                                    FillBlanks(added);
                            }
                        }
                    }
            }
            finally
            {
                s_depth--;
                s_chain.RemoveAt(s_chain.Count - 1);
            }
        }

        static GameObject NewChild(Component owner, string name, bool rect)
        {
            GameObject go = new GameObject(name, rect || owner.transform is RectTransform);
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        // Unity serializes public or [SerializeField] instance fields that are not [NonSerialized] or readonly.
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }
    }
}

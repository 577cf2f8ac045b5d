// Stand-in for Unity's player loop: steps frames, sends messages (Awake..OnDestroy), runs coroutines, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy }

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public float due;
            public bool cancelled;
        }

        class DestroyEntry
        {
            public Object obj;
            public float due;
        }

        static List<GameObject> s_objects = new List<GameObject>();
        static List<Behaviour> s_behaviours = new List<Behaviour>();
        static List<Coroutine> s_coroutines = new List<Coroutine>();
        static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static List<DestroyEntry> s_destroyQueue = new List<DestroyEntry>();
        static List<AsyncOperation> s_asyncOps = new List<AsyncOperation>();
        static List<Behaviour> s_deferred = new List<Behaviour>();
        static int s_deferDepth;
        static bool s_inFrame;
        static string s_pendingScene;

        static readonly string[] s_msgNames = Enum.GetNames(typeof(Msg));
        static Dictionary<Type, MethodInfo[]> s_msgCache = new Dictionary<Type, MethodInfo[]>();
        static Dictionary<string, MethodInfo> s_methodCache = new Dictionary<string, MethodInfo>();

        // True while RunFrame is stepping a frame.
        public static bool InFrame
        {
            get { return s_inFrame; }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
                RunFrame();
        }

        public static void RunFrame()
        {
            if (s_inFrame)
            {
                Debug.LogError("PlayerLoop.RunFrame called from inside a frame.");
                return;
            }
            s_inFrame = true;
            try
            {
                // Unity's Time.deltaTime is measured from real elapsed time, but this stub uses a
                // fixed step of one over Application.targetFrameRate, or 1/30 second when that
                // rate is zero or less. At a rate of 60, every frame advances by about 0.0167.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                Time.deltaTime = 1f / fps;

                foreach (Behaviour b in s_behaviours.ToArray())
                    if (b.m_live && !b.m_started && b is MonoBehaviour)
                    {
                        b.m_started = true;
                        SendMessage(b, Msg.Start);
                    }
                Pass(Msg.Update);
                InvokePass();
                AsyncPass();
                CoroutinePass(false);
                Pass(Msg.LateUpdate);
                // In Unity, FixedUpdate runs on its own fixed timestep before Update, and it can
                // run zero or several times in one frame. Here it is sent exactly once per frame,
                // after LateUpdate.
                Pass(Msg.FixedUpdate);

                CoroutinePass(true);
                DestroyPass();
                if (s_pendingScene != null)
                {
                    string scene = s_pendingScene;
                    s_pendingScene = null;
                    try
                    {
                        SceneManager.Load(scene);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                Compact();
            }
            finally
            {
                Time.time += Time.deltaTime;
                Time.frameCount++;
                s_inFrame = false;
                Input.EndFrame();
            }
        }

        // For tests: destroy everything, forget all timers and state. Registered builders stay.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && (object)go.m_transform.m_parent == null)
                    go.DestroyNow();
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            s_asyncOps.Clear();
            s_sceneOps.Clear();
            s_deferred.Clear();
            s_deferDepth = 0;
            s_pendingScene = null;
            s_inFrame = false;
            Builder.ResetState();
            Resources.ClearCache();
            Input.ResetState();
            Time.time = 0f;
            Time.frameCount = 0;
            Time.deltaTime = 1f / 30f;
            SceneManager.ActiveSceneName = "";
            Application.quitRequested = false;
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        // For the start and tests: the live root objects (no prefab assets), in creation order.
        public static GameObject[] RootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject o in s_objects)
                if (!o.m_destroyed && (object)o.m_transform.m_parent == null && !o.m_asset)
                    roots.Add(o);
            return roots.ToArray();
        }

        internal static List<GameObject> AllObjects()
        {
            return s_objects;
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject o in s_objects)
            {
                if (o.m_destroyed || (object)o.m_transform.m_parent != null || o.m_asset)
                    continue;
                if ((object)o == (object)go)
                    return i;
                i++;
            }
            return 0;
        }

        internal static IEnumerable<Object> FindActive(Type type, bool firstOnly)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    if (firstOnly)
                        yield break;
                }
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                        if (firstOnly)
                            yield break;
                    }
            }
        }

        static void Compact()
        {
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            s_invokes.RemoveAll(i => i.cancelled);
        }

        // ---- activation and messages ----

        internal static void BeginDefer()
        {
            s_deferDepth++;
        }

        internal static void EndDefer()
        {
            s_deferDepth--;
            if (s_deferDepth > 0)
                return;
            s_deferDepth = 0;
            while (s_deferred.Count > 0)
            {
                Behaviour[] list = s_deferred.ToArray();
                s_deferred.Clear();
                foreach (Behaviour b in list)
                    Sync(b);
            }
        }

        internal static void Added(Behaviour b)
        {
            s_behaviours.Add(b);
            Sync(b);
        }

        // Brings a component's message state in line with its object's activity and enabled flag.
        internal static void Sync(Behaviour b)
        {
            if (b.m_destroyed || (object)b.m_gameObject == null)
                return;
            if (s_deferDepth > 0)
            {
                s_deferred.Add(b);
                return;
            }
            bool active = b.m_gameObject.activeInHierarchy;
            if (active && !b.m_awoken)
            {
                b.m_awoken = true;
                SendMessage(b, Msg.Awake);
                if (b.m_destroyed)
                    return;
                active = b.m_gameObject.activeInHierarchy;
            }
            if (active && b.enabled)
            {
                if (!b.m_live)
                {
                    b.m_live = true;
                    SendMessage(b, Msg.OnEnable);
                }
            }
            else if (b.m_live)
            {
                b.m_live = false;
                SendMessage(b, Msg.OnDisable);
            }
            if (!active && b is MonoBehaviour)
                StopAllCoroutines((MonoBehaviour)b);
        }

        internal static void SyncTree(GameObject go)
        {
            if ((object)go == null || go.m_destroyed)
                return;
            List<GameObject> tree = new List<GameObject>();
            go.CollectTree(tree);
            foreach (GameObject g in tree)
                foreach (Component c in g.m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null)
                        Sync(b);
                }
        }

        static void Pass(Msg msg)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
                if (b.m_live && b.m_started && !b.m_destroyed)
                    SendMessage(b, msg);
        }

        static MethodInfo[] Messages(Type type)
        {
            MethodInfo[] ms;
            if (s_msgCache.TryGetValue(type, out ms))
                return ms;
            ms = new MethodInfo[s_msgNames.Length];
            for (int i = 0; i < s_msgNames.Length; i++)
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(s_msgNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null && !m.IsGenericMethodDefinition)
                    {
                        ms[i] = m;
                        break;
                    }
                }
            s_msgCache[type] = ms;
            return ms;
        }

        internal static void SendMessage(Behaviour b, Msg msg)
        {
            if (!(b is MonoBehaviour))
                return;
            MethodInfo m = Messages(b.GetType())[(int)msg];
            if (m == null)
                return;
            try
            {
                object r = m.Invoke(b, null);
                if (msg == Msg.Start && r is IEnumerator)
                    StartCoroutine((MonoBehaviour)b, (IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + paramCount;
            MethodInfo found;
            if (s_methodCache.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
            s_methodCache[key] = found;
            return found;
        }

        // Component destroyed: its coroutines and invokes end.
        internal static void Forget(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null)
                return;
            StopAllCoroutines(mb);
            CancelInvoke(mb, null);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_destroyed || (object)owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.m_lastStepFrame = Time.frameCount;
            co.m_wait = null;
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    co.m_done = true;
                    return;
                }
                if (co.m_done)
                    return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        co.m_done = true;
                        return;
                    }
                    continue;
                }
                object cur = top.Current;
                IEnumerator nested = cur as IEnumerator;
                if (nested != null)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = cur;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_wait;
            if (endOfFrame)
                return w is WaitForEndOfFrame;
            if (w is WaitForEndOfFrame || co.m_lastStepFrame == Time.frameCount)
                return false;
            if (w == null)
                return true;
            if (w is Coroutine)
                return ((Coroutine)w).m_done;
            if (w is AsyncOperation)
                return ((AsyncOperation)w).isDone;
            if (w is IYieldWait)
                return !((IYieldWait)w).keepWaiting;
            return true;
        }

        static void CoroutinePass(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done)
                    continue;
                MonoBehaviour o = co.m_owner;
                if (o.m_destroyed || !o.m_gameObject.activeInHierarchy)
                {
                    co.m_done = true;
                    continue;
                }
                if (Ready(co, endOfFrame))
                    Step(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines)
                if ((object)co.m_owner == (object)owner)
                    co.m_done = true;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string name, float time)
        {
            InvokeEntry e = new InvokeEntry();
            e.owner = owner;
            e.name = name;
            e.due = Time.time + time;
            s_invokes.Add(e);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (InvokeEntry e in s_invokes)
                if ((object)e.owner == (object)owner && (name == null || e.name == name))
                    e.cancelled = true;
        }

        static void InvokePass()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.cancelled || Time.time < e.due)
                    continue;
                if (e.owner.m_destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                e.cancelled = true;
                MethodInfo m = FindMethod(e.owner.GetType(), e.name, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(e.owner, null);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException ?? ex, e.owner);
                }
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            DestroyEntry e = new DestroyEntry();
            e.obj = obj;
            e.due = Time.time + t;
            s_destroyQueue.Add(e);
        }

        static void DestroyPass()
        {
            // Destroy calls made by OnDestroy handlers of this pass wait for the next frame.
            DestroyEntry[] list = s_destroyQueue.ToArray();
            s_destroyQueue.Clear();
            foreach (DestroyEntry e in list)
            {
                if (e.due > Time.time)
                {
                    s_destroyQueue.Add(e);
                    continue;
                }
                if (!e.obj.m_destroyed)
                    e.obj.DestroyNow();
            }
        }

        // ---- scenes ----

        internal static void RequestSceneLoad(string name)
        {
            s_pendingScene = name;
        }

        internal static void AddAsync(AsyncOperation op)
        {
            s_asyncOps.Add(op);
        }

        // Scene loads: progress rises to 0.9, waits for allowSceneActivation, then loads at the end of the frame.
        static void AsyncPass()
        {
            foreach (AsyncOperation op in s_asyncOps.ToArray())
            {
                if (op.m_progress < 0.9f)
                {
                    // Unity reports real loading progress, but this stub only adds 0.3 per frame
                    // and caps the value at 0.9. The value goes 0, 0.3, 0.6, 0.9, so activation is
                    // checked no earlier than the fourth pass for that operation.
                    op.m_progress = Math.Min(0.9f, op.m_progress + 0.3f);
                    continue;
                }
                if (!op.m_allowSceneActivation)
                    continue;
                s_asyncOps.Remove(op);
                s_pendingScene = op.m_sceneName;
                s_sceneOps.Add(op);
            }
        }

        static List<AsyncOperation> s_sceneOps = new List<AsyncOperation>();

        internal static void FinishSceneOps()
        {
            foreach (AsyncOperation op in s_sceneOps)
            {
                op.m_progress = 1f;
                op.m_isDone = true;
            }
            s_sceneOps.Clear();
        }

        // Destroys every scene object: all roots that are not DontDestroyOnLoad and not prefabs.
        internal static void UnloadScene()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad && !go.m_asset)
                    go.DestroyNow();
            s_objects.RemoveAll(o => o.m_destroyed);
        }
    }
}

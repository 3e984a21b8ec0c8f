// Stand-in for the Unity engine (not Unity's code): the frame loop on the main thread with its
// SynchronizationContext, message methods, coroutines, deferred Destroy and Instantiate's clone.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>Runs the scene: one frame after another on the thread that calls Run.</summary>
    public static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<Action> frameServices = new List<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static MainThreadContext context;
        static bool quitRequested;

        internal static int MainThreadId { get; private set; } = -1;
        internal static int FrameCount { get; private set; }
        internal static float RealTime => (float)clock.Elapsed.TotalSeconds;
        internal static float ScaledTime { get; private set; }
        internal static float DeltaTime { get; private set; }

        static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;

        /// <summary>Frames per second the loop aims at.</summary>
        const int FrameRate = 60;

        internal static void Register(GameObject go)
        {
            lock (gameObjects) gameObjects.Add(go);
        }

        /// <summary>Every live game object of the scene, in creation order (prefabs left out).</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            lock (gameObjects) return gameObjects.Where(go => go.activeInHierarchy).ToList();
        }

        /// <summary>Called once a frame on the main thread, for engine parts that poll (requests, players, tweens).</summary>
        internal static void AddFrameService(Action service) => frameServices.Add(service);

        /// <summary>Stands in for a Resources folder: Resources.Load finds what is registered here.</summary>
        public static void RegisterResource(string name, Object asset) => resources[name] = asset;

        internal static Object FindResource(string name) => resources.TryGetValue(name, out Object asset) ? asset : null;

        /// <summary>A prefab: a game object outside the scene that gets no messages and is only cloned.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name) { isAsset = true };
            return go;
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null) return;
            // Any other Object, such as an asset, is destroyed at once here. Unity's Destroy
            // delays the actual destruction of every object until after the current Update loop.
            if (immediate || !(obj is GameObject || obj is Component)) Lifecycle.DestroyNow(obj);
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        internal static void Forget(GameObject go)
        {
            lock (gameObjects) gameObjects.Remove(go);
        }

        internal static void RequestQuit() => quitRequested = true;

        /// <summary>Runs frames until the task that body returns has ended, then gives its result.</summary>
        public static void Run(Func<Task> body)
        {
            Task task = null;
            RunLoop(() => task = body(), () => task.IsCompleted, null);
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the scene, then runs frames for the device until the application quits. What the
        /// scripts write to the console goes to stderr, the player's log, beside Debug.Log.
        /// </summary>
        public static void Run(Action loadScene, ConsoleDevice device)
        {
            Console.SetOut(Console.Error);
            RunLoop(loadScene, () => false, device);
        }

        static void RunInitializeOnLoadMethods()
        {
            string engine = typeof(Engine).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == engine)))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) method.Invoke(null, null);
            }
        }

        static void RunLoop(Action start, Func<bool> finished, ConsoleDevice device)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            context ??= new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            quitRequested = false;
            try
            {
                RunInitializeOnLoadMethods();
                start?.Invoke();
                float last = RealTime;
                while (!finished() && !quitRequested)
                {
                    float frameStart = RealTime;
                    DeltaTime = Math.Min(frameStart - last, 0.333f) * Time.timeScale;
                    ScaledTime += DeltaTime;
                    last = frameStart;
                    Frame(device);
                    int sleep = (int)(1000f / FrameRate - (RealTime - frameStart) * 1000f);
                    if (sleep > 0 && !finished()) Thread.Sleep(sleep);
                }
                // Only OnApplicationQuit is sent here. On quit, Unity goes on to disable and
                // destroy the scene's objects, sending OnDisable and OnDestroy, which this loop
                // never does.
                if (quitRequested)
                {
                    foreach (GameObject go in SceneObjects())
                        foreach (Component c in go.components.ToList()) Lifecycle.Call(c, "OnApplicationQuit");
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static void Frame(ConsoleDevice device)
        {
            FrameCount++;
            bool commandRan = device != null && device.RunCommand();
            Lifecycle.RunPendingStarts();
            // Update is the only per-frame message sent. This loop never sends FixedUpdate or
            // LateUpdate, which Unity also calls every frame.
            Lifecycle.RunUpdates();
            Coroutines.Step(false);
            foreach (Action service in frameServices.ToList())
            {
                try { service(); } catch (Exception e) { Debug.LogException(e); }
            }
            context.RunPending();
            Coroutines.Step(true);
            foreach (Object obj in pendingDestroys.ToList())
            {
                pendingDestroys.Remove(obj);
                Lifecycle.DestroyNow(obj);
            }
            Input.EndFrame();
            if (commandRan) device.PrintScreen();
        }

        /// <summary>Sends a message method (found by name, private ones too) to every active component.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (GameObject go in SceneObjects())
                foreach (Component c in go.components.ToList()) Lifecycle.Call(c, message, args);
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using ManualResetEventSlim done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void RunPending()
            {
                int count = queue.Count;
                for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
                {
                    try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    internal static class Hierarchy
    {
        internal static IEnumerable<GameObject> DepthFirst(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject go in DepthFirst(child.gameObject)) yield return go;
        }

    }

    /// <summary>Message methods: Awake, OnEnable, Start, Update, OnDisable, OnDestroy and the rest, found by name.</summary>
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Component> pendingStarts = new List<Component>();
        static readonly HashSet<Component> awoken = new HashSet<Component>(ReferenceEqualityComparer.Instance),
            enabledCalled = new HashSet<Component>(ReferenceEqualityComparer.Instance), started = new HashSet<Component>(ReferenceEqualityComparer.Instance);
        static int suspended;

        internal static bool Suspended => suspended > 0;

        internal static void Suspend() => suspended++;

        internal static void Resume() => suspended--;

        static MethodInfo Find(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod);
                    if (found != null) break;
                }
                methods[(type, name)] = found;
                return found;
            }
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            MethodInfo method = Find(c.GetType(), name);
            if (method == null || c.destroyed) return;
            try
            {
                object result = method.Invoke(c, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Activate(Component c)
        {
            GameObject go = c.gameObject;
            if (awoken.Add(c)) Call(c, "Awake");
            if (c.destroyed || !go.activeInHierarchy || !(c is Behaviour b) || !b.enabled) return;
            if (enabledCalled.Add(c)) Call(c, "OnEnable");
            if (!started.Contains(c) && !pendingStarts.Contains(c)) pendingStarts.Add(c);
        }

        static void Deactivate(Component c)
        {
            if (enabledCalled.Remove(c)) Call(c, "OnDisable");
        }

        internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive || Suspended) return;
            foreach (GameObject g in Hierarchy.DepthFirst(go).ToList())
            {
                if (isActive)
                {
                    foreach (Component c in g.components.ToList())
                        if (g.activeInHierarchy) Activate(c);
                }
                else
                {
                    foreach (Component c in g.components.ToList()) Deactivate(c);
                    Coroutines.StopAll(g);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy || Suspended) return;
            if (b.enabled) Activate(b); else Deactivate(b);
        }

        internal static void RunPendingStarts()
        {
            foreach (Component c in pendingStarts.ToList())
            {
                pendingStarts.Remove(c);
                if (c.destroyed || !(c is Behaviour b) || !b.isActiveAndEnabled || !started.Add(c)) continue;
                Call(c, "Start");
            }
        }

        internal static void RunUpdates()
        {
            foreach (GameObject go in Engine.SceneObjects())
                foreach (Component c in go.components.ToList())
                    if (c is Behaviour b && b.isActiveAndEnabled && started.Contains(c) && go.activeInHierarchy) Call(c, "Update");
        }

        internal static void SendToHierarchy(GameObject root, string message)
        {
            foreach (GameObject go in Hierarchy.DepthFirst(root))
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) Call(c, message);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in Hierarchy.DepthFirst(go).Reverse().ToList())
                {
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    Engine.Forget(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) DestroyNow(c.gameObject);
                else
                {
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            Deactivate(c);
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (awoken.Remove(c)) Call(c, "OnDestroy");
            started.Remove(c);
            pendingStarts.Remove(c);
            c.destroyed = true;
        }
    }

    /// <summary>Coroutines with every yield instruction the scripts use.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            running.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.Where(c => c.owner == (object)owner).ToList()) Stop(co);
        }

        internal static void StopAll(GameObject go)
        {
            foreach (Coroutine co in running.Where(c => c.owner.gameObject == (object)go).ToList()) Stop(co);
        }

        internal static void Step(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                if (co.endOfFrame != endOfFrame || (co.resumeWhen != null && !co.resumeWhen())) continue;
                Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            co.resumeWhen = null;
            co.endOfFrame = false;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Stop(co);
                    continue;
                }
                int frame = Engine.FrameCount;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        float until = Engine.ScaledTime + wait.seconds;
                        co.resumeWhen = () => Engine.ScaledTime >= until;
                        return;
                    case WaitForSecondsRealtime wait:
                        float realUntil = Engine.RealTime + wait.waitTime;
                        co.resumeWhen = () => Engine.RealTime >= realUntil;
                        return;
                    case WaitForEndOfFrame _:
                        co.endOfFrame = true;
                        return;
                    case Coroutine other:
                        co.resumeWhen = () => other.done;
                        return;
                    case AsyncOperation operation:
                        co.resumeWhen = () => operation.isDone;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.resumeWhen = () => Engine.FrameCount > frame;
                        return;
                }
            }
        }
    }

    /// <summary>Object.Instantiate: a deep clone of a hierarchy with Unity's field serialization rules.</summary>
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Any other Object comes back as the same instance, not a copy. Unity's Instantiate
            // also clones assets such as ScriptableObjects.
            if (!(original is GameObject) && !(original is Component)) return original;
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Lifecycle.Suspend();
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                clone.name = source.name + "(Clone)";
                clone.transform.SetParent(parent, false);
            }
            finally
            {
                Lifecycle.Resume();
            }
            if (clone.activeInHierarchy) Lifecycle.HierarchyActivationChanged(clone, false);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { active = source.active, layer = source.layer };
            map[source] = copy;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            to.anchorMin = from.anchorMin; to.anchorMax = from.anchorMax; to.sizeDelta = from.sizeDelta; to.pivot = from.pivot;
            to.anchoredPosition3D = from.anchoredPosition3D; to.localScale = from.localScale; to.eulerAngles = from.eulerAngles;
            map[from] = to;
            foreach (Component c in source.components.Skip(1))
            {
                Component made = copy.GetComponent(c.GetType()) is Component existing && !map.ContainsValue(existing) ? existing : copy.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)made).enabled = b.enabled;
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), field.FieldType, map));
                }
            }
        }

        /// <summary>As Unity's serializer leaves a new component: serialized arrays and lists empty, serializable classes made.</summary>
        internal static void InitializeSerializedFields(object component)
        {
            for (Type t = component.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type type = field.FieldType;
                    if (!IsSerialized(field) || field.GetValue(component) != null || typeof(Object).IsAssignableFrom(type) || type == typeof(string) || type.IsValueType) continue;
                    if (type.IsArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.GetConstructor(Type.EmptyTypes) != null) field.SetValue(component, Activator.CreateInstance(type));
                }
            }
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) return false;
            return IsSerializableType(field.FieldType);
        }

        static bool IsSerializableType(Type type)
        {
            if (type.IsArray) return IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Namespace == "UnityEngine") || (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericTypeDefinition);
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), array.GetType().GetElementType(), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    Type element = value.GetType().GetGenericArguments()[0];
                    foreach (object item in list) newList.Add(CopyValue(item, element, map));
                    return newList;
            }
            Type valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum || (valueType.IsValueType && valueType.Namespace == "UnityEngine")) return value;
            object instance = valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(valueType, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(valueType);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}

// Engine internals (no Unity counterpart): the object registry, lifecycle calls and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        // While above zero, Awake/OnEnable wait (scene builder, Resources view build, Instantiate).
        internal static int deferDepth;
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly List<Component> toFill = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> timedDestroys = new List<KeyValuePair<Object, double>>();

        internal static void Clear()
        {
            foreach (GameObject root in roots.ToArray())
            {
                MarkDestroyed(root);
            }
            roots.Clear();
            behaviours.Clear();
            deferred.Clear();
            toFill.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            deferDepth = 0;
        }

        internal static void AddRoot(GameObject gameObject)
        {
            if (!roots.Contains(gameObject))
            {
                roots.Add(gameObject);
            }
        }

        internal static void RemoveRoot(GameObject gameObject)
        {
            roots.Remove(gameObject);
        }

        internal static int RootIndex(GameObject gameObject)
        {
            int index = 0;
            foreach (GameObject root in SceneRoots())
            {
                if (ReferenceEquals(root, gameObject))
                {
                    return index;
                }
                index++;
            }
            return 0;
        }

        internal static IEnumerable<GameObject> SceneRoots()
        {
            foreach (GameObject root in roots.ToArray())
            {
                if (!root.isDestroyed && !root.isAssetRoot)
                {
                    yield return root;
                }
            }
        }

        // ---- components and lifecycle ----

        internal static Component AddComponent(GameObject gameObject, Type type)
        {
            // Unity throws a MissingReferenceException when AddComponent is called on a destroyed
            // GameObject, but this stub logs an error and returns null instead.
            if (!Object.IsAlive(gameObject))
            {
                Debug.LogError("AddComponent on a destroyed GameObject: " + type.Name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return gameObject.transform;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: " + type.FullName + " is not a component that can be added.");
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && OwnComponent(gameObject, required) == null)
                    {
                        AddComponent(gameObject, required);
                    }
                }
            }
            Component component = Create(type);
            if (component == null)
            {
                return null;
            }
            Attach(gameObject, component);
            QueueFill(component);
            if (component is MonoBehaviour behaviour)
            {
                Refresh(behaviour);
            }
            return component;
        }

        // While deferred (a builder runs), the builder sets the fields first; blanks come after.
        internal static void QueueFill(Component component)
        {
            if (deferDepth > 0)
            {
                toFill.Add(component);
            }
            else
            {
                Placeholders.Fill(component);
            }
        }

        internal static Component OwnComponent(GameObject gameObject, Type type)
        {
            foreach (Component component in gameObject.components)
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed)
                {
                    return component;
                }
            }
            return null;
        }

        internal static Component Create(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
                return null;
            }
        }

        // Puts the component on the object without any lifecycle call.
        internal static void Attach(GameObject gameObject, Component component)
        {
            component.go = gameObject;
            gameObject.components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Add(behaviour);
            }
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (behaviour.isDestroyed || (object)behaviour.go == null)
            {
                return;
            }
            bool active = behaviour.go.activeInHierarchy;
            if (behaviour.enableCalled && !(active && behaviour.enabledFlag))
            {
                behaviour.enableCalled = false;
                Lifecycle.Call(behaviour, "OnDisable");
            }
            if (!active)
            {
                Coroutines.StopAll(behaviour);
                return;
            }
            if (behaviour.awoken && (behaviour.enableCalled || !behaviour.enabledFlag))
            {
                return;
            }
            if (deferDepth > 0)
            {
                deferred.Add(behaviour);
                return;
            }
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Lifecycle.Call(behaviour, "Awake");
                if (behaviour.isDestroyed || !behaviour.go.activeInHierarchy)
                {
                    return;
                }
            }
            if (behaviour.enabledFlag && !behaviour.enableCalled)
            {
                behaviour.enableCalled = true;
                Lifecycle.Call(behaviour, "OnEnable");
            }
        }

        internal static void RefreshTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Refresh(behaviour);
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                RefreshTree(child.go);
            }
        }

        internal static void BeginDefer()
        {
            deferDepth++;
        }

        // Runs the waiting Awake/OnEnable calls, in creation order, once no deferral is left.
        internal static void EndDefer()
        {
            deferDepth--;
            if (deferDepth > 0)
            {
                return;
            }
            deferDepth = 0;
            while (toFill.Count > 0)
            {
                Component[] filling = toFill.ToArray();
                toFill.Clear();
                foreach (Component component in filling)
                {
                    Placeholders.Fill(component);
                }
            }
            while (deferred.Count > 0)
            {
                List<MonoBehaviour> batch = new List<MonoBehaviour>(deferred);
                deferred.Clear();
                batch.Sort((a, b) => a.Serial.CompareTo(b.Serial));
                foreach (MonoBehaviour behaviour in batch)
                {
                    Refresh(behaviour);
                }
            }
        }

        // ---- frame phases ----

        internal static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.enableCalled && !behaviour.isDestroyed)
                {
                    behaviour.started = true;
                    object result = Lifecycle.Call(behaviour, "Start");
                    if (result is System.Collections.IEnumerator routine && !behaviour.isDestroyed)
                    {
                        Coroutines.Start(behaviour, routine, null);
                    }
                }
            }
        }

        internal static void RunUpdates(bool late)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.enableCalled && !behaviour.isDestroyed)
                {
                    Lifecycle.CallUpdate(behaviour, late);
                }
            }
        }

        internal static void Broadcast(string method, params object[] arguments)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.isDestroyed && behaviour.awoken && behaviour.go.activeInHierarchy)
                {
                    Lifecycle.Call(behaviour, method, arguments);
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f)
            {
                destroyQueue.Add(obj);
            }
            else
            {
                timedDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeValue + delay));
            }
        }

        internal static void RunDestroys()
        {
            for (int i = timedDestroys.Count - 1; i >= 0; i--)
            {
                if (timedDestroys[i].Value <= Time.timeValue + 1e-6)
                {
                    destroyQueue.Add(timedDestroys[i].Key);
                    timedDestroys.RemoveAt(i);
                }
            }
            for (int round = 0; round < 10 && destroyQueue.Count > 0; round++)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    if (!obj.isDestroyed)
                    {
                        DestroyNow(obj);
                    }
                }
            }
            behaviours.RemoveAll(behaviour => behaviour.isDestroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                DestroyGameObject(gameObject);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.enableCalled)
                {
                    behaviour.enableCalled = false;
                    Lifecycle.Call(behaviour, "OnDisable");
                }
                if (behaviour.awoken && !behaviour.destroyCalled)
                {
                    behaviour.destroyCalled = true;
                    Lifecycle.Call(behaviour, "OnDestroy");
                }
                Coroutines.StopAll(behaviour);
                Invokes.Cancel(behaviour, null);
            }
            component.isDestroyed = true;
            component.go?.components.Remove(component);
        }

        static void DestroyGameObject(GameObject gameObject)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(gameObject, tree);
            foreach (GameObject node in tree)
            {
                foreach (Component component in node.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.enableCalled)
                    {
                        behaviour.enableCalled = false;
                        Lifecycle.Call(behaviour, "OnDisable");
                    }
                }
            }
            foreach (GameObject node in tree)
            {
                foreach (Component component in node.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyCalled)
                    {
                        behaviour.destroyCalled = true;
                        Lifecycle.Call(behaviour, "OnDestroy");
                    }
                }
            }
            gameObject.transform.Detach();
            RemoveRoot(gameObject);
            MarkDestroyed(gameObject);
        }

        static void Collect(GameObject gameObject, List<GameObject> tree)
        {
            tree.Add(gameObject);
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Collect(child.go, tree);
            }
        }

        // Marks a whole tree destroyed without callbacks.
        static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.isDestroyed = true;
            foreach (Component component in gameObject.components.ToArray())
            {
                component.isDestroyed = true;
                if (component is MonoBehaviour behaviour)
                {
                    Coroutines.StopAll(behaviour);
                    Invokes.Cancel(behaviour, null);
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                MarkDestroyed(child.go);
            }
        }

        // ---- finding ----

        internal static IEnumerable<Object> FindActive(Type type)
        {
            foreach (GameObject root in SceneRoots())
            {
                foreach (Object found in FindActive(root, type))
                {
                    yield return found;
                }
            }
        }

        static IEnumerable<Object> FindActive(GameObject gameObject, Type type)
        {
            if (gameObject.isDestroyed || !gameObject.activeSelfFlag)
            {
                yield break;
            }
            if (type.IsInstanceOfType(gameObject))
            {
                yield return gameObject;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed)
                {
                    yield return component;
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                foreach (Object found in FindActive(child.go, type))
                {
                    yield return found;
                }
            }
        }

        // GameObject.Find: a bare name matches any active object; a path starts at any active
        // object named like its first part ("/" at the start: a root).
        internal static GameObject FindByPath(string path, bool includeInactive)
        {
            bool fromRoot = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject root in SceneRoots())
            {
                GameObject found = FindFrom(root, parts, fromRoot, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject FindFrom(GameObject gameObject, string[] parts, bool rootOnly, bool includeInactive)
        {
            if (gameObject.isDestroyed || (!includeInactive && !gameObject.activeSelfFlag))
            {
                return null;
            }
            if (gameObject.name == parts[0])
            {
                GameObject match = Walk(gameObject, parts, includeInactive);
                if (match != null)
                {
                    return match;
                }
            }
            if (rootOnly)
            {
                return null;
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                GameObject found = FindFrom(child.go, parts, false, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject Walk(GameObject gameObject, string[] parts, bool includeInactive)
        {
            GameObject current = gameObject;
            for (int i = 1; i < parts.Length; i++)
            {
                GameObject next = null;
                foreach (Transform child in current.transform.children)
                {
                    if (child.go.name == parts[i] && !child.isDestroyed && (includeInactive || child.go.activeSelfFlag))
                    {
                        next = child.go;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }
    }

    // Finds the game's lifecycle methods by name (any visibility) and calls them guarded.
    internal static class Lifecycle
    {
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            return FindMethod(type, name, -1);
        }

        // Parameter count -1: any.
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
            lock (methods)
            {
                if (methods.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name == name && !method.IsGenericMethodDefinition && (parameterCount < 0 || method.GetParameters().Length == parameterCount))
                        {
                            found = method;
                            break;
                        }
                    }
                }
                methods[key] = found;
                return found;
            }
        }

        internal static object Call(MonoBehaviour behaviour, string name, params object[] arguments)
        {
            int count = arguments == null ? 0 : arguments.Length;
            MethodInfo method = FindMethod(behaviour.GetType(), name, count);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(behaviour, count == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                Simulation.ReportException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
            }
            return null;
        }

        internal static void CallUpdate(MonoBehaviour behaviour, bool late)
        {
            if (!behaviour.updatesResolved)
            {
                behaviour.updatesResolved = true;
                behaviour.update = Bind(behaviour, "Update");
                behaviour.lateUpdate = Bind(behaviour, "LateUpdate");
            }
            Action call = late ? behaviour.lateUpdate : behaviour.update;
            if (call == null)
            {
                return;
            }
            try
            {
                call();
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
            }
        }

        static Action Bind(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), name, 0);
            if (method == null || method.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)method.CreateDelegate(typeof(Action), behaviour);
        }
    }
}

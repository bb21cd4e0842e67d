// Host and test API of the headless engine (no Unity counterpart): frames, taps, texts and state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Simulation
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static int pendingOperations;
        static string persistentDataPath = "";
        static int buildDepth;

        public static event Action WasReset;

        // Raised once a frame after the coroutines; tweens advance here with Time.deltaTime.
        public static event Action Ticked;

        public static List<string> Errors { get; } = new List<string>();

        public static List<string> OpenedUrls { get; } = new List<string>();

        public static bool QuitRequested { get; internal set; }

        public static bool InternetReachable { get; set; } = true;

        public static int PendingOperations { get { return Volatile.Read(ref pendingOperations); } }

        internal static string PersistentDataPath { get { return persistentDataPath; } }

        // True while a scene builder or a Resources view build runs.
        internal static bool Building { get { return buildDepth > 0; } }

        // Destroys every object without callbacks and starts over with fresh time and saved prefs.
        // Scene builders and registered views are kept; InternetReachable goes back to true.
        public static void Reset(string persistentDataPath)
        {
            // Operations still in flight end (and are counted off) before the new game begins.
            WaitForPendingOperations();
            Directory.CreateDirectory(persistentDataPath);
            Simulation.persistentDataPath = persistentDataPath;
            EngineLoop.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Resources.ClearCache();
            SceneManager.ResetState();
            Time.ResetState();
            while (posted.TryDequeue(out Action ignored))
            {
            }
            buildDepth = 0;
            lock (Errors)
            {
                Errors.Clear();
            }
            OpenedUrls.Clear();
            QuitRequested = false;
            InternetReachable = true;
            Input.held = new Touch[0];
            PlayerPrefs.Load();
            Raise(WasReset);
        }

        public static void Step(float deltaTime = 0.1f)
        {
            WaitForPendingOperations();
            Time.Advance(deltaTime);
            for (int count = posted.Count; count > 0 && posted.TryDequeue(out Action action); count--)
            {
                Guard(action);
            }
            SceneManager.RunPendingLoad();
            EngineLoop.RunStarts();
            EngineLoop.RunUpdates(false);
            Coroutines.Run(false);
            Invokes.Run();
            Raise(Ticked);
            EngineLoop.RunUpdates(true);
            Coroutines.Run(true);
            EngineLoop.RunDestroys();
            Input.keyDown = KeyCode.None;
        }

        /// <summary>The key is down during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.keyDown = key;
        }

        /// <summary>A finger drag in screen pixels: the touch begins at from, moves to to over five
        /// frames, ends there and is lifted.</summary>
        public static void Drag(Vector2 from, Vector2 to)
        {
            const int moves = 5;
            Input.held = new[] { new Touch { position = from, phase = TouchPhase.Began } };
            Step();
            for (int i = 1; i <= moves; i++)
            {
                Input.held[0] = new Touch { position = Vector2.Lerp(from, to, i / (float)moves), phase = TouchPhase.Moved };
                Step();
            }
            Input.held[0] = new Touch { position = to, phase = TouchPhase.Ended };
            Step();
            Input.held = new Touch[0];
        }

        static void WaitForPendingOperations()
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (PendingOperations > 0 && waited.Elapsed.TotalSeconds < 30)
            {
                Thread.Sleep(1);
            }
        }

        public static void Run(float seconds, float step = 0.1f)
        {
            int steps = (int)Math.Ceiling(seconds / step - 1e-4);
            for (int i = 0; i < steps; i++)
            {
                Step(step);
            }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            const float step = 0.1f;
            float elapsed = 0f;
            while (!condition())
            {
                if (elapsed >= maxSeconds - 1e-4f)
                {
                    return false;
                }
                Step(step);
                elapsed += step;
            }
            return true;
        }

        // Thread-safe: the action runs on the frame loop at the start of the next Step.
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        public static void BeginPending()
        {
            Interlocked.Increment(ref pendingOperations);
        }

        public static void EndPending()
        {
            if (Interlocked.Decrement(ref pendingOperations) < 0)
            {
                }
        }

        // An object by its path from the scene roots ("Canvas/Menu/Tasks button"), inactive ones too.
        public static GameObject Find(string path)
        {
            return EngineLoop.FindByPath("/" + path.TrimStart('/'), true);
        }

        // Delivers a tap: pointer down, up and click handlers (the nearest object upwards that has
        // them, as the event system does) and OnMouseDown of the object's behaviours. An object
        // under a CanvasGroup that blocks no raycasts takes no tap.
        public static bool Tap(string path)
        {
            // The target is taken by its path, not by a raycast, so an object that is covered or
            // has no raycast target still takes the tap, which Unity's event system would not give
            // it.
            GameObject target = Find(path);
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = target.transform; (object)t != null; t = t.parentTransform)
            {
                foreach (Component component in t.go.components)
                {
                    if (component is CanvasGroup group && !group.isDestroyed && group.enabled && !group.blocksRaycasts)
                    {
                        return false;
                    }
                }
            }
            // Every tap reports the middle of the screen as its position, whatever object is
            // tapped, while a real pointer event carries where the finger touched.
            PointerEventData data = new PointerEventData { position = new Vector2(Screen.width / 2f, Screen.height / 2f) };
            bool taken = Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(data));
            taken |= Send<IPointerUpHandler>(target, handler => handler.OnPointerUp(data));
            taken |= Send<IPointerClickHandler>(target, handler => handler.OnPointerClick(data));
            foreach (Component component in target.components.ToArray())
            {
                // OnMouseDown is sent without any collider, and only on the target itself, whereas
                // Unity sends it only to objects whose collider is under the mouse.
                if (component is MonoBehaviour behaviour && behaviour.isActiveAndEnabled && Lifecycle.FindMethod(behaviour.GetType(), "OnMouseDown", 0) != null)
                {
                    Lifecycle.Call(behaviour, "OnMouseDown");
                    taken = true;
                }
            }
            return taken;
        }

        static bool Send<T>(GameObject target, Action<T> call)
        {
            for (Transform t = target.transform; (object)t != null; t = t.parentTransform)
            {
                bool found = false;
                foreach (Component component in t.go.components.ToArray())
                {
                    if (component is T handler && !component.isDestroyed && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    {
                        found = true;
                        Guard(() => call(handler));
                    }
                }
                if (found)
                {
                    return true;
                }
            }
            return false;
        }

        // Sets the text of the input there and raises its onValueChanged and onEndEdit.
        public static bool Type(string path, string text)
        {
            GameObject target = Find(path);
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            Component input = null;
            foreach (Component component in target.components)
            {
                PropertyInfo property = TextProperty(component.GetType());
                if (property != null && property.CanWrite)
                {
                    if (input == null || Member(component, "onEndEdit") != null)
                    {
                        input = component;
                    }
                }
            }
            if (input == null)
            {
                return false;
            }
            Guard(() => TextProperty(input.GetType()).SetValue(input, text));
            foreach (string eventName in new[] { "onValueChanged", "onEndEdit" })
            {
                object unityEvent = Member(input, eventName);
                MethodInfo invoke = unityEvent?.GetType().GetMethod("Invoke", new[] { typeof(string) });
                if (invoke != null)
                {
                    Guard(() => invoke.Invoke(unityEvent, new object[] { text }));
                }
            }
            return true;
        }

        // The texts under that object (active objects, enabled components), in hierarchy order.
        public static List<string> Texts(string path)
        {
            List<string> texts = new List<string>();
            GameObject target = Find(path);
            if (target != null && target.activeInHierarchy)
            {
                CollectTexts(target, texts);
            }
            return texts;
        }

        static void CollectTexts(GameObject gameObject, List<string> texts)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            foreach (Component component in gameObject.components)
            {
                if (component is Behaviour behaviour && !behaviour.enabled)
                {
                    continue;
                }
                PropertyInfo property = TextProperty(component.GetType());
                if (property != null && property.CanRead && property.GetValue(component) is string text && text.Length > 0)
                {
                    texts.Add(text);
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                CollectTexts(child.go, texts);
            }
        }

        static PropertyInfo TextProperty(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty("text", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.PropertyType == typeof(string))
                {
                    return property;
                }
            }
            return null;
        }

        static object Member(object target, string name)
        {
            Type type = target.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                return field.GetValue(target);
            }
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return property?.GetValue(target);
        }

        public static void Pause()
        {
            EngineLoop.Broadcast("OnApplicationPause", true);
            EngineLoop.Broadcast("OnApplicationFocus", false);
        }

        public static void Resume()
        {
            EngineLoop.Broadcast("OnApplicationPause", false);
            EngineLoop.Broadcast("OnApplicationFocus", true);
        }

        // The app closes: OnApplicationQuit is sent once, however many times it is asked.
        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            EngineLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // ---- used by the engine ----

        internal static void BeginBuild()
        {
            buildDepth++;
            EngineLoop.BeginDefer();
        }

        internal static void EndBuild()
        {
            buildDepth--;
            EngineLoop.EndDefer();
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }

        static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                Guard((Action)handler);
            }
        }

        internal static void ReportException(Exception e)
        {
            lock (Errors)
            {
                Errors.Add(e.ToString());
            }
            Console.Error.WriteLine("Exception: " + e);
        }

        internal static void ReportError(string message)
        {
            lock (Errors)
            {
                Errors.Add(message);
            }
        }
    }
}

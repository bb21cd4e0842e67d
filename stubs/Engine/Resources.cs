// Stand-in for UnityEngine.Resources: views (prefabs) registered by the game's start, blanks otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        const int BlankArrayLength = 256;

        static readonly Dictionary<string, Action<GameObject>> views = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<string, object> cache = new Dictionary<string, object>();

        // Not Unity's: a view the game loads by path. On first load an asset GameObject (named
        // after the last path part) is made outside the scene, built by build, and kept.
        public static void Register(string path, Action<GameObject> build)
        {
            views[path] = build;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(GameObject));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        internal static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            if (cache.TryGetValue(key, out object cached) && cached is Object found && found)
            {
                return found;
            }
            Object loaded;
            if (views.TryGetValue(path, out Action<GameObject> build) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                GameObject view = LoadView(path, build);
                loaded = type == typeof(GameObject) ? view : EngineLoop.OwnComponent(view, type);
            }
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // An unregistered path gives a blank asset object here, where Unity's
                // Resources.Load returns null for a path that holds nothing.
                GameObject blank = Placeholders.MakeAssetObject(LastPart(path));
                loaded = type == typeof(GameObject) ? blank : blank.GetComponent(type);
            }
            else
            {
                loaded = Placeholders.CanCreate(type) ? Placeholders.MakeAsset(type, LastPart(path)) : null;
            }
            cache[key] = loaded;
            return loaded;
        }

        static GameObject LoadView(string path, Action<GameObject> build)
        {
            string key = path + "|" + typeof(GameObject).FullName;
            if (cache.TryGetValue(key, out object cached) && cached is GameObject existing && existing)
            {
                return existing;
            }
            GameObject view = new GameObject(LastPart(path));
            view.isAssetRoot = true;
            Simulation.BeginBuild();
            try
            {
                build(view);
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
            }
            finally
            {
                Simulation.EndBuild();
            }
            cache[key] = view;
            return view;
        }

        // Blank assets, as many as the code indexes (a fixed, large count).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string key = path + "|all|" + typeof(T).FullName;
            if (cache.TryGetValue(key, out object cached))
            {
                return (T[])cached;
            }
            // Unity returns only the assets that exist, an empty array when none do; here the
            // array always has 256 entries, and for GameObject or component types every entry
            // stays null.
            T[] all = new T[BlankArrayLength];
            if (Placeholders.CanCreate(typeof(T)) && !typeof(Component).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(GameObject))
            {
                for (int i = 0; i < all.Length; i++)
                {
                    all[i] = (T)Placeholders.MakeAsset(typeof(T), LastPart(path) + "_" + i);
                }
            }
            cache[key] = all;
            return all;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Frees nothing and is finished at once, unlike Unity, which unloads over later
            // frames.
            return new AsyncOperation { done = true };
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        static string LastPart(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? path : path.Substring(slash + 1);
        }
    }
}

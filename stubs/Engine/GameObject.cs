// Stand-in for UnityEngine.GameObject: a named node with a Transform and components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform transformComponent;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        // Set on the root of a Resources asset: the asset and its children never live in the scene.
        internal bool isAssetRoot;
        // Set on blank objects made by the engine (placeholders).
        internal bool isPlaceholder;
        internal Scene sceneValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneValue = SceneManager.GetActiveScene();
            // Every object gets a RectTransform: scene objects are built by code here, and the
            // game reads RectTransform of its UI objects.
            Transform created = new RectTransform();
            created.go = this;
            transformComponent = created;
            this.components.Add(created);
            EngineLoop.AddRoot(this);
            if (components != null)
            {
                foreach (Type type in components)
                {
                    if (type != typeof(RectTransform) && type != typeof(Transform))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        internal bool IsAsset
        {
            get
            {
                Transform t = transformComponent;
                while ((object)t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t.go.isAssetRoot;
            }
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// This stub keeps any int, whereas Unity accepts only layers 0 to 31 and reports an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        public Scene scene { get { return sceneValue; } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform t = transformComponent;
                while (true)
                {
                    if (!t.go.activeSelfFlag)
                    {
                        return false;
                    }
                    if ((object)t.parentTransform == null)
                    {
                        return !t.go.isAssetRoot;
                    }
                    t = t.parentTransform;
                }
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this stub returns silently, where Unity throws a
            // MissingReferenceException.
            if (activeSelfFlag == value || isDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            if (wasActive != activeInHierarchy)
            {
                EngineLoop.RefreshTree(this);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return EngineLoop.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.isDestroyed)
                {
                    return component;
                }
            }
            // A blank object gets a blank engine part when asked for one.
            if (isPlaceholder && !isDestroyed && Placeholders.CanCreate(type) && typeof(Component).IsAssignableFrom(type))
            {
                return AddComponent(type);
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match && !component.isDestroyed)
                {
                    result.Add(match);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T found in Collect<T>(transformComponent, includeInactive))
            {
                return found;
            }
            if (isPlaceholder && Placeholders.CanCreate(typeof(T)) && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                return GetComponent<T>();
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return new List<T>(Collect<T>(transformComponent, includeInactive)).ToArray();
        }

        /// <summary>
        /// This stub climbs through inactive parents as well, whereas Unity's GetComponentInParent
        /// returns components only from active GameObjects unless it is asked to include inactive
        /// ones.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; (object)t != null; t = t.parentTransform)
            {
                foreach (Component component in t.go.components)
                {
                    if (component is T match && !component.isDestroyed)
                    {
                        return match;
                    }
                }
            }
            return default(T);
        }

        static IEnumerable<T> Collect<T>(Transform root, bool includeInactive)
        {
            if (!includeInactive && !(root.go.IsAsset ? root.go.activeSelfFlag : root.go.activeInHierarchy))
            {
                yield break;
            }
            foreach (Component component in root.go.components.ToArray())
            {
                if (component is T match && !component.isDestroyed)
                {
                    yield return match;
                }
            }
            foreach (Transform child in root.children.ToArray())
            {
                if (includeInactive || child.go.activeSelfFlag)
                {
                    foreach (T found in Collect<T>(child, includeInactive))
                    {
                        yield return found;
                    }
                }
            }
        }

        // Active objects only, by name or by path from a root ("Canvas/Menu").
        public static GameObject Find(string name)
        {
            GameObject found = EngineLoop.FindByPath(name, false);
            return found;
        }
    }
}

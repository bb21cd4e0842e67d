// Stand-in for UnityEngine.Object: names, ids, destroyed-equals-null, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Each object gets a serial id from a shared interlocked counter, and that id also serves as
    /// its hash code. A destroyed object compares equal to null through ==, Equals and the bool
    /// conversion, as in Unity. A component's name is read from and written to its GameObject.
    /// Every Instantiate overload goes through Cloner. Destroy goes to EngineLoop's schedule, and
    /// the Find calls take the first match or all matches from EngineLoop.FindActive.
    /// </summary>
    public class Object
    {
        static int nextInstanceId;

        int instanceId;
        string objectName;
        internal bool isDestroyed;

        public Object()
        {
            instanceId = Interlocked.Increment(ref nextInstanceId);
        }

        internal int Serial { get { return instanceId; } }

        public string name
        {
            get { return this is Component component && (object)component.go != null ? component.go.name : objectName ?? ""; }
            set
            {
                if (this is Component component && (object)component.go != null)
                {
                    component.go.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = Interlocked.Increment(ref nextInstanceId);
            copy.objectName = name + "(Clone)";
            return copy;
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        internal static bool IsAlive(Object obj)
        {
            return (object)obj != null && !obj.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null)
            {
                return !IsAlive(b);
            }
            if ((object)b == null)
            {
                return !IsAlive(a);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return IsAlive(obj);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return isDestroyed;
            }
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, false, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, position, rotation);
        }

        // The object goes at the end of the frame (or once t seconds of game time have passed).
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj == null || obj.isDestroyed)
            {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        // As Unity, it keeps only root objects (or components on them) across scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.go;
            if (!IsAlive(gameObject))
            {
                return;
            }
            if ((object)gameObject.transform.parentTransform != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            // Only this flag marks the object here, while Unity moves it into a separate
            // DontDestroyOnLoad scene.
            gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object found in EngineLoop.FindActive(type))
            {
                return found;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object found in EngineLoop.FindActive(typeof(T)))
            {
                result.Add((T)found);
            }
            return result.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(EngineLoop.FindActive(type)).ToArray();
        }
    }
}

// Engine internals (no Unity counterpart): Instantiate's copy of an object with its children and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Fields of the game's types are copied as Unity serializes them (public or [SerializeField],
    // not static/readonly/[NonSerialized]); fields of the stand-ins' own types are all copied
    // (except [NonSerialized] and delegates), since they hold the state Unity would serialize.
    // References to objects inside the copied hierarchy point at the copies.
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if ((object)source == null)
            {
                return original.CloneAsset();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            EngineLoop.BeginDefer();
            try
            {
                List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
                GameObject copy = CopyTree(source, map, pairs);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                    if (pair.Key is Behaviour behaviour)
                    {
                        ((Behaviour)pair.Value).enabledFlag = behaviour.enabledFlag;
                    }
                    // A copy of a view not filled yet (loaded and copied in one build) gets its blanks.
                    EngineLoop.QueueFill(pair.Value);
                }
                if (Object.IsAlive(parent))
                {
                    copy.transform.SetParent(parent, worldPositionStays);
                }
                if (position.HasValue)
                {
                    copy.transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    copy.transform.rotation = rotation.Value;
                }
                EngineLoop.RefreshTree(copy);
                return (Object)map[original];
            }
            finally
            {
                EngineLoop.EndDefer();
            }
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.isPlaceholder = source.isPlaceholder;
            copy.sceneValue = SceneManager.GetActiveScene();
            Transform from = source.transform;
            Transform to = copy.transform;
            if (from is RectTransform fromRect && to is RectTransform toRect)
            {
                toRect.anchorMinValue = fromRect.anchorMinValue;
                toRect.anchorMaxValue = fromRect.anchorMaxValue;
                toRect.pivotValue = fromRect.pivotValue;
                toRect.sizeDeltaValue = fromRect.sizeDeltaValue;
            }
            to.localPositionValue = from.localPositionValue;
            to.localRotationValue = from.localRotationValue;
            to.localScaleValue = from.localScaleValue;
            map[source] = copy;
            map[from] = to;
            foreach (Component component in source.components.ToArray())
            {
                if (component is Transform || component.isDestroyed)
                {
                    continue;
                }
                Component created = EngineLoop.Create(component.GetType());
                if (created != null)
                {
                    EngineLoop.Attach(copy, created);
                    map[component] = created;
                    pairs.Add(new KeyValuePair<Component, Component>(component, created));
                }
            }
            foreach (Transform child in from.children.ToArray())
            {
                if (child.isDestroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyTree(child.go, map, pairs);
                EngineLoop.RemoveRoot(childCopy);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return copy;
        }

        static bool IsEngineType(Type type)
        {
            return type.Assembly == engineAssembly;
        }

        static bool IsBase(Type type)
        {
            return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) || type == typeof(Object) || type == typeof(object);
        }

        internal static bool IsSerializedField(FieldInfo field)
        {
            return !field.IsStatic && !field.IsInitOnly && !field.IsLiteral && !field.IsDefined(typeof(NonSerializedAttribute), false)
                && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type type = source.GetType(); type != null && !IsBase(type); type = type.BaseType)
            {
                bool engineType = IsEngineType(type);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && (!IsSerializedField(field) || !IsSerializableType(field.FieldType, 0)))
                    {
                        continue;
                    }
                    field.SetValue(target, Convert(field.GetValue(source), map, depth, engineType));
                }
            }
        }

        // Unity's rule for what a serialized field may hold.
        static bool IsSerializableType(Type type, int depth)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return true;
            }
            if (depth == 0 && type.IsArray && type.GetArrayRank() == 1)
            {
                return IsSerializableType(type.GetElementType(), 1);
            }
            if (depth == 0 && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0], 1);
            }
            if (type.IsValueType && IsEngineType(type))
            {
                return true;
            }
            return !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        static object Convert(object value, Dictionary<object, object> map, int depth, bool engineMode)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            // Structs are returned as they are, so object references held inside a struct still
            // point at the originals, while Unity redirects them to the copies.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || value is Delegate)
            {
                return value;
            }
            if (value is UnityEventBase unityEvent)
            {
                return CloneEvent(unityEvent, map);
            }
            if (depth >= MaxDepth)
            {
                return engineMode ? value : null;
            }
            if (type.IsArray)
            {
                Array array = (Array)value;
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Convert(array.GetValue(i), map, depth + 1, engineMode), i);
                }
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    listCopy.Add(Convert(item, map, depth + 1, engineMode));
                }
                return listCopy;
            }
            if (engineMode && value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    dictionaryCopy[Convert(entry.Key, map, depth + 1, engineMode)] = Convert(entry.Value, map, depth + 1, engineMode);
                }
                return dictionaryCopy;
            }
            bool deep = IsEngineType(type) || type.IsDefined(typeof(SerializableAttribute), false);
            if (!deep || value is IEnumerable)
            {
                return engineMode ? value : null;
            }
            object copy = CreateBlank(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        static object CreateBlank(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // Persistent listeners (bound while building) are copied, pointing at the copies.
        static UnityEventBase CloneEvent(UnityEventBase source, Dictionary<object, object> map)
        {
            UnityEventBase copy = (UnityEventBase)CreateBlank(source.GetType());
            copy.listeners.Clear();
            foreach (UnityEventBase.Listener listener in source.listeners)
            {
                if (!listener.persistent)
                {
                    continue;
                }
                Delegate call = listener.call;
                if (call.Target is Object target && map.TryGetValue(target, out object mapped))
                {
                    call = Delegate.CreateDelegate(call.GetType(), mapped, call.Method);
                }
                copy.listeners.Add(new UnityEventBase.Listener { call = call, persistent = true });
            }
            return copy;
        }
    }
}

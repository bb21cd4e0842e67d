// Engine internals (no Unity counterpart): blank objects standing for the scene's art and widgets.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class Placeholders
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static int nesting;

        // Only the engine's own concrete types are made blank, never the game's.
        internal static bool CanCreate(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type.Assembly == engineAssembly && !type.IsAbstract
                && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour)
                && type != typeof(MonoBehaviour) && type != typeof(UIBehaviour) && type != typeof(ScriptableObject)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        // Each null serialized field (not [HideInInspector]) of an engine type gets a blank object.
        internal static void Fill(Component component)
        {
            if (nesting > 2 || !Object.IsAlive(component) || !Object.IsAlive(component.go))
            {
                return;
            }
            nesting++;
            try
            {
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!Cloner.IsSerializedField(field) || field.IsDefined(typeof(HideInInspector), true) || !CanCreate(field.FieldType))
                        {
                            continue;
                        }
                        if (field.GetValue(component) != null)
                        {
                            continue;
                        }
                        Object blank = Make(field.FieldType, field.Name, component.go);
                        if ((object)blank != null)
                        {
                            field.SetValue(component, blank);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Simulation.ReportException(e);
            }
            finally
            {
                nesting--;
            }
        }

        static Object Make(Type type, string name, GameObject owner)
        {
            if (type == typeof(GameObject))
            {
                return MakeChild(owner.transform, name).go;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return MakeChild(owner.transform, name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return MakeChild(owner.transform, name).go.GetComponent(type);
            }
            return MakeAsset(type, name);
        }

        internal static Object MakeAsset(Type type, string name)
        {
            Object blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        internal static Transform MakeChild(Transform parent, string name)
        {
            GameObject child = new GameObject(name);
            child.isPlaceholder = true;
            child.transform.SetParent(parent, false);
            return child.transform;
        }

        internal static GameObject MakeAssetObject(string name)
        {
            GameObject blank = new GameObject(name);
            blank.isPlaceholder = true;
            blank.isAssetRoot = true;
            return blank;
        }
    }
}

using UnityEngine;

/// <summary>
/// A manager the scene holds once. Instance finds it in the scene, or creates it on a new
/// GameObject named after the type, so a manager no scene holds still exists when first asked.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    protected Singleton() { }

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so after a scene load the new scene's
            // object is looked up again.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();

                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }
}

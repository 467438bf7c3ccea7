using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    private static object _lock = new object();

    private static bool applicationIsQuitting = false;

    public static T instance
    {
        get
        {
            // Once the application is quitting, returns null instead of creating a new object during
            // shutdown; a scene change leaves the next scene to find or make a fresh instance.
            if (applicationIsQuitting)
            {
                return default(T);
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    // Prefers an existing scene instance and creates a new GameObject only if none
                    // is found.
                    _instance = (T)FindObjectOfType(typeof(T));

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();
                    }
                }
                return _instance;
            }
        }
    }

    public void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
}

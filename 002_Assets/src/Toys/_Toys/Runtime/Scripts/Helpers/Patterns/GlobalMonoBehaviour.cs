/*
 * Lazily created singleton base: reading instance creates a GameObject named after T and adds T.
 * That component's Awake registers it and keeps it across scene loads, while a second copy's Awake
 * destroys that component and logs an error.
 */
using UnityEngine;

public class GlobalMonoBehaviour<T> : MonoBehaviour where T: GlobalMonoBehaviour<T> {
    private static T _instance;

    public static void CreateInstance() {
        bool temp = instance.Equals(null); //dummy to create instances
    }

    public static T instance {
        get {
            if (object.ReferenceEquals(_instance, null)) {
                GameObject obj = new GameObject(typeof(T).Name);
                _instance = obj.AddComponent<T>();
            }
            return _instance;
        }
    }

    protected void Awake() {
        if (_instance != null && _instance != this) {
            Destroy(this);
            Debug.LogError("More than one instance of " + typeof(T).Name);
        } else {
            _instance = (T)this;
            DontDestroyOnLoad(this);
        }
    }
}

/*
 * Singleton base without auto-creation: instance stays null until a T wakes. Later copies are
 * destroyed with an error, and surviveOnLoad decides whether the first one outlives scene loads.
 */
using UnityEngine;

public class SingleMonoBehaviour<T>: MonoBehaviour where T : SingleMonoBehaviour<T> {
    private static T _instance;

    public static T instance {
        get {
            return _instance;
        }
    }

    public bool surviveOnLoad = true;

    protected void Awake() {
        if (_instance != null && _instance != this) {
            Destroy(this);
            Debug.LogError("More than one instance of " + typeof(T).Name);
        } else {
            _instance = (T)this;
            if (surviveOnLoad)
                DontDestroyOnLoad(this);
        }
    }
}

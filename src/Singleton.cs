using UnityEngine;

/// <summary>
/// Singleton base class implementation that auto instantiates itself
/// Don't make Awake/OnDestroy final as this would require everyone using singletons to call this implementation
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Each closed type Singleton&lt;T&gt; has its own copy of these three static fields.
    /// </summary>
    private static T _Instance;
    private static readonly object _Lock = new object();

    /// <summary>
    /// Keeps track whether application is quitting or not. This is important in
    /// situation where an object tries to get instance of singleton during
    /// quitting process.
    /// </summary>
    private static bool _ApplicationIsQuitting;

    public static T Instance
    {
        get
        {
            // The flag is set on quit. From then on every caller gets null for the rest of the run.
            if (_ApplicationIsQuitting)
            {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
                    "' already destroyed on app quit.");
                return default(T);
            }
            lock (_Lock)
            {
                if (_Instance == null)
                {
                    // Try to find existing instance.
                    _Instance = GameObject.FindObjectOfType(typeof(T)) as T;

                    // If more than one T exists, this logs an error and returns the first one
                    // found. It does not create another.
                    int instanceCount = GameObject.FindObjectsOfType(typeof(T)).Length;
                    if (instanceCount > 1)
                    {
                        Debug.LogError("[Singleton] Error: only one object of type '" + typeof(T) +
                                       "' may exist at a time.");
                        return _Instance;
                    }

                    // If it still doesn't exist create it.
                    if (_Instance == null)
                    {
                        // An instance created here has no inspector references, so its serialized
                        // fields stay unset.
                        GameObject singleton = new GameObject();
                        _Instance = singleton.AddComponent<T>();
                        singleton.name = "[Singleton] " + typeof(T);
                    }
                }
                return _Instance;
            }
        }
    }

    public static bool Initialized
    {
        get
        {
            // Unlike Instance, this never creates an object. Teardown code uses it so it does not
            // spawn a singleton while shutting down.
            return _Instance && !_ApplicationIsQuitting;
        }
    }

    #region MonoBehaviour Functions

    /// <summary>
    /// Awake function from Unity's MonoBehaviour
    /// </summary>
    void Awake()
    {
        Init();
    }

    /// <summary>
    /// OnDestroy function from Unity's MonoBehaviour
    /// </summary>
    void OnDestroy()
    {
        // An instance destroyed while the game runs, such as by a scene unload, is found or made
        // again by the next Instance.
        OnWillBeDestroyed();
    }

    /// <summary>
    /// OnApplicationQuit function from Unity's MonoBehaviour
    /// </summary>
    void OnApplicationQuit()
    {
        _ApplicationIsQuitting = true;
    }

    #endregion

    #region Virtual Functions

    /// <summary>
    ///  Virtual function to be overriden instead of Awake
    /// </summary>
    protected virtual void Init()
    {
    }

    /// <summary>
    /// OnDestroy funciton to be overriden instead of OnDestroy from Unity's MonoBehaviour
    /// </summary>
    protected virtual void OnWillBeDestroyed()
    {
    }

    #endregion
}

using Briteto;

/// <summary>
/// A BritetoBehaviour of which one instance is kept: the first to awake. Instance is null when there is none.
/// </summary>
public class Singleton<T> : BritetoBehaviour where T : BritetoBehaviour
{
    public static T Instance { get; private set; }

    public static U GetInstance<U>() where U : T
    {
        return Instance as U;
    }

    protected override void Awake()
    {
        base.Awake();

        if (Instance == null)
        {
            Instance = this as T;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    protected override void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Keeps this (root) gameObject on scene load.
    /// </summary>
    protected void DontDestroy()
    {
        DontDestroyOnLoad(transform.root.gameObject);
    }
}

using UnityEngine;

/// <summary>
/// A window of type T: one instance, loaded on first use from the prefab named like the type and
/// put under the windows root; WindowManager shows and hides it by NAME.
/// </summary>
public class WindowScriptCore<T> : WindowScript where T : WindowScript
{
    public static readonly string NAME = typeof(T).Name;

    static T _instance;

    static WindowScriptCore()
    {
        WindowManager.RegisterLoader(NAME, LoadWindow);
    }

    public static T instance
    {
        get
        {
            if (_instance == null)
                LoadWindow();
            return _instance;
        }
    }

    public static bool IsInstantiated()
    {
        return _instance != null;
    }

    public static bool IsInstantiatedAndShown()
    {
        return _instance != null && _instance.isShown;
    }

    /// <summary>
    /// Makes the window from its prefab (once), switched off until it is shown.
    /// </summary>
    public static void LoadWindow()
    {
        if (_instance != null)
            return;
        GameObject go = Instantiate(Resources.Load<GameObject>(NAME));
        go.SetActive(false);
        go.name = NAME;
        go.transform.parent = WindowManager.WindowsRoot;
        T window = go.GetComponent<T>();
        _instance = window != null ? window : go.AddComponent<T>();
        WindowManager.instance.windows[NAME] = _instance;
        Debug.Log("Window loaded: " + NAME);
    }
}

/*
 * Displays one bundle offer by instantiating its prefab under this window and passing it the
 * bundle data. Prefabs are loaded from Resources once per name and then cached. Each ShowBundle
 * first destroys the previous bundle objects but keeps the lock overlay. The window is shown only
 * when an instance was created.
 */
using UnityEngine;
using System.Collections.Generic;


public class BundleWindow : WindowScriptCore<BundleWindow>
{

    public GameObject lockContainer;

    /// <summary>
    /// Caches Resources.Load results by prefab name. A null result is cached too, so a missing
    /// prefab is not loaded again.
    /// </summary>
    private readonly Dictionary<string, GameObject> _preloadedPrefabs = new Dictionary<string, GameObject>();

    public static void setLockState(bool setState)
    {
        instance.lockContainer.SetActive(setState);
    }

    public void ShowBundle(BundleData data)
    {
        ClearBundles();

        setLockState(false);

        if (!_preloadedPrefabs.ContainsKey(data.prefabName)) {
            GameObject prefabH = (GameObject)Resources.Load("Prefabs/BundlePrefabs/" + data.prefabName);
            _preloadedPrefabs.Add(data.prefabName, prefabH);
        }

        GameObject obj = _preloadedPrefabs[data.prefabName] != null ? Instantiate(_preloadedPrefabs[data.prefabName]) as GameObject : null;
        if (obj != null) {
            GameObject bundle = obj.gameObject;
            bundle.transform.parent = transform;
            // Scale is copied from the prefab because reparenting keeps world scale, not the
            // prefab's local scale.
            bundle.transform.localScale = _preloadedPrefabs[data.prefabName].transform.localScale;
            bundle.transform.localPosition = new Vector3(0, 0, 0);
            bundle.GetComponent<BundleElement>().Init(data);
            WindowManager.ShowWindow(NAME);
        }
        
        else
        {
            Debug.LogError("No prefab for bundle "+data.id);
        }
    }

    private void ClearBundles() {

        // Walks the children from last to first and skips lockContainer, so the overlay survives.
        for (int i = transform.childCount-1; i > -1; i--)
        {
            if (lockContainer != null)
            {
                if (transform.GetChild(i).gameObject != lockContainer)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
            }
            else
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    public void HideWindow() {
        WindowManager.HideWindow(NAME, true);
        // If the action window is open, it is taken out of its depthed state once the bundle
        // closes.
        if (WindowScriptCore<ActionWindow>.IsInstantiatedAndShown())
        {
            WindowScriptCore<ActionWindow>.instance.SetDepthed(false);
        }
    }
}

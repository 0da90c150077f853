/*
 * Keeps the side buttons in a list, finding each one by its GameObject name. After every add or
 * remove it sorts them by order and stacks them downward, BUTTON_STEP apart, from the controller's
 * origin. Adding under a name that is already used first destroys the old button, so names stay
 * unique.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A column of map side buttons, kept by name and laid out top-down by their order.
/// </summary>
public class MapSideButtonsController : MonoBehaviour
{
    const float BUTTON_STEP = 110f;

    readonly List<MapSideButton> buttons = new List<MapSideButton>();

    MapSideButton Get(string name)
    {
        return buttons.Find(x => x.name == name);
    }

    public bool HasButton(string name)
    {
        return Get(name) != null;
    }

    public void AddButton(int order, string name, string sprite, MapSideButton.MapButtonAction refreshAction,
        MapSideButton.MapButtonAction updateAction, Common.VoidDelegate onClick, bool locked = false)
    {
        RemoveButton(name);
        GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/MapSideButton"));
        go.name = name;
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        MapSideButton button = go.GetComponent<MapSideButton>();
        buttons.Add(button);
        button.Init(order, sprite, refreshAction, updateAction, onClick, locked);
        Layout();
    }

    public void RemoveButton(string name)
    {
        MapSideButton button = Get(name);
        if (button == null)
            return;
        buttons.Remove(button);
        Destroy(button.gameObject);
        Layout();
    }

    /// <summary>
    /// Removes the buttons named with prefix but those in keep.
    /// </summary>
    public void RemoveButtonsWithPrefix(string prefix, List<string> keep)
    {
        // FindAll returns a new list, so RemoveButton can change buttons while this loop runs.
        // keep must not be null once any name starts with prefix.
        foreach (MapSideButton button in buttons.FindAll(x => x.name.StartsWith(prefix) && !keep.Contains(x.name)))
            RemoveButton(button.name);
    }

    public void RefreshButton(string name)
    {
        MapSideButton button = Get(name);
        if (button != null)
            button.Refresh();
    }

    public void FireButtonsUpdate()
    {
        // ToArray takes a copy, so a refresh callback that adds or removes buttons does not break
        // this loop.
        foreach (MapSideButton button in buttons.ToArray())
            button.Refresh();
    }

    void Layout()
    {
        // List.Sort is not stable, so buttons with equal order can swap places. Orders 0, 1 and 2
        // land at y 0, −110 and −220.
        buttons.Sort((a, b) => a.order.CompareTo(b.order));
        for (int i = 0; i < buttons.Count; i++)
            buttons[i].transform.localPosition = new Vector3(0f, -BUTTON_STEP * i, 0f);
    }
}

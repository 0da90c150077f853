/*
 * Shows the given wars as prefab elements under this object, spaced evenly across a width.
 * RecieveWarElements replaces all earlier elements and lays them out, while SetElementOffset
 * changes the width and lays out the current ones again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guild's wars on its info card, one WarGuildElement each, spread over the card's width.
/// </summary>
public class GuildWarInfoController : MonoBehaviour
{
    readonly List<WarGuildElement> elements = new List<WarGuildElement>();
    float width = 600f;

    public void RecieveWarElements(List<GuildWarData> wars)
    {
        foreach (WarGuildElement element in elements)
            Destroy(element.gameObject);
        elements.Clear();
        for (int i = 0; i < wars.Count; i++)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/WarGuildElement"));
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one;
            WarGuildElement element = go.GetComponent<WarGuildElement>();
            // The element gets its 1-based position in the list.
            element.Init(wars[i], null, i + 1, WarGuildElement.ViewState.IN_GUILD_INFO);
            elements.Add(element);
        }
        Layout();
    }

    /// <summary>
    /// The width the elements share.
    /// </summary>
    public void SetElementOffset(float value)
    {
        width = value;
        Layout();
    }

    void Layout()
    {
        // Each element gets an equal slot and sits at the slot's centre, measured from the middle.
        // For example, width 600 with 3 elements gives a step of 200 and x values of -200, 0 and
        // 200.
        float step = width / Mathf.Max(1, elements.Count);
        for (int i = 0; i < elements.Count; i++)
            elements[i].SetXPosition(step * (i + 0.5f) - width / 2f);
    }
}

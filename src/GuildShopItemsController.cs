/*
 * Rebuilds the guild shop row from a list of lots: one card per lot, 250 units apart, then the
 * slider is set to that count and moved back to the start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guild shop's lots in a sliding row of GuildShopElement cards.
/// </summary>
public class GuildShopItemsController : ElementSlider
{
    const float ITEM_WIDTH = 250f;

    readonly List<GuildShopElement> elements = new List<GuildShopElement>();

    public void InitElements(List<GuildShopData> items)
    {
        // Old cards are destroyed first, so each call replaces the row rather than adding to it.
        foreach (GuildShopElement element in elements)
            Destroy(element.gameObject);
        elements.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/GuildShopElement"));
            go.transform.parent = transform;
            // Cards sit 250 apart, so the third lot is at x 500.
            go.transform.localPosition = new Vector3(ITEM_WIDTH * i, 0f, 0f);
            go.transform.localScale = Vector3.one;
            GuildShopElement element = go.GetComponent<GuildShopElement>();
            element.Init(items[i]);
            elements.Add(element);
        }
        InitSlider(items.Count, ITEM_WIDTH, 0f);
        // The row always returns to the first card after a rebuild.
        MoveToLocalPosition(Vector3.zero);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items tab of the shop (its child "ItemsWindow"): every item unlocked by the player's
/// level, as Item cards in a sliding row.
/// </summary>
public class ItemsWindow : MonoBehaviourExt
{
    public static ItemsWindow instance { get { return ShopWindow.instance.itemsWindow; } }

    public bool isShown { get; private set; }

    ShopItemsController _itemsController;
    public ShopItemsController itemsController
    {
        get
        {
            if (_itemsController == null)
                _itemsController = transform.Find("Items").GetComponent<ShopItemsController>();
            return _itemsController;
        }
    }

    public void ShowItemsWindow()
    {
        gameObject.SetActive(true);
        isShown = true;
        itemsController.Init();
    }

    public void HideItemsWindow()
    {
        isShown = false;
        gameObject.SetActive(false);
    }
}

/// <summary>
/// The sliding row of item cards; JustDragged tells a click that ends a drag from a real one.
/// </summary>
public class ShopItemsController : ElementSlider
{
    const float ITEM_WIDTH = 200f;

    readonly List<Item> items = new List<Item>();
    Vector3 pressPosition;

    public bool JustDragged { get { return (transform.localPosition - pressPosition).magnitude > 10f; } }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
            pressPosition = transform.localPosition;
    }

    public void Init()
    {
        RemoveAllItems();
        List<ItemData> all = new List<ItemData>(UserDataStorage.AllUserItems);
        all.Sort((a, b) => a.item_sort_id.CompareTo(b.item_sort_id));
        for (int i = 0; i < all.Count; i++)
        {
            Item item = Item.CreateItem(transform, new Vector3(i * ITEM_WIDTH, 0f, 0f), all[i]);
            item.Init();
            items.Add(item);
        }
        InitSlider(all.Count, ITEM_WIDTH, 0f);
        pressPosition = transform.localPosition;
    }

    public void RemoveAllItems()
    {
        foreach (Item item in items)
            Destroy(item.gameObject);
        items.Clear();
    }
}

/*
 * Shows one item's count, a buy-or-take caption and its sprite, and on click makes it the current
 * battle item, first opening a purchase window when the count is zero. initItem must run before
 * any click, because chooseItem reads Data. Child widgets are found by name on first use and then
 * cached.
 */
using UnityEngine;

public class SelectItem : MonoBehaviourExt {
    private UILabel _ItemCount;
    private UILabel _Descr_TF;
    private UISprite _ItemImage;
    public ItemData Data;

    /// <summary>
    /// Finds the child "Count_TF" on first access and keeps it; the two getters below follow the
    /// same pattern.
    /// </summary>
    private UILabel ItemCount {
        get {
            if (_ItemCount == null) {
                _ItemCount = transform.Find("Count_TF").GetComponent<UILabel>();
            }
            return _ItemCount;
        }
    }

    private UILabel Descr_TF {
        get {
            if (_Descr_TF == null) {
                _Descr_TF = transform.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }

    private UISprite ItemImage {
        get {
            if (_ItemImage == null) {
                _ItemImage = transform.Find("ItemImage").GetComponent<UISprite>();
            }
            return _ItemImage;
        }
    }

    void Start() {
        // Registers chooseItem as this object's click handler.
        ButtonEventListener.AddFunctionToButton(gameObject, chooseItem);
    }

    public void initItem(ItemData data) {
        Data = data;
        ItemCount.text = Data.count + string.Empty;
        // A count of 0 shows the buy caption; any other count shows the take caption.
        Descr_TF.text = Data.count == 0 ? Localization.instance.Get("#item_buy") : Localization.instance.Get("#item_take");
        ItemImage.spriteName = Data.image;
        // An empty item gets a red count and a gray image.
        ItemCount.color = (Data.count == 0) ? Color.red : Color.white;
        ItemImage.color = (Data.count == 0) ? Color.gray : Color.white;
    }

    public void chooseItem() {
        if (Data.count == 0) {
            // Runs as the purchase window's callback, and applies the item only if NoMoneyWindow
            // is not shown at that moment.
            Common.VoidDelegate showItemDelegate = delegate {
                if (!NoMoneyWindow.IsInstantiatedAndShown()) {
                    BattleItemsController.instance.InitCurrentItem(Data);
                    BattleItemsController.instance.HideSelectItems();
                }
            };
            BuyItemWindow.ShowBuyItemWindow(Data, showItemDelegate, null);
        } else {
            BattleItemsController.instance.InitCurrentItem(Data);
            BattleItemsController.instance.HideSelectItems();
        }
    }
}

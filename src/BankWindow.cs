/*
 * Runs a bank window that is opened and closed by switching its GameObject on and off, firing a
 * tutorial trigger each time and refreshing the item list and VIP status panel when opened. Child
 * components are found by child name on first use and cached. VIP changes are debounced: the first
 * call schedules one delayed recount, further calls are ignored until it runs, and the recount's
 * winning VIP list is then shown in a separate window.
 */
using System.Collections.Generic;
using UnityEngine;

public class BankWindow : MonoBehaviourExt
{
	private const float TWEEN_IN_TIME = 0.4f;
	private const float TWEEN_DELAY = 0.6f;
	private const float TWEEN_OUT_TIME = 0.4f;

	private BankItemsController _itemsController;

	public BankItemsController itemsController
	{
		get 
		{
			if (_itemsController == null)
			{
				_itemsController = transform.Find("BankItemsContainer").GetComponent<BankItemsController>();
			}
			return _itemsController;
		}
	}

	private VipStatusBankElement _vipElement;
	private VipStatusBankElement vipElement
	{
		get
		{
			return _vipElement ?? ( _vipElement = transform.Find("VipStatusContainer").GetComponent<VipStatusBankElement>());
		}
	}

    /// <summary>
    /// Setting this to true makes the next Update show the VIP window once for the current VIP
    /// level, then clear the flag.
    /// </summary>
    public bool showFakeVip = false;
    private bool vipUpdateWaiting;

	public void ShowBonusItem( ItemData item,float delay = TWEEN_IN_TIME)
	{

	}

    public void Update()
    {
        if (showFakeVip)
        {
            showFakeVip = false;
            WindowScriptCore<NewVipWindow>.instance.ShowNewVip(VipDataHelper.GetVipPreferencesForVip(UserDataStorage.vip), UserDataStorage.vip);
        }
    }

    public void VipChanged()
    {
        if(vipUpdateWaiting)
            return;
        // The flag is cleared inside the callback before recounting, so calls made during the 1.8
        // second wait are dropped rather than queued.
        vipUpdateWaiting = true;
        Initializer.WaitForProcedure(1.8f, ()=>
                                           {
                                               vipUpdateWaiting = false;
                                               var prefList = UserDataStorage.RecountVip();
                                               if (prefList.Count > 0)
                                               {
                                                   InitItems();
                                                   // Each list counts only its first entry above the
                                                   // current best. For lists with levels [1,2] then
                                                   // [3], the first gives level 1 and the second
                                                   // replaces it with 3.
                                                   var maxLevel = -1;
                                                   List<VipData> max = null;
                                                   foreach (var preferenceses in prefList)
                                                   {
                                                       var test = preferenceses.Find(x => x.level > maxLevel);
                                                       if (test != null)
                                                       {
                                                           max = preferenceses;
                                                           maxLevel = test.level;
                                                       }
                                                   }
                                                   WindowScriptCore<NewVipWindow>.instance.ShowNewVip(max, maxLevel);
                                               }
                                               // The status panel is refreshed even when the
                                               // recount returns no lists.
                                               vipElement.UpdateVipStatus();
                                           });
    }

	public void ShowBank()
	{
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BANK_WINDOW_OPENED);

        gameObject.SetActive(true);


        vipElement.UpdateVipStatus();
	    InitItems();
	}

	public void HideBank()
    {
        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.BANK_WINDOW_CLOSED);
        gameObject.SetActive(false);
	}

	private void InitItems()
	{
		itemsController.Init();
	}
}

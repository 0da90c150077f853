/*
 * Lets the player pick one of several saved accounts. ShowAccountChoose fills the slots from the
 * previews, marks the most recently used one, and centres the filled slots. AccountChosen then
 * opens a confirmation alert. Only the alert's OK hides the window and passes the chosen device id
 * and save data to the stored callback. Back and close only dismiss the alert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChooseAccountWindow : MonoBehaviourExt
{
    private static ChooseAccountWindow _instance;

    public class AccountChooseData
    {
        /// <summary>
        /// Source of the deviceId and userSaveData passed to the callback on confirm.
        /// </summary>
        public JalviRo.PreviewProfile preview;
        public AccountElement.AccountType type;
    }

    public UILabel bottomLabel;
	
	private List<AccountElement> _accountElements;
    private UnityEngine.GameObject _alertWindow;
    
    private UnityEngine.GameObject _alertOk;
    private UnityEngine.GameObject _alertBack;
    private UnityEngine.GameObject _alertClose;

	public static ChooseAccountWindow instance
    {
        get
        {
			// Resolved once from the loading root and cached in _instance.
			return _instance ?? (_instance = Initializer.LoadingRoot.transform.Find("ChooseAccountWindow").GetComponent<ChooseAccountWindow>());
		}
	}

	public delegate void OnAccountChooseDelegate(string accountid, UserSaveData saveData);
	
	private OnAccountChooseDelegate _callback;

	private List<AccountElement> accountElements
    {
		get
        {
			// An empty cached list counts as unbuilt, so the lookup runs again.
			if (_accountElements != null && _accountElements.Count > 0)
                return _accountElements;

			_accountElements = new List<AccountElement>();

            Transform con = transform.Find("Container");

            // Slots must be named Monster_1 to Monster_n, where n is the Container's child count.
            // Any other child name makes Find return null and the GetComponent call fails.
            for (int i=1; i<=con.childCount; i++)
            {
				_accountElements.Add(con.Find("Monster_" + i).GetComponent<AccountElement>());
            }

			return _accountElements;
		}
	}

    private GameObject alertWindow
    {
        get { return _alertWindow ?? (_alertWindow = transform.Find("AlertWindow").gameObject); }
    }
    
    private GameObject alertOk
    {
        get { return _alertOk ?? (_alertOk = transform.Find("AlertWindow/OkButton").gameObject); }
    }
    
    private GameObject alertBack
    {
        get { return _alertBack ?? (_alertBack = transform.Find("AlertWindow/BackButton").gameObject); }
    }

    private GameObject alertClose
    {
        get { return _alertClose ?? (_alertClose = transform.Find("AlertWindow/CloseButton").gameObject); }
    }

    public static void ShowAccountChoose(List<AccountChooseData> previews, OnAccountChooseDelegate callback)
    {
		instance.ShowAccountChoose(callback, previews);
    }

    private void ShowAccountChoose(OnAccountChooseDelegate callback, List<AccountChooseData> previews)
    {
        alertWindow.SetActive(false);
        // A null callback is swapped for a no-op so the confirm handler can always invoke
        // _callback.
        if (callback == null)
            callback = delegate { };

		_callback = callback;

        int lastUsedAccountIndex = -1;
        DateTime latestTime = DateTime.MinValue;
        bottomLabel.text = previews.Find(x => x.type == AccountElement.AccountType.Facebook) == null
                                ? Localization.Localize("#choose_account_tip_no_fb")
                                : Localization.Localize("#choose_account_tip");
		// An account's last use is the latest of six timestamps in its save attributes. The
		// comparison is strict, so a tie keeps the earlier index. If every time equals
		// DateTime.MinValue, the index stays -1 and no slot is marked.
		for (int i=0; i<previews.Count && i < accountElements.Count; i++)
        {
            // find last used account
            DateTime currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastLevelStart;
            if (previews[i].preview.userSaveData.attributes.lastTimeEnergyRestored > currentAccountLastUsedTime)
                currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastTimeEnergyRestored;
            if (previews[i].preview.userSaveData.attributes.lastTimeRageRestored > currentAccountLastUsedTime)
                currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastTimeRageRestored;
            if (previews[i].preview.userSaveData.attributes.lastTimeRageUsed > currentAccountLastUsedTime)
                currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastTimeRageUsed;
            if (previews[i].preview.userSaveData.attributes.lastQuestUpdateDay > currentAccountLastUsedTime)
                currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastQuestUpdateDay;
            if (previews[i].preview.userSaveData.attributes.lastBackPackCheckTime > currentAccountLastUsedTime)
                currentAccountLastUsedTime = previews[i].preview.userSaveData.attributes.lastBackPackCheckTime;
            if (latestTime < currentAccountLastUsedTime)
            {
                latestTime = currentAccountLastUsedTime;
                lastUsedAccountIndex = i;
            }
        }

        // Previews beyond the number of slots are ignored.
        for (int i = 0; i < previews.Count && i < accountElements.Count; i++)
        {
			accountElements[i].gameObject.SetActive(true);
            accountElements[i].InitProfile(previews[i], i == lastUsedAccountIndex);
		}

        for (int i = previews.Count; i < accountElements.Count; i++)
        {
			accountElements[i].gameObject.SetActive(false);
		}

        Transform con = transform.Find("Container");
        // Each unused slot shifts the container right by 132.5 to keep the filled slots centred,
        // e.g. 4 slots with 2 previews gives x = 265.
        int emptyCellsNumber = accountElements.Count - previews.Count;
        con.transform.localPosition = new Vector3(emptyCellsNumber * 132.5f, con.transform.localPosition.y,
                                                  con.transform.localPosition.z);
		
		gameObject.SetActive(true);
    }

	public void AccountChosen(AccountChooseData chooseData)
	{
        // The handlers capture this chooseData, so confirming reports the account whose selection
        // opened the alert.
        ButtonEventListener.AddFunctionToButton(alertOk,
            () =>
            {
                alertWindow.SetActive(false);
                gameObject.SetActive(false);
                // Both windows are hidden before the callback runs.
                _callback(chooseData.preview.deviceId, chooseData.preview.userSaveData);
            });
        
        ButtonEventListener.AddFunctionToButton(alertBack,
            () => alertWindow.SetActive(false));

        ButtonEventListener.AddFunctionToButton(alertClose,
            () => alertWindow.SetActive(false));


        alertWindow.SetActive(true);
    }

    public void HideOnStart()
    {
        gameObject.SetActive(false);
    }
}

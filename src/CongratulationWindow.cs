/*
 * One reusable popup shows several kinds of congratulation: a bank item, a bundle, a ticket bought
 * or upgraded, a guild donation, or a custom title, image and text. Each public static Show method
 * fills the labels through its private Set method, shows the window, then stores the static onHide
 * callback. Calls that pass no callback store null, which drops any earlier one. Each Set method
 * turns on only one of three visuals: the image sprite, the ticket container or the building
 * sprite. Clicking the frame or the complete button hides the window and then runs onHide.
 */
using Holoville.HOTween;
using UnityEngine;
public class CongratulationWindow : WindowScriptCore<CongratulationWindow> {
    /// <summary>
    /// Static, so it holds only one callback for all openings; each Show call overwrites it.
    /// </summary>
    public static  Common.VoidDelegate onHide = null;

    private UILabel _SecondDescr_TF;
    private UILabel SecondDescr_TF
    {
        get
        {
            if (_SecondDescr_TF == null)
            {
                _SecondDescr_TF = transform.Find("SecondDescr_TF").GetComponent<UILabel>();
            }
            return _SecondDescr_TF;
        }
    }

    private UILabel _Titel_TF;
    private UILabel Titel_TF
    {
        get
        {
            if (_Titel_TF == null)
            {
                _Titel_TF = transform.Find("Title/Titel_TF").GetComponent<UILabel>();
            }
            return _Titel_TF;
        }
    }

    private UILabel _FirstDescr_TF;
    private UILabel FirstDescr_TF
    {
        get
        {
            if (_FirstDescr_TF == null)
            {
                _FirstDescr_TF = transform.Find("FirstDescr_TF").GetComponent<UILabel>();
            }
            return _FirstDescr_TF;
        }
    }

    private UISprite _Building_Sprite;
    private UISprite Building_Sprite
    {
        get
        {
            if (_Building_Sprite == null)
            {
                _Building_Sprite = transform.Find("Building_Sprite").GetComponent<UISprite>();
            }
            return _Building_Sprite;
        }
    }
    /// <summary>
    /// Assigned in the inspector, not looked up by path like the other elements.
    /// </summary>
    public GameObject ticketContainer;
    public UISprite ticketSprite;
    public UISprite imageSprite;
    private GameObject _clickPlace;
    private GameObject clickPlace {
        get {
            if(_clickPlace == null) {
                _clickPlace = transform.Find("frame").gameObject;
            }
            return _clickPlace;
        }
    }

    private GameObject _CompleteButton;
    private GameObject CompleteButton
    {
        get
        {
            if (_CompleteButton == null)
            {
                _CompleteButton = transform.Find("CompleteButton").gameObject;
            }
            return _CompleteButton;
        }
    }

    /// <summary>
    /// Set by SetGuildCompleted before SetStringOfPaying reads it to build the donation text.
    /// </summary>
    public static int gemsPayed;
    
    public static void ShowBankItemBought (BankItemData data) {
        WindowScriptCore<CongratulationWindow>.instance.SetBankItemBought(data);
        WindowManager.ShowWindow(CongratulationWindow.NAME);
        CongratulationWindow.onHide = null;
    }
    public static void ShowTicketBought(BankItemData data, bool bought) {
        WindowScriptCore<CongratulationWindow>.instance.SetTicketBought(data, bought);
        WindowManager.ShowWindow(CongratulationWindow.NAME);
        CongratulationWindow.onHide = null;
    }
	public static void ShowCongratsWindow(string title, string subtitle, string subsubtitle, string image, Common.VoidDelegate onEnd)
    {
		WindowScriptCore<CongratulationWindow>.instance.SetCongratsWindow(title, subtitle, subsubtitle, image);
		WindowManager.ShowWindow(CongratulationWindow.NAME);
		// The callback is stored after ShowWindow, so it replaces any callback left from an
		// earlier opening.
		CongratulationWindow.onHide = onEnd;
	}
    public static void SetGuildCompleted(int gems_payed, Common.VoidDelegate onEnd) {
        gemsPayed = gems_payed;
        WindowScriptCore<CongratulationWindow>.instance.SetStringOfPaying();
        WindowManager.ShowWindow(CongratulationWindow.NAME);
        CongratulationWindow.onHide = onEnd;
    }
    private void SetCongratsWindow(string title, string subtitle, string subsubtitle, string image) {
		imageSprite.enabled = true;
		ticketContainer.SetActive(false);
        Building_Sprite.enabled = false;
        imageSprite.spriteName = image;
		imageSprite.MakePixelPerfect();
		// Scales the image so its larger side is 220 after MakePixelPerfect sets its native size.
		// A 110×55 sprite gives s = 2 and becomes 220×110. Mathf.Max returns a float, so the
		// division is not rounded to an integer.
		float s = 220/Mathf.Max(imageSprite.transform.localScale.x, imageSprite.transform.localScale.y);
		imageSprite.transform.localScale *= s;
        
        FirstDescr_TF.text = subsubtitle;
        SecondDescr_TF.text = subtitle;
        Titel_TF.text = title;
    }
	private void SetTicketBought (BankItemData data, bool bought) {
		imageSprite.enabled = false;
		ticketContainer.SetActive(true);
        Building_Sprite.enabled = false;
        ticketSprite.spriteName = data.GetImageSprite();
        FirstDescr_TF.text = Localization.instance.Get(bought ? "#ticket_bought_congrats_subdescr" : "#ticket_upgraded_congrats_subdescr");
        // The bought flag chooses between the bought and upgraded text keys for all three labels;
        // %name% is replaced with the item's name.
        SecondDescr_TF.text = Localization.instance.Get(bought ? "#ticket_bought_congrats_descr" : "#ticket_upgraded_congrats_descr").Replace("%name%", data.GetName() + string.Empty);
        Titel_TF.text = Localization.instance.Get(bought ? "#ticket_bought_congrats_title" : "#ticket_upgraded_congrats_title");
    }
    private void SetStringOfPaying() {
        imageSprite.enabled = false;
    	ticketContainer.SetActive(false);
        Building_Sprite.enabled = true;
        // The subtitle key comes from GuildDonateTab based on the amount paid and the player's
        // current gems.
        string key = GuildDonateTab.GetGuildDonateSubdescr(gemsPayed, UserDataStorage.Gems);
        FirstDescr_TF.text = Localization.instance.Get(key);
        // Rewards are the gems paid times fixed rates. With a rate of 3, paying 10 gems gives 30
        // influence; contribution is worked out the same way.
        int influenceRecieved = gemsPayed * Constants.guild_influence_donate_rate;
        int contributionRecieved = gemsPayed * Constants.guild_contribution_donate_rate;
        SecondDescr_TF.text = Localization.instance.Get("#guild_congratulation_window_pay").Replace("%val%", gemsPayed + string.Empty).Replace("%inf%", influenceRecieved.ToString()).Replace("%cont%", contributionRecieved.ToString());
        Titel_TF.text = Localization.instance.Get("#guild_congratulation_window_title");
    }
    private void SetBundleDataBought(BundleData data)
    {
    	// Shows the building sprite and fixed bundle texts; the BundleData passed in is not read.
    	imageSprite.enabled = false;
		ticketContainer.SetActive(false);
        Building_Sprite.enabled = true;
        
        FirstDescr_TF.text = Localization.instance.Get("#congratulation_window_bundle_descr1");
        SecondDescr_TF.text = Localization.instance.Get("#congratulation_window_bundle_descr2");
        Titel_TF.text = Localization.instance.Get("#congratulation_window_bundle_title");
    }
    public static void ShowBundleDataBought(BundleData data)
    {
        WindowScriptCore<CongratulationWindow>.instance.SetBundleDataBought(data);
        WindowManager.ShowWindow(CongratulationWindow.NAME);
        CongratulationWindow.onHide = null;
    }
    private void SetBankItemBought(BankItemData data) {
    	imageSprite.enabled = false;
		ticketContainer.SetActive(false);
        Building_Sprite.enabled = true;
        
        FirstDescr_TF.text = Localization.instance.Get("#congratulation_window_bank_item_descr1");
        SecondDescr_TF.text = Localization.instance.Get("#congratulation_window_bank_item_descr2");
        Titel_TF.text = Localization.instance.Get("#congratulation_window_bank_item_title");
    }
    private void Start()
    {
        // Both the frame and the complete button close the window through the same handler.
        ButtonEventListener.AddFunctionToButton(clickPlace, onApplyClick);
        ButtonEventListener.AddFunctionToButton(CompleteButton, onApplyClick);
    }
    
    void onApplyClick() {
        // The window is hidden before onHide runs, so the callback can open another window. onHide
        // is not cleared here.
        WindowManager.HideWindow(CongratulationWindow.NAME, true);
        if (onHide != null)
        {
            onHide();
        }
    }
}

/*
 * Fills a purchase summary for one shop lot, either a bundle or a bank item, then shows the
 * window. It also manages the Tab order across four card fields. showPaymentWindow stores the
 * lot's inapp name in the static scu, and both the close and OK buttons later pass scu to
 * BankManager.OnItemFailedBought. Show resets the OK button and clears every Tab link. The
 * input-changed handlers then link the fields in the order name → number → date → secure code as
 * each one is edited.
 */
using UnityEngine;
using System;
using Random=UnityEngine.Random;

public class PaymentWindow : WindowScriptCore<PaymentWindow>
{
	/// <summary>
	/// Backing fields for the lazy properties below. Each is filled on first access by a child
	/// lookup under this window's transform, then reused.
	/// </summary>
	private GameObject _CloseButton;
	
	private UIImageButton _OkButton;
	private UILabel _sendButton_Label;
	
	//input
	private UILabel _Name_text_TF;
	private UILabel _Number_text_TF;
	private UILabel _ExpireDate_TF;
	private UIInput _SecurCode_text_TF;
	
	private UIInput _Name_input_tf;
	private UIInput _Number_input_tf;
	private UIInput _Expire_input_tf;
	private UIInput _SecurCode_input_tf;
	
	//top
	private UILabel _Name_TF;
	private UILabel _Descr_TF;
	private UILabel _Cost_TF;
	private UISprite _item_sprite;
	private UISprite _monster_sprite;
	
	/// <summary>
	/// Holds the inapp name from the last showPaymentWindow call and is overwritten on each call.
	/// It is static so the instance button handlers can report it.
	/// </summary>
	public static string scu;
	/// <summary>
	/// If no child named CloseButton exists, Find returns null and reading .gameObject throws.
	/// </summary>
	GameObject CloseButton {
		get {
			if (_CloseButton == null) {
				_CloseButton = transform.Find("CloseButton").gameObject;			
			}
			
			return _CloseButton;
		}
	}
	UIImageButton OkButton {
		get {
			if (_OkButton == null) {
				_OkButton = transform.Find("OkButton").GetComponent<UIImageButton>();			
			}
			
			return _OkButton;
		}
	}
	UILabel sendButton_Label {
		get {
			if (_sendButton_Label == null) {
				// Searches under OkButton, so this first forces the OkButton lookup.
				_sendButton_Label = OkButton.transform.Find("Ok_Label").GetComponent<UILabel>();			
			}
			
			return _sendButton_Label;
		}
	}
	UILabel Name_text_TF {
		get {
			if (_Name_text_TF == null) {
				_Name_text_TF = transform.Find("Center/NAME/Name_text_TF").GetComponent<UILabel>();			
			}
			
			return _Name_text_TF;
		}
	}
	UILabel Number_text_TF {
		get {
			if (_Number_text_TF == null) {
				_Number_text_TF = transform.Find("Center/NUMBER/Number_text_TF").GetComponent<UILabel>();			
			}
			
			return _Number_text_TF;
		}
	}
	UILabel ExpireDate_TF {
		get {
			if (_ExpireDate_TF == null) {
				_ExpireDate_TF = transform.Find("Center/DATE/Date_TF").GetComponent<UILabel>();			
			}
			
			return _ExpireDate_TF;
		}
	}
	UIInput SecurCode_text_TF {
		get {
			if (_SecurCode_text_TF == null) {
				_SecurCode_text_TF = transform.Find("Center/SECURE/SecurCode_text_TF").GetComponent<UIInput>();			
			}
			
			return _SecurCode_text_TF;
		}
	}
	
	//input
	UIInput Name_input_tf {
		get {
			// These input properties target the same children as the label properties above, so
			// each field's label and UIInput share one game object.
			if (_Name_input_tf == null) {
				_Name_input_tf = transform.Find("Center/NAME/Name_text_TF").GetComponent<UIInput>();			
			}
			
			return _Name_input_tf;
		}
	}
	UIInput Number_input_tf {
		get {
			if (_Number_input_tf == null) {
				_Number_input_tf = transform.Find("Center/NUMBER/Number_text_TF").GetComponent<UIInput>();			
			}
			
			return _Number_input_tf;
		}
	}
	UIInput Expire_input_tf {
		get {
			if (_Expire_input_tf == null) {
				_Expire_input_tf = transform.Find("Center/DATE/Date_TF").GetComponent<UIInput>();			
			}
			
			return _Expire_input_tf;
		}
	}
	UIInput SecurCode_input_tf {
		get {
			if (_SecurCode_input_tf == null) {
				_SecurCode_input_tf = transform.Find("Center/SECURE/SecurCode_text_TF").GetComponent<UIInput>();			
			}
			
			return _SecurCode_input_tf;
		}
	}
	
	//top
	UILabel Name_TF {
		get {
			if (_Name_TF == null) {
				_Name_TF = transform.Find("Top/Name_TF").GetComponent<UILabel>();			
			}
			
			return _Name_TF;
		}
	}
	UILabel Descr_TF {
		get {
			if (_Descr_TF == null) {
				_Descr_TF = transform.Find("Top/Descr_TF").GetComponent<UILabel>();			
			}
			
			return _Descr_TF;
		}
	}
	UILabel Cost_TF {
		get {
			if (_Cost_TF == null) {
				_Cost_TF = transform.Find("Top/Cost_TF").GetComponent<UILabel>();			
			}
			
			return _Cost_TF;
		}
	}
	UISprite item_sprite {
		get {
			if (_item_sprite == null) {
				_item_sprite = transform.Find("Top/item").GetComponent<UISprite>();			
			}
			
			return _item_sprite;
		}
	}
	UISprite monster_sprite {
		get {
			if (_monster_sprite == null) {
				_monster_sprite = transform.Find("Top/monster").GetComponent<UISprite>();			
			}
			
			return _monster_sprite;
		}
	}
	
	
	private void Start() {
		// The property getters run here, so the child lookups for both buttons happen when the
		// window starts.
		ButtonEventListener.AddFunctionToButton(CloseButton, onCloseButtonClick);
		ButtonEventListener.AddFunctionToButton(OkButton.gameObject, onOkButtonClick);
	}
	
	public static void showPaymentWindow(string inapName, int lotId, bool isBundle)
	{
		// scu is stored before the lot lookup, so a later close still reports this name even if no
		// lot is found.
		scu = inapName;
		
		if (isBundle) {
			BundleData selectedBundle = BundleDataHelper.GetBundleDataById(lotId);
			// If the lot is not found, the top labels and sprites keep their values from the
			// previous call, yet the window is still shown.
			if (selectedBundle != null) {
				instance.Cost_TF.text = selectedBundle.price + "$";
				instance.Name_TF.text = Localization.instance.Get("#bundle_title_"+selectedBundle.id);
				instance.Descr_TF.text = Localization.instance.Get("#payment_bundle_descr");
				instance.item_sprite.gameObject.SetActive(false);
				instance.monster_sprite.gameObject.SetActive(true);
				
				int user_id = 0;
				// TryParse leaves user_id at 0 when parsing fails. For example, "0" or a
				// non-numeric entry skips the sprite change, and the monster sprite keeps its old
				// name.
				int.TryParse(selectedBundle.rewardIcons[0], out user_id);
				Debug.Log("user id"+ user_id);
				if (user_id > 0) {
					instance.monster_sprite.spriteName = selectedBundle.iconSprite;
					instance.monster_sprite.MakePixelPerfect();
				}
			}
		} else {
			BankItemData bid = BankDataHelper.GetBankItemById(lotId);
			
			if (bid != null) {
				// Switches to the item sprite, the reverse of the bundle branch.
				instance.item_sprite.gameObject.SetActive(true);
				instance.monster_sprite.gameObject.SetActive(false);
				instance.monster_sprite.gameObject.SetActive(false);
				instance.Cost_TF.text = bid.price + "$";
				instance.Name_TF.text = Localization.instance.Get("#"+inapName+"_name");
				// days ≤ 1 selects the bank-lot text, and anything larger selects the premium
				// text. For example, count 500 with days 1 gives the bank-lot string with %val%
				// replaced by "500".
				string desc = bid.days <=1 ? Localization.instance.Get("#payment_bank_lot_descr").Replace("%val%", bid.count +string.Empty) : Localization.instance.Get("#payment_premium_descr").Replace("%val%", bid.count+string.Empty);
				instance.Descr_TF.text = desc;
				instance.item_sprite.spriteName = bid.GetImageSprite();
				instance.item_sprite.MakePixelPerfect();
			}
		}

		WindowManager.ShowWindow(NAME);
	}
	
	private void onCloseButtonClick() {
		// The OK handler below does the same hide-and-report.
		WindowManager.HideWindow(NAME);
		BankManager.OnItemFailedBought(scu);
	}
	
	private void onOkButtonClick() {
		WindowManager.HideWindow(NAME);
		BankManager.OnItemFailedBought(scu);
	}
	
	private void SetSendButtonEnabled(bool _enable)
	{
		// Keeps the button's sprite style and its isEnabled flag in step.
		MyUtil.SetUIButtonSprite(
			_enable ? UIButtonType.Green : UIButtonType.Inactive, 
			OkButton, 
			sendButton_Label);
		OkButton.isEnabled = _enable;
	}
	
	public override void Show()
	{
		SetSendButtonEnabled(true);
		// Clears every Tab link, so the chain is rebuilt only as fields are edited in this
		// showing.
		Number_input_tf.selectOnTab = null;
		Name_input_tf.selectOnTab = null;
		Expire_input_tf.selectOnTab = null;
		SecurCode_input_tf.selectOnTab = null;
		
		
		// base.Show runs last, after the button and links are reset.
		base.Show();
	}
	
	
	void OnInputNameChanged()
	{
		// The null check makes repeated change events do nothing once the link is set. Clearing
		// the next field's link means only the field just edited points forward.
		if(Name_input_tf.selectOnTab == null)
		{
			Number_input_tf.selectOnTab = null;
			Name_input_tf.selectOnTab = Number_input_tf.gameObject;
		}
	}
	
	void OnSubmitName()
	{
		// Submitting drops this field's forward link until it is edited again.
		Name_input_tf.selectOnTab = null;
	}
	
	
	void OnInputNumberChanged()
	{
		if(Number_input_tf.selectOnTab == null)
		{
			// Clears both neighbours' links before pointing number to date.
			Expire_input_tf.selectOnTab = null;
			Name_input_tf.selectOnTab = null;
			Number_input_tf.selectOnTab = Expire_input_tf.gameObject;
		}
	}
	
	void OnSubmitNumber()
	{
		Number_input_tf.selectOnTab = null;
	}
	
	void OnSubmitDate()
	{
		Expire_input_tf.selectOnTab = null;
	}
	
	void OnInputDateChanged()
	{
		if(Expire_input_tf.selectOnTab == null)
		{
			// Points date to the secure code field, which is last in the chain.
			SecurCode_input_tf.selectOnTab = null;
			Number_input_tf.selectOnTab = null;
			Expire_input_tf.selectOnTab = SecurCode_input_tf.gameObject;
		}
	}
	
	/// <summary>
	/// The secure code field sets no link, so nothing follows it in the Tab chain.
	/// </summary>
	void OnSubmitSecurDate()
	{
	}
	
	void OnInputSecurDateChanged()
	{
	}
	
}

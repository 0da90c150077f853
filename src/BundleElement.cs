/*
 * Fills a bundle offer panel from BundleData and handles its close, buy and receive buttons. Init
 * wires the button handlers, sets the price, title, timer and sale ribbon labels, and builds the
 * reward grid through CreateGridElement and BundleGrid. OnBuyClicked routes by payment type to an
 * immediate Purchase, a store in-app purchase, the bank window or a not-enough-money window.
 * Purchase plays the post-buy animation and reveals the receive button, whose click closes the
 * window. The static canBuy flag is shared by every instance and is cleared on the first buy
 * click; this class never sets it back to true.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using UnityEngine;

public class BundleElement : MonoBehaviour {
	/// <summary>
	/// Largest allowed size of a grid picture after pixel-perfect sizing; larger pictures are
	/// scaled down to fit.
	/// </summary>
	private const float MAX_GRID_ELEMENT_PICTURE_SCALE = 120.0f; 

	public GameObject closeButton;
	public GameObject buyButton;
	public UILabel buyButtonLabel;
	public UILabel buyForbiddenLabel;
	public GameObject prevPricesContainer;
	public UILabel prevPriceLabel;
	public UILabel priceLabel;
	public BundleGrid grid;
	public UILabel title;
	public UILabel subtitle;
	public UILabel timer;
	public Transform flyInOnBuy;
	public UISprite fade;
	public GameObject recieveButton;
	public UILabel recieveButtonLabel;
	public UILabel recieveTitle;
	public GameObject lentaContainer;
	public UILabel lentaLabel;

	/// <summary>
	/// Objects hidden when Purchase runs.
	/// </summary>
	public List<GameObject> disableOnBuy = new List<GameObject>( );

	/// <summary>
	/// One buy guard shared across all bundle panels.
	/// </summary>
	public static bool canBuy = true;
	
	private BundleData _data;
	
	private static GameObject _gridElementPrefab;
	
	/// <summary>
	/// Loaded from Resources on first use and cached for all instances.
	/// </summary>
	private static GameObject gridElementPrefab {
		get {
			return _gridElementPrefab ?? (_gridElementPrefab = Resources.Load<GameObject>("Prefabs/BundlePrefabs/BundleGridElement"));
		}
	}

	public void Init(BundleData data) {
		
		_data = data;
		
		if (closeButton != null) {
			// Removing before adding keeps repeated Init calls from stacking handlers on the same
			// button.
			ButtonEventListener.RemoveFunctionFromButton(closeButton);
			ButtonEventListener.AddFunctionToButton(closeButton, new Common.VoidDelegate(OnCloseClicked));
		}
		
		if (buyButton != null) {
			ButtonEventListener.RemoveFunctionFromButton(buyButton);
			ButtonEventListener.AddFunctionToButton(buyButton, new Common.VoidDelegate(OnBuyClicked));
			if (buyForbiddenLabel != null) {
				buyForbiddenLabel.enabled = false;
			}

			// An unavailable bundle hides the buy button and, if the label exists, shows a
			// not-available-yet message instead.
			buyButton.SetActive(data.isAvailable());

			if (!data.isAvailable() && buyForbiddenLabel != null) {
				buyForbiddenLabel.enabled = true;
				buyForbiddenLabel.text = Localization.instance.Get("#bundle_not_available_yet");
			}
		}
		
		String buyButtonString = _data.GetBuyButtonLabel();
		
		if (buyButtonLabel != null) {
			buyButtonLabel.text = buyButtonString;			
		}
		
		if (prevPricesContainer != null && prevPriceLabel != null && priceLabel != null) {
			String prevBuyButtonString = _data.GetBuyButtonPrevLabel();

			// A non-empty previous price switches to the two-price layout: the old and new prices
			// show in the container and the plain button label is hidden.
			if (prevBuyButtonString != string.Empty) {
				prevPricesContainer.SetActive(true);
				buyButtonLabel.enabled = false;
				prevPriceLabel.text = prevBuyButtonString;
				priceLabel.text = buyButtonString;
			}
		}

		// An unavailable bundle shows no price, even when a previous price was set above.
		if ( !data.isAvailable() ) {
			if ( prevPricesContainer != null ) {
				prevPricesContainer.SetActive( false );
				buyButtonLabel.enabled = false;
			}
			if ( buyButtonLabel != null ) {
				buyButtonLabel.enabled = false;
			}
		}
		
		if (title != null) {
			title.text = _data.GetTitle();
		}
		
		if (subtitle != null) {
			subtitle.text = _data.GetSubtitle();
		}
		
		if (timer != null) {
			timer.text = _data.GetFormattedLongTimeString();
		}
		
		if (grid != null) {
			grid.ClearGrid();
			// Walks only as many entries as there are both icons and atlases. Icon i is paired
			// with reward i when a reward exists at that index; otherwise the count stays empty.
			for (int i = 0; i < _data.rewardIcons.Count && i < _data.rewardIconAtlases.Count; i++) {
				String count = string.Empty;
				if (_data.rewards.Count > i) {
					count = _data.rewards[i].quantity + String.Empty;
					if (_data.rewards[i].Type == LevelReward.RewardType.GEMS) {
						// Gem counts include the VIP bank multiplier, truncated: 100 gems with a
						// multiplier of 1.5 shows 150, and 10 gems with 1.25 shows 12.
						count =  (int)(_data.rewards[i].quantity * VipDataHelper.GetBankMultiplier()) + String.Empty;
					}
					if (_data.rewards[i].Type == LevelReward.RewardType.MONSTER) {
						// For a monster reward, the count is how many monster rewards share its
						// item_reward_id, so two identical monster entries each show 2.
						count =  _data.rewards.FindAll(x => x.Type == LevelReward.RewardType.MONSTER && x.item_reward_id == _data.rewards[i].item_reward_id).Count + String.Empty;
					}
				}
				
				grid.AddComponent(
					CreateGridElement(_data.rewardIcons[i], _data.rewardIconAtlases[i], _data.id + "_" + i, count)
					);
			}
		}
		
		if (fade != null) {
			fade.gameObject.SetActive(false);
		}
		
		if (recieveButton != null) {
			ButtonEventListener.RemoveFunctionFromButton(recieveButton);
			ButtonEventListener.AddFunctionToButton(recieveButton, new Common.VoidDelegate(OnRecieveClicked));
			// The receive button stays hidden until the purchase fly-in animation finishes.
			recieveButton.SetActive(false);
		}
		
		if (recieveButtonLabel != null) {
			recieveButtonLabel.text = Localization.instance.Get("#bundle_get_button_" + _data.id);
		}
		
		if (recieveTitle != null) {
			recieveTitle.text = Localization.instance.Get("#bundle_get_title_" + _data.id);
			recieveTitle.enabled = false;
		}
		
		if (lentaContainer != null) {
			lentaContainer.SetActive(_data.GetSaleAmmountLabel() != string.Empty);
			if (lentaLabel != null) {
				lentaLabel.text = _data.GetSaleAmmountLabel();
			}
		}
	}

	/// <summary>
	/// Refreshes the countdown text every frame.
	/// </summary>
	void Update() {
		if (timer != null) {
			timer.text = _data.GetFormattedLongTimeString();
		}
	}

	public bool CheckSku(String sku) {
		// Compares against priceInapp, the same identifier OnBuyClicked passes to Unibiller for
		// bank-type bundles.
		if (sku == _data.priceInapp) {
			return true;
		}
		return false;
	}
	
	private void CloseWindow() {
		// Runs after the window-change fade. It refreshes the action and backpack windows if they
		// are shown, hides the bundle window, then refreshes the top panel action.
		Common.VoidDelegate callback = delegate() {
			
			if ( WindowScriptCore<ActionWindow>.IsInstantiatedAndShown( ) ) {
				ActionWindow.RecountActions( );
			}
			
			if (WindowScriptCore<BackPackWindow>.IsInstantiatedAndShown())
			{
				WindowScriptCore<BackPackWindow>.instance.ShowCurFilter(true);
			}
			
			WindowScriptCore<BundleWindow>.instance.HideWindow( );
			TopPanel.instance.InitAction( );
		};
		
		WindowManager.instance.TweenWindowChangeFadeWithDelegate(callback);
	}
	
	private void OnCloseClicked() {
		
		// A bundle flagged to be destroyed on close asks for confirmation first. Confirming marks
		// its save data as destroyed and saves user data; cancelling only closes the dialog.
		if (_data.destroyAfterClose) {
			Common.VoidDelegate destroyCallback = delegate() {
				
				WindowManager.HideWindow(WindowScriptCore<DialogWindow>.NAME);

				WindowScriptCore<BundleWindow>.instance.HideWindow( );
				
				UserDataBankModule.GetBundleSaveDataById(_data.id).wasDestroyed = true;
				UserDataStorage.SaveCurrentUserData();

			};
			
			Common.VoidDelegate cancelCallback = delegate() {
				
				WindowManager.HideWindow(WindowScriptCore<DialogWindow>.NAME);

				
			};
			
			DialogWindow.ShowDialogWindow(DialogWindow.DialogType.DestroyBundle, destroyCallback, cancelCallback);
		} else {
			CloseWindow();
		}
	}
	
	private void OnRecieveClicked() {
		CloseWindow();
	}
	
	private void OnBuyClicked() {
		if (!canBuy) {
			return;
		}

		// Set before routing, so a second click is ignored even on paths that don't buy, such as
		// the not-enough-money window.
		canBuy = false;
		if (_data.priceType == BundleData.BundlePaymentType.FirstBuy) {
			// A FirstBuy bundle is granted only after its save data records an earlier purchase;
			// otherwise the player is sent to the bank window.
			if (UserDataBankModule.GetBundleSaveDataById(_data.id).wasBougntSomething == true) {
				Purchase();
			} else {
				ChangeWindowHandler.SwitchToWindow(ChangeWindowHandler.MoveToWindow.Bank);
			}
		} else if (_data.priceType == BundleData.BundlePaymentType.Bank) {
			Initializer.SetStartQuitProcedureOnAppPause(false);
			// Purchase is not called on this path; it only starts the store purchase.
			Unibiller.initiatePurchase(_data.priceInapp);
		} else if (_data.priceType == BundleData.BundlePaymentType.Gems) {
			if (UserDataStorage.Gems >= _data.price) {
				Purchase();
			} else {
				// Passes the missing amount: a price of 500 with 320 gems shows a shortfall of
				// 180.
				NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int) (_data.price - UserDataStorage.Gems));
			}
		} else if (_data.priceType == BundleData.BundlePaymentType.Gold) {
			if (UserDataStorage.Gold >= _data.price) {
				Purchase();
			} else {
				NoMoneyWindow.ShowNoMoneyWindow(ResourceType.COINS, (int) (_data.price - UserDataStorage.Gold));
			}
		} else {
			// Any other payment type is granted without a check.
			Purchase();
		}
	}

	public void Purchase() {
		// Public, and called from OnBuyClicked; the purchase is applied through BundleData before
		// any animation starts.
		_data.Purchase();

		if (flyInOnBuy != null) {
			// Moves the fly-in object to y -100 and grows it by 20% over 1.3 s. The receive button
			// appears only when this finishes, so if flyInOnBuy is unset, this method never shows
			// it.
			HOTween.To(flyInOnBuy, 1.3f, new TweenParms()
				.Prop("localPosition", new Vector3(0.0f, -100, flyInOnBuy.localPosition.z))
				.Prop("localScale", flyInOnBuy.localScale * 1.2f)
				.OnComplete(delegate() {
					if (recieveButton != null) {
						recieveButton.SetActive(true);
					}
				}));
		}
		
		if (fade != null) {
			fade.alpha = 0.0f;
			fade.gameObject.SetActive(true);
			// Fades the backdrop from transparent to 0.75 alpha.
			HOTween.To(fade, 1.1f, new TweenParms().Prop("alpha", 0.75f));
		}
		
		if (recieveTitle != null) {
			recieveTitle.alpha = 0.0f;
			recieveTitle.enabled = true;
			HOTween.To(recieveTitle, 1.1f, new TweenParms().Prop("alpha", 1));
		}

		foreach (var go in disableOnBuy) {
			if (go != null) {
				go.SetActive(false);
			}
		}

		// The buy button is hidden after purchase in every case.
		buyButton.SetActive(false);
	}
	
	/// <summary>
	/// Builds one reward cell, and the atlas string picks the display. "monster" shows a live
	/// Monster built from the id in sprite. "monster_N" and "interface_N" load a sprite atlas by
	/// number. Any other value hides the picture.
	/// </summary>
	private Transform CreateGridElement(String sprite, String atlas, String labelPrefix, String count) {
		GameObject newElement = Instantiate(gridElementPrefab) as GameObject;
		BundleGridElement gridElement = newElement.GetComponent<BundleGridElement>();
		UISprite image = gridElement.image;
		UILabel label = gridElement.label;
		UILabel countLabel = gridElement.countLabel;
		Monster monster = gridElement.monster;
		
		monster.gameObject.SetActive(false);
		UIAtlas newAtlas = null;
		gridElement.inborn.enabled = false;
		gridElement.monsterGrade.enabled = false;
		
		if (atlas == "monster") {
			monster.gameObject.SetActive(true);
			// Here sprite holds a numeric monster id; Int32.Parse throws on anything else.
			MonsterData monsterData = MonsterDataHelper.GetMonsterDataById(Int32.Parse(sprite), true);
			// The displayed monster gets a full mega-evolve inborn modifier applied to its data
			// before it is shown.
			InbornModifierObscured inborn = monsterData.CreateFullMegaEvolveInbornModifier(false, true, false);
			monsterData.ApplyInbornModifiers(inborn, false, false, false);
			monster.Data = monsterData;
			gridElement.inborn.enabled = monsterData.HasInbornModifier;
			gridElement.monsterGrade.enabled = true;
			gridElement.monsterGrade.text = "[grade_" + (int)monsterData.grade + "]";
			if (monsterData.HasInbornModifier) {
				gridElement.inborn.spriteName = InbornModifierObscured.GetSpriteByType(monsterData.inbornModificator.modifierType);
			}
		} else if (atlas.StartsWith("monster")) {
			// The number after the first underscore selects the atlas. "monster_3" loads small
			// monster atlas 3, while "interface_3" loads interface atlas index 2.
			int atlasNumber = Int32.Parse(atlas.Split('_')[1]);
			newAtlas = AtlasHandler.GetSmallMonsterAtlas(atlasNumber);
		} else if (atlas.StartsWith("interface")) {
			int atlasNumber = Int32.Parse(atlas.Split('_')[1]);
			newAtlas = AtlasHandler.GetInterfaceAtlas(atlasNumber - 1);
		}
		
		if (newAtlas != null) {
			image.atlas = newAtlas;
			image.spriteName = sprite;
			image.MakePixelPerfect();
			
			// Scales by the larger side: a 240 by 180 sprite gives a scale of 2 and is halved to
			// 120 by 90. Sprites already within 120 are left as they are.
			float scale = Mathf.Max(image.transform.localScale.x, image.transform.localScale.y) / MAX_GRID_ELEMENT_PICTURE_SCALE;
			if (scale > 1.0f) {
				image.transform.localScale /= scale;
			}
			
		} else {
			image.enabled = false;	
		}
		
		countLabel.text = count;
		
		// labelPrefix is the bundle id plus the reward index, so bundle id X at index 1 looks up
		// "#bundle_element_X_1".
		label.text = Localization.instance.Get("#bundle_element_" + labelPrefix);
		
		return newElement.transform;
	}
}

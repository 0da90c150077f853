/*
 * Shows a confirmation window for buying a location unlock with gems. ShowBuying stores the
 * location and opens the window. The Show override then picks which lock image to display and
 * works out the price. The buy handler charges that same stored price, or opens the no-money
 * window with the shortfall. Each child object is found by name on first use and cached in its
 * backing field, so a missing child throws at that first access.
 */
using UnityEngine;

public class UnlockLocationWindow : WindowScriptCore<UnlockLocationWindow> {

	GameObject GoldMineLock
	{
		get
		{
			if (_GoldMineLock == null)
			{
				_GoldMineLock = transform.Find("GoldMineLock").gameObject;
			}
			return _GoldMineLock;
		}
	}
	GameObject _GoldMineLock;

	GameObject TrainingRoomLock
	{
		get
		{
			if (_TrainingRoomLock == null)
			{
				_TrainingRoomLock = transform.Find("TrainingRoomLock").gameObject;
			}
			return _TrainingRoomLock;
		}
	}
	GameObject _TrainingRoomLock;

	GameObject EndlessDungeonLock
	{
		get
		{
			if (_EndlessDungeonLock == null)
			{
				_EndlessDungeonLock = transform.Find("EndlessDungeonLock").gameObject;
			}
			return _EndlessDungeonLock;
		}
	}
	GameObject _EndlessDungeonLock;

	GameObject ShadowLock
	{
		get
		{
			if (_ShadowLock == null)
			{
				_ShadowLock = transform.Find("ShadowLock").gameObject;
			}
			return _ShadowLock;
		}
	}
	GameObject _ShadowLock;

	GameObject EvoLock
	{
		get
		{
			if (_EvoLock == null)
			{
				_EvoLock = transform.Find("EvoLock").gameObject;
			}
			return _EvoLock;
		}
	}
	GameObject _EvoLock;

	UILabel title
	{
		get
		{
			if (_title == null)
			{
				_title = transform.Find("Title_TF").GetComponent<UILabel>();
			}
			return _title;
		}
	}
	UILabel _title;

	UILabel description
	{
		get
		{
			if (_description == null)
			{
				_description = transform.Find("Description").GetComponent<UILabel>();
			}
			return _description;
		}
	}
	UILabel _description;

	GameObject buyButton
	{
		get
		{
			if (_buyButton == null)
			{
				_buyButton = transform.Find("OkButton").gameObject;
			}
			return _buyButton;
		}
	}
	GameObject _buyButton;

	UILabel buyButtonLabel
	{
		get
		{
			if (_buyButtonLabel == null)
			{
				_buyButtonLabel = buyButton.transform.Find("Ok_Label").GetComponent<UILabel>();
			}
			return _buyButtonLabel;
		}
	}
	UILabel _buyButtonLabel;

	GameObject closeButton
	{
		get
		{
			if (_closeButton == null)
			{
				_closeButton = transform.Find("CloseButton").gameObject;
			}
			return _closeButton;
		}
	}
	GameObject _closeButton;

	/// <summary>
	/// Set by ShowBuying and read by switchStateByLoc and OnBuyClicked, so it must be assigned
	/// before Show runs.
	/// </summary>
	LocationData locToBuy;
	/// <summary>
	/// Recomputed on every Show; OnBuyClicked charges this value as it stands rather than pricing
	/// the location again.
	/// </summary>
	int costToPay = 0;

	void Start()
	{
		ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClicked);
		ButtonEventListener.AddFunctionToButton(buyButton, OnBuyClicked);
	}

	public void ShowBuying(LocationData loc)
	{
		locToBuy = loc;
		WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
	}
	
	void OnCloseClicked()
	{
		WindowManager.HideWindow(NAME, true);
	}

	void OnBuyClicked()
	{
		if (UserDataStorage.Gems >= costToPay)
		{
			UserDataStorage.BuyLocationUnlock(locToBuy.sector_id, locToBuy.sector_type, locToBuy.location_id, locToBuy.type, costToPay, locToBuy.isEvoLocation);
			OnCloseClicked();
			ChooseLevelWindow.instance.RecountButton();
			// Event sectors get the extra hard-mode step only when the location is not an evo
			// location.
			if (locToBuy.sector_type == "EventSector" && !locToBuy.isEvoLocation)
				ChooseLevelWindow.instance.InitMonsterslInfoAndOpenHard();
			MapManager.SetMapEnabled(true);
		}
		else
		{
			// Passes the shortfall: a cost of 40 with 25 gems sends 15.
			NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(costToPay - UserDataStorage.Gems), null);
		}
	}

	public override void Show()
	{
		base.Show();
		switchStateByLoc();
	}

	/// <summary>
	/// Hides all five lock objects first so exactly one is visible after the switch: ids 9, 4, 5
	/// and 8 each pick their own object, and any other id falls through to EvoLock.
	/// </summary>
	void setByLocationId(int lockId)
	{
		EvoLock.SetActive(false);
		ShadowLock.SetActive(false);
		GoldMineLock.SetActive(false);
		TrainingRoomLock.SetActive(false);
		EndlessDungeonLock.SetActive(false);

		switch (lockId)
		{
			case 9:
				ShadowLock.SetActive(true);
				break;
			case 4:
				TrainingRoomLock.SetActive(true);
				break;
			case 5:
				EndlessDungeonLock.SetActive(true);
				break;
			case 8:
				GoldMineLock.SetActive(true);
				break;
			default:
				EvoLock.SetActive(true);
				break;
		}
	}

	void switchStateByLoc()
	{
		// Evo locations pay the base cost as is. Other locations double it once per count from
		// LocationBoughtCount: with base C and a count of 3 the multiplier is 2^3 = 8, so the
		// price is 8C.
		costToPay = Constants.unlock_daily_location_cost;
		setByLocationId(locToBuy.location_id);
		if (locToBuy.isEvoLocation)
		{
			
			buyButtonLabel.text = costToPay + "[gem]";
			
			title.text = Localization.instance.Get("#buy_unlock_location_title");
			description.text =
				Localization.instance.Get("#buy_unlock_location_descr").Replace("%val%", costToPay + string.Empty);
		}
		else
		{
			int buyedCount =
				UserDataStorage.LocationBoughtCount(locToBuy.sector_id, locToBuy.sector_type,
					locToBuy.location_id, locToBuy.type);
			// Mathf.Pow works in floats, so the result is rounded back to an int; a count of 0
			// gives a multiplier of 1 and leaves the base cost unchanged.
			int multipler = Mathf.RoundToInt(Mathf.Pow(2, buyedCount));
			costToPay *= multipler;
				
			buyButtonLabel.text = costToPay + "[gem]";

			title.text = Localization.instance.Get("#buy_unlock_location_title");
			description.text =
				Localization.instance.Get("#buy_unlock_location_not_evo_descr").Replace("%val%", costToPay + string.Empty);
		}
	}
}

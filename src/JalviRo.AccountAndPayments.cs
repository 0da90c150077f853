/*
 * Handles the client side of account sync, server-side action validation, store receipt checks,
 * static content, rewards and web payment requests. Most requests follow one pattern: subscribe a
 * static handler to a service event, send the request, then unsubscribe inside the handler so each
 * subscription serves a single reply. Handlers mostly record outcomes in shared static flags such
 * as AccountCommitedRecieved, ShouldCommitAfterValidation, TransactionResultOkRecieved and
 * StaticContentUpdaterIsReadyRecieved. The public CheckFor... methods clear each flag before
 * acting on it, so every result is handled once. A purchase moves from the receipt check to the
 * recent history lookup, then to the validation check, and ends with a commit of the pending
 * profile fields.
 */
using static JalviRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.IO.Compression;
using System.Net.Sockets;
using System.Xml.Serialization;
using UnityEngine;

public partial class JalviRo
{
	/// <summary>
	/// Handles the reply that resolves the inviter's social id. On success with a non-empty id, it
	/// stores that id as both first redeem links. On an error that CheckForErrorRecieved reports as
	/// pausing, it only logs.
	/// </summary>
	public static void OnGetByFbInviteSocial(GSErrorDescription operationResult, string inviterSocial)
	{
		// Unsubscribing before the error check keeps this handler one-shot, even when the reply is
		// an error.
		Friends.Instance.onGetSocialByFbInvite -= OnGetByFbInviteSocial;
		
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnGetByFbInviteSocial");
		if (pauseGameForError)
		{
			Debug.LogError("OnGetByFbInviteSocial error: " + operationResult.ErrorCode);
			return;
		}
		if (!string.IsNullOrEmpty(inviterSocial) && operationResult.ErrorCode == ErrorCodes.NoError)
		{
			UserDataStorage.firstRedeemLink = inviterSocial;
			UserDataStorage.firstLvlRedeemLink = inviterSocial;
			Debug.Log("OnGetByFbInviteSocial"+ inviterSocial);
		}
	}

	/// <summary>
	/// Handles the server reply to a profile commit. Both paths clear WaitingForCommitAnswer and
	/// stamp LastCommitResponseTime, so a failed commit does not leave the client waiting.
	/// </summary>
	private static void OnAccountCommited(GSErrorDescription operationResult, Dictionary<string, object> dictionary)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnAccountCommited");

		if (pauseGameForError)
		{
			// The failure callback runs at most once and is then cleared, so a later failure
			// cannot replay it.
			if (onCommitFailed != null)
			{
				onCommitFailed();
				onCommitFailed = null;
			}

			Debug.LogError("OnAccountCommited " + operationResult.ErrorCode + ", " + operationResult.Message);

			// The rejected profile is serialized, compressed and base64-encoded only for the error
			// log.
			UserData oldUserData = UserDataStorage.dataobj.user_data;
			byte[] udataInbytes = UserData.UserDataToBytes(oldUserData);
			string udataIn64Bytes = JalviRo.Tools.DataToBase64CompressedData(udataInbytes);
			Debug.LogError("Can not commit this profile: " + udataIn64Bytes);

			WaitingForCommitAnswer = false;
			LastCommitResponseTime = DateTime.Now;

			return;
		}

		onCommitFailed = null;
		WaitingForCommitAnswer = false;
		LastCommitResponseTime = DateTime.Now;

		// CheckForValidationResult consumes this flag to send any commit queued in
		// waitingForCommitData. Clearing buyBlock and setting canBuy make store purchases possible
		// again.
		AccountCommitedRecieved = true;
		HasDelayedCommit = false;
		BankItem.buyBlock = false;
		BundleElement.canBuy = true;

		// After a successful commit, the social id is requested if it is still unset, and
		// OnGetSocialId stores the answer.
		if (!SocialIdIsSet())
		{
			GetSocialId();
		}
	}

	/// <summary>
	/// Handles the profile download. On success it checks the resource values against the server's
	/// result_dict, stores the profile and raises accountWaitingForUpdate for CheckForAccountUpdate
	/// to apply.
	/// </summary>
	private static void OnAccountUpdated(GSErrorDescription operationResult, UserData user_data, int timestamp, int king_midas, int paying, int gems_for_rewards, int contribution, DataFormat data_format, Dictionary<string, object> result_dict)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnAccountUpdated");

		if (pauseGameForError)
		{
			return;
		}

		GemsForRewardsRecieveid = gems_for_rewards;

		if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
		{
			// The server timestamp becomes the session start time.
			StartSessionTime = MyUtil.TimestampToDateTime(timestamp);

			updatedUserData = user_data;

			if (updatedUserData != null)
			{
				// Each value is written with the round-trip "R" format, parsed back as a double
				// and rounded by Convert.ToInt64 to the nearest whole number, with halves going to
				// even: 7.5 becomes 8 and 6.5 becomes 6.
				string gems = updatedUserData.attributes.gems.ToString("R");
				string gold = updatedUserData.attributes.gold.ToString("R");
				string exp = updatedUserData.attributes.exp.ToString("R");
				
				
				double dGems = double.Parse(gems, System.Globalization.NumberStyles.Float);
				long resGems = Convert.ToInt64(dGems);
				setResOnLoad(resGems);
				
				
				double dGold = double.Parse(gold, System.Globalization.NumberStyles.Float);
				long resGold = Convert.ToInt64(dGold);
				
				double dExp = double.Parse(exp, System.Globalization.NumberStyles.Float);
				long resExp = Convert.ToInt64(dExp);


				// The six-slot array holds gems, gold and experience followed by three zeros, and
				// its key string feeds the MD5 lookup key for result_dict.
				long[] ress = new long[]
					{
						resGems,
						resGold,
						resExp,
						0,
						0,
						0
					};

				string hashKey = Tools.GetMD5("cheater:+" + JalviRo.Account.GetObscuredKeyStringByValues(ress));

				// A missing dictionary or missing key leaves 0, which is even and passes. A stored
				// 3 triggers RecieveCheaterError and returns before contribution and the update
				// flag are set, while 4 passes. A negative odd value such as -1 gives -1 under %
				// and also passes.
				int asResInt = 0;

				if (result_dict != null)
				{
					object strAsres;
					if (result_dict.TryGetValue(hashKey, out strAsres))
					{
						asResInt = int.Parse(strAsres.ToString());
					}
				}

				bool hasReplaces = asResInt % 2 == 1;
				if (hasReplaces)
				{
					RecieveCheaterError();
					return;
				}
			}

			// This line is also reached when the server sent no profile;
			// accountWaitingForUpdateIsNull then becomes true and UpdateUserAccount builds a
			// starting profile.
			UserDataStorage.Contribution = contribution;

			accountWaitingForUpdateIsNull = updatedUserData == null;

			accountWaitingForUpdate = true;
		}
		else
		{
			Debug.LogError("New Akk " + operationResult.ErrorCode + ", " + operationResult.Message + ", timestamp " + timestamp);

			// On any error other than ProfileNotUpdated, the update is still raised but with a
			// starting profile. With ProfileNotUpdated, UpdateUserAccount keeps updatedUserData as
			// it was, or takes the current user data when it is null.
			accountWaitingForUpdateIsNull = operationResult.ErrorCode != ErrorCodes.ProfileNotUpdated;
			accountWaitingForUpdate = true;
		}
	}

	private static void OnAccountClonned(GSErrorDescription operationResult, Dictionary<string, object> dictionary)
	{
	}

	/// <summary>
	/// Stores the social id requested after a commit and sets HasRecievedSocialID. The handler
	/// unsubscribes itself before the error check.
	/// </summary>
	private static void OnGetSocialId(GSErrorDescription operationResult, string social_id)
	{
		Friends.Instance.OnGetSocialId -= OnGetSocialId;

		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnGetSocialId", true);

		if (pauseGameForError)
		{
			return;
		}

		Debug.Log("OnGetSocialId.  ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", social_id: " + social_id);

		recieved_social_id = social_id;
		HasRecievedSocialID = true;
	}

	/// <summary>
	/// Applies a pending profile update once: the flag is cleared before UpdateUserAccount runs,
	/// and the loading screen switches to the server data state.
	/// </summary>
	public static void CheckForAccountUpdate()
	{
		if (accountWaitingForUpdate)
		{
			accountWaitingForUpdate = false;

			LoadingScreen.SetLoadingState(NLoadingState.LOADING_DATA_FROM_SERVER);
			UpdateUserAccount();
		}
	}

	//================ Validation ========================

	public static void CheckForValidationResult()
	{
		// Handles the commit acknowledgement first, then either a validation error or a pending
		// commit. A queued profile is committed as a clone with its stored level permission, and
		// the queue is emptied. Without a queued profile, delayed camp saving is checked instead.
		if (AccountCommitedRecieved)
		{
			AccountCommitedRecieved = false;

			if (waitingForCommitData != null)
			{
				Debug.Log("Commiting waitingForCommitData");
				CommitProfile(waitingForCommitData.Clone(), true, null, waitingForCommitLevelPermittion);
				waitingForCommitLevelPermittion = false;
				waitingForCommitData = null;
			}
			else
			{
				UserDataSaveModule.CheckForDelayedCamp();
			}
		}

		// A validation error takes priority over a pending commit. A running PvP match is saved as
		// a draw, the GvG match info is marked as a draw, and the validation-failed window is
		// shown.
		if (ValidationErrorRecieved)
		{
			ValidationErrorRecieved = false;

			if (currentPvPMatch != null)
			{
				SaveToFinishPvPBattleWithDraw(currentPvPMatch.matchID);
				SetGvGMatchInfoIsDraw(true);
			}

			ErrorPictureWindow.ShowMessage(ErrorPictureWindow.ErrorType.VALIDATION_FAILED);
		}
		else
		{
			if (ShouldCommitAfterValidation)
			{
				// While a purchase is in flight, the commit waits until
				// OnRecentPurchasesHistoryRecieved has set TransactionResultOkRecieved. The bank
				// is then told all validations are done, and the transaction is released before
				// committing.
				if(WaitingForTransactionResultToRecieve)
				{
					if (TransactionResultOkRecieved)
					{
						TransactionResultOkRecieved = false;
						WaitingForTransactionResultToRecieve = false;

						BankManager.RecieveAllValidationsComplete(CurrentTransaction);
						CurrentTransaction = null;
						
						ComitAfterValidation();
					}
				}
				else
				{
					ComitAfterValidation();
				}
				

			}
		}
	}

	/// <summary>
	/// Passes the full purchase history to BankManager once, clearing both history flags first.
	/// </summary>
	public static void CheckForPurchasesHistoryResult()
	{
		if (TransactionHistoryRecieved)
		{
			TransactionHistoryRecieved = false;
			TransactionFbHistoryRecieved = false;
			Debug.Log("CheckForPurchasesHistoryResult " + purchasesHstory.Length);
			BankManager.AllPurchasesRecieved();			
		}
	}

	/// <summary>
	/// Turns the validated actions into partial-commit fields, adds the fields queued by
	/// AddFieldToCommitAfterValidation, and saves them unless FieldController.inField is set. Both
	/// lists are replaced with empty ones in either case, so fields collected while in the field
	/// are not carried to a later save.
	/// </summary>
	static void ComitAfterValidation()
	{
		ShouldCommitAfterValidation = false;

		List<FieldsForPartialCommit> actions = UserData.GetFieldsForPartialCommit(RecievedAndWaitingForCommitActions);
		actions.AddRange(AdditionalFieldsForActions);

		if (!FieldController.inField)
		{
			UserDataStorage.SaveCurrentUserData(actions, true, false);
		}
		RecievedAndWaitingForCommitActions = new List<ActionType>();
		AdditionalFieldsForActions = new List<FieldsForPartialCommit>();
	}

	/// <summary>
	/// Chooses the profile to load: a starting profile when accountWaitingForUpdateIsNull is set,
	/// otherwise the downloaded one, falling back to the current user data. Null backpack entries
	/// are removed and counted, the monster id snapshot is rebuilt from the profile, and the
	/// profile is handed to NUserData.
	/// </summary>
	static void UpdateUserAccount()
	{
		if (accountWaitingForUpdateIsNull)
		{
			updatedUserData = UserData.StartUserData();
		}

		if (updatedUserData == null)
		{
			updatedUserData = NUserData.GetCurrentsUserData();
		}


		int nullMonstersCount = updatedUserData.backpack_monsters_save.RemoveAll((m) => (m == null));

		if (nullMonstersCount > 0)
		{
			Debug.LogError("updatedUserData.backpack_monsters_save. null monsters count = " + nullMonstersCount);
		}

		SetMonstersForCheck(updatedUserData.army_monsters_save, updatedUserData.backpack_monsters_save);

		NUserData.SetLoadedUserData(updatedUserData);
	}

	private static void OnAccountLogout()
	{
		Console.WriteLine("Account logout");
	}

	/// <summary>
	/// Gathers the monsters held by open evolve, fuse and sell windows, so they still count as
	/// owned while they are outside the army and backpack, then runs the count check.
	/// </summary>
	public static bool CheckLostAndClonnedMonsters(int monsters_plus)
	{
		List<MonsterData> addMonsters = new List<MonsterData>();

		if (WindowScriptCore<EvolveWindow>.IsInstantiated())
		{
			addMonsters.AddRange(WindowScriptCore<EvolveWindow>.instance.MonstersInEvolve);
		}

		if (WindowScriptCore<FuseWindow>.IsInstantiated())
		{
			addMonsters.AddRange(WindowScriptCore<FuseWindow>.instance.AllFuseMonsters);
		}

		if (WindowScriptCore<SellWindow>.IsInstantiated())
		{
			addMonsters.AddRange(WindowScriptCore<SellWindow>.instance.AllSellMonsters);
		}



		return CheckLostAndClonnedMonsters(monsters_plus, addMonsters);
	}

	/// <summary>
	/// Compares the current monster count with the allMonstersRealIds snapshot plus the expected
	/// change, excluding the friend warlord on both sides. For example, a snapshot of 10 ids with
	/// monsters_plus 2 matches 7 army plus 5 backpack monsters (12 each), so the snapshot is
	/// rebuilt from the current ids; a current total of 11 would fail.
	/// </summary>
	public static bool CheckLostAndClonnedMonsters(int monsters_plus, List<MonsterData> addMonsters)
	{
		List<MonsterData> army = UserDataStorage.GetCurrentArmy().FindAll((m) => m.real_id != UserDataStorage.friend_warlord_id);
		List<MonsterData> backpack = UserDataStorage.BackPack_Monsters.FindAll((m) => m.real_id != UserDataStorage.friend_warlord_id);
		
		int totalNow = army.Count + backpack.Count + addMonsters.Count;
		bool all_ok = allMonstersRealIds.Count + monsters_plus == totalNow;


		if (all_ok)
		{
			allMonstersRealIds.Clear();
			for (int i = 0; i < army.Count; ++i)
			{
				allMonstersRealIds.Add(army[i].real_id);
			}
			for (int i = 0; i < backpack.Count; ++i)
			{
				allMonstersRealIds.Add(backpack[i].real_id);
			}
			
			for (int i = 0; i < addMonsters.Count; ++i)
			{
				allMonstersRealIds.Add(addMonsters[i].real_id);
			}
			
			if (UserDataStorage.HasFriendWarlord)
			{
				allMonstersRealIds.RemoveAll((mId) => mId == UserDataStorage.friend_warlord_id);
			}
		}
		else
		{
			// On a mismatch the snapshot stays unchanged. MonstersErrorRecieved is raised only
			// when Constants.CheckMonsters is set; otherwise the result is forced to true.
			Debug.LogError("prev Count: " + allMonstersRealIds.Count + ", plus: " + monsters_plus + ", now Count: " + totalNow + " " + army.Count + " " + backpack.Count);
			if (Constants.CheckMonsters)
			{
				MonstersErrorRecieved = true;
			}
			else
			{
				all_ok = true;
			}
		}

		return all_ok;
	}

	/// <summary>
	/// Builds the id snapshot from saved profile data. A backpack entry with a non-empty real_ids
	/// array adds every id in it, so an entry with ids 5, 6 and 7 adds three ids, while
	/// totalMonstersCount counts that entry once.
	/// </summary>
	public static void SetMonstersForCheck(List<MonsterSaveDataObscured> army, List<MonsterSaveDataObscured> backpack)
	{
		allMonstersRealIds = new List<int>();
		totalMonstersCount = army.Count + backpack.Count;

		foreach (MonsterSaveDataObscured monster in army)
		{
			allMonstersRealIds.Add(monster.real_id);
		}

		foreach (MonsterSaveDataObscured monster in backpack)
		{
			if (monster.real_ids != null && monster.real_ids.Length > 0)
			{
				allMonstersRealIds.AddRange(monster.real_ids);
			}
			else
			{
				allMonstersRealIds.Add(monster.real_id);
			}
		}
	}

	/// <summary>
	/// Queued fields are written by ComitAfterValidation together with the validated actions.
	/// </summary>
	public static void AddFieldToCommitAfterValidation(FieldsForPartialCommit addField)
	{
		AdditionalFieldsForActions.Add(addField);
	}

	// Validation
	//========================================
	public static void ValidateAction(ActionType action, UserData user_data, Dictionary<string, object> parameters)
	{
		// Does nothing when the server is disabled, and reports an internet error instead of
		// sending when offline.
		if (!GameSettings.USE_SERVER)
		{
			return;
		}

		if (!Initializer.HasInternetConnection())
		{
			RecieveInternetError();
			return;
		}

		// Evolve, Fuse and SellMonsters set CanCommitWithDecreasedMonstersNum before the request
		// is sent.
		if (action == ActionType.Evolve || action == ActionType.Fuse || action == ActionType.SellMonsters)
		{
			CanCommitWithDecreasedMonstersNum = true;
		}

		// A null projection is sent as the literal "no_profile".
		string user_data_str = string.Empty;
		UserData projectionForValidation = user_data.GetProjectionForValidation(action);

		if (projectionForValidation != null)
		{
			user_data_str = UserData.UserDataToString(projectionForValidation);
		}
		else
		{
			user_data_str = "no_profile";
		}

		// The pending counter rises only for actions not already validated and waiting for commit,
		// while OnValidateAnswer lowers it for every successful answer and clamps it at zero. Two
		// new actions give 2; the first answer leaves 1 and waits, and the second reaches 0 and
		// raises ShouldCommitAfterValidation.
		if (!RecievedAndWaitingForCommitActions.Contains(action))
		{
			++ValidatingActions;
		}

		JustSummoned = true;

		ActionValidator.Instance.ValidateAction(action.ToString(), user_data_str, parameters, OnValidateAnswer);
	}

	/// <summary>
	/// Handles one validation answer. On success it records the action for the next commit and
	/// counts down pending validations; on failure it raises the validation error flags and logs
	/// any returned data.
	/// </summary>
	private static void OnValidateAnswer(GSErrorDescription operationResult, Dictionary<string, object> data, ActionType validated_action)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnValidateAnswer");

		if (pauseGameForError)
		{
			return;
		}

		if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
		{
			if (!RecievedAndWaitingForCommitActions.Contains(validated_action))
			{
				RecievedAndWaitingForCommitActions.Add(validated_action);
			}

			--ValidatingActions;

			if (ValidatingActions <= 0)
			{
				ValidatingActions = 0;
				ShouldCommitAfterValidation = true;
			}
			else
			{
				Debug.LogWarning("ValidatingActions = " + ValidatingActions + ". Waiting for all vlidations to recieve");
			}
		}
		else
		{
			Debug.LogError("OnValidateAnswer Error: " + operationResult.Message + ". Error: " + operationResult.ErrorCode + ", trace: " + operationResult.Trace);

			ValidationErrorRecieved = true;
			HasValidationError = true;

			if (data != null)
			{
				Debug.LogWarning("Validation Error Data:");
				foreach (KeyValuePair<string, object> pair in data)
				{
					// Null values are logged as "no_value" instead of throwing.
					string val = pair.Value != null ? pair.Value.ToString() : "no_value";
					Debug.Log(pair.Key + ", val: " + val);
				}
			}
		}
	}

	// BILLING
	//==================================================================================================================
	public static void CheckPaymentReceipt(PurchasableItem receipt)
	{
		// Every receipt passed here goes through the Google Play check.
		CheckGooglePlayReceipt(receipt);
	}

	/// <summary>
	/// Starts a purchase check: marks a transaction as in flight, keeps the receipt as
	/// CurrentTransaction, and sends the base64 signature and base64 original JSON joined by "|"
	/// for server verification.
	/// </summary>
	private static void CheckGooglePlayReceipt(PurchasableItem receipt)
	{
		WaitingForTransactionResultToRecieve = true;
		TransactionResultOkRecieved = false;
		CurrentTransaction = receipt;

		string bundle_id = GameSettings.GetBundleIdentifier();
		string product_id = receipt.Id;
		string receipt_data = MyUtil.EncodeTo64(receipt.signature) + "|" + MyUtil.EncodeTo64(receipt.originalJson);

		Debug.Log("CheckGooglePlayReceipt. bundle_id: " + bundle_id + ", product_id: " + product_id + ", receipt_data: " + receipt_data);

		BillingValidator.Instance.CheckGoogleReceiptReceived += OnCheckGoogleReceiptReceived;
		BillingValidator.Instance.CheckGoogleReciept(bundle_id, product_id, receipt_data);
	}

	/// <summary>
	/// Apple variant of the receipt check. It sends the raw receipt string, and the order id is
	/// taken from the server's answer later.
	/// </summary>
	private static void CheckAppstoreIosReceipt(PurchasableItem receipt)
	{
		WaitingForTransactionResultToRecieve = true;
		TransactionResultOkRecieved = false;
		CurrentTransaction = receipt;

		string bundle_id = GameSettings.GetBundleIdentifier();
		string product_id = receipt.Id;
		string receipt_data = receipt.receipt;

		Debug.Log("CheckAppstoreIosReceipt. bundle_id: " + bundle_id + ", product_id: " + product_id + ", receipt_data: " + receipt_data);

		BillingValidator.Instance.CheckAppleReceiptReceived += OnCheckAppleReceiptReceived;
		BillingValidator.Instance.CheckAppleReciept(bundle_id, product_id, receipt_data);
	}

	/// <summary>
	/// Accepts the answer only when the server's transaction id matches CurrentTransaction.orderId,
	/// then moves on to the recent purchases lookup. A mismatch goes to HandleBillingError with the
	/// skip flag forced.
	/// </summary>
	private static void OnCheckGoogleReceiptReceived(GSErrorDescription operationResult, string transaction_id)
	{
		BillingValidator.Instance.CheckGoogleReceiptReceived -= OnCheckGoogleReceiptReceived;

		Debug.Log("OnCheckGoogleReceiptReceived. Error: " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", transaction_id: " + transaction_id);

		if (operationResult.ErrorCode != ErrorCodes.NoError)
		{
			HandleBillingError(operationResult);
			return;
		}

		if (transaction_id != CurrentTransaction.orderId)
		{
			string errorStr = "transaction_id == " + transaction_id + ", CurrentTransaction_ID == " + CurrentTransaction.orderId + ", CurrentTransaction_ID is not valid!";
			HandleBillingError(operationResult, errorStr, true);
			return;
		}

		GetRecentPurchasesHistory();
	}

	/// <summary>
	/// The Apple answer supplies the order id, which is written into CurrentTransaction before the
	/// recent purchases are looked up.
	/// </summary>
	private static void OnCheckAppleReceiptReceived(GSErrorDescription operationResult, string transaction_id)
	{
		BillingValidator.Instance.CheckAppleReceiptReceived -= OnCheckAppleReceiptReceived;

		Debug.Log("OnCheckAppleReceiptReceived. Error: " + operationResult.ErrorCode + ", Message: " + operationResult.Message + ", transaction_id: " + transaction_id);

		if (operationResult.ErrorCode != ErrorCodes.NoError)
		{
			HandleBillingError(operationResult);
			return;
		}

		CurrentTransaction.orderId = transaction_id;
		GetRecentPurchasesHistory();
	}

	/// <summary>
	/// Requests recent purchases; OnRecentPurchasesHistoryRecieved confirms the current transaction
	/// from the answer.
	/// </summary>
	public static void GetRecentPurchasesHistory()
	{
		BillingValidator.Instance.PurchaseHistoryReceived += OnRecentPurchasesHistoryRecieved;
		BillingValidator.Instance.GetPurchasesHistory(PurchasesHistoryType.Recent_Purchases);
        
	}
	
	/// <summary>
	/// Requests the full history only after initialization; the answer is stored in purchasesHstory
	/// for CheckForPurchasesHistoryResult.
	/// </summary>
	public static void  GetAllPurchasesHistory()
	{
		if (!JalviRoInited) return;
		BillingValidator.Instance.PurchaseHistoryReceived += OnPurchasesHistoryRecieved;
		BillingValidator.Instance.GetPurchasesHistory(PurchasesHistoryType.All_Purchases);
	}

	/// <summary>
	/// Searches the "result" array for the purchase whose transaction id equals
	/// CurrentTransaction.orderId. Only purchaseState 0 sets TransactionResultOkRecieved, which
	/// lets CheckForValidationResult commit; any other state, or no match, goes to
	/// HandleBillingError.
	/// </summary>
	private static void OnRecentPurchasesHistoryRecieved(GSErrorDescription operationResult, byte[] json_data)
	{
		Debug.Log("OnPurchasesHistoryRecieved ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
		BillingValidator.Instance.PurchaseHistoryReceived -= OnRecentPurchasesHistoryRecieved;

		if (operationResult.ErrorCode != ErrorCodes.NoError)
		{
			HandleBillingError(operationResult);
			return;
		}

		string jsonStr = MyUtil.GetString(json_data);

		Debug.Log("OnRecentPurchasesHistoryRecieved " + jsonStr);

		GooglePlayPurchase[] purchases = MyUtil.JsonFieldToArray<GooglePlayPurchase>(jsonStr, "result");

		GooglePlayPurchase foundPurchase = null;

		for(int i =0; i < purchases.Length; i++)
		{
			var pur = purchases[i];
			if(pur.transaction_id == CurrentTransaction.orderId)
			{
				foundPurchase = pur;
				break;		
			}			
		}
				
		if (foundPurchase != null )
		{				
			if(foundPurchase.result.purchaseState == 0)
			{
				TransactionResultOkRecieved = true;
			}
			else
			{
				string errorStr = "Wrong purchase with transaction_id == " + CurrentTransaction.orderId + " status: consumptionState: " + foundPurchase.result.consumptionState + ", purchaseState: " + foundPurchase.result.purchaseState;
				HandleBillingError(operationResult, errorStr, true);
			}
		}
		else
		{
			string errorStr = "No recent purchase with transaction_id == " + CurrentTransaction.orderId + " was found!";
			HandleBillingError(operationResult, errorStr, true);
		}
	}

	/// <summary>
	/// Stores the full purchase list parsed from the "result" field and raises
	/// TransactionHistoryRecieved.
	/// </summary>
	private static void OnPurchasesHistoryRecieved(GSErrorDescription operationResult, byte[] json_data)
	{
		Debug.Log("OnPurchasesHistoryRecieved ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
		BillingValidator.Instance.PurchaseHistoryReceived -= OnPurchasesHistoryRecieved;

		if (operationResult.ErrorCode != ErrorCodes.NoError)
		{
			HandleBillingError(operationResult);
			return;
		}

		string jsonStr = MyUtil.GetString(json_data);
		purchasesHstory = MyUtil.JsonFieldToArray<GooglePlaySimplePurchase>(jsonStr, "result");
		TransactionHistoryRecieved = true;		
	}



	/// <summary>
	/// Clears Initializer.ShouldSkipServerErrorAfterUnpause when the error code is in
	/// BillingErrorCodes or the caller forces it, then passes the error and the extra text to
	/// HandleWebError.
	/// </summary>
	private static void HandleBillingError(GSErrorDescription operationResult, string add_str = "", bool ignore_skip_afterUnpause = false)
	{
		bool restart_WaitingForValidation = BillingErrorCodes.Contains(operationResult.ErrorCode);
		if (restart_WaitingForValidation || ignore_skip_afterUnpause)
		{
			Initializer.ShouldSkipServerErrorAfterUnpause = false;
		}

		HandleWebError(operationResult, "HandleBillingError: " + add_str);
	}

	// Static content mechanics
	public static void CheckForStaticContent()
	{
		// Returns early on a version error. If the atlas handler is already ready, content is
		// marked ready at once; otherwise the content info is requested, and readiness waits for
		// CheckForUpdateStaticContent.
		LogAssetsTimeString("CheckForStaticContent Start");

		if (HasVersionError)
		{
			Debug.LogWarning("CheckForStaticContent. HasVersionError");
			return;
		}

		// Both flags are reset first, so readiness left over from an earlier run is not reused.
		StaticContentUpdaterIsReady = false;
		StaticContentUpdaterIsReadyRecieved = false;

		if(NewAtlasHandler.isAtlasHandlerReady)
		{
			StaticContentUpdaterIsReady = true;
			OnStaticContentConfigured();
			return;
		}

		StaticContentUpdater.Instance.StaticContentInfoCallback += OnGetStaticContentInfo;
		StaticContentUpdater.Instance.GetAllStaticContentInfo();
	}

	/// <summary>
	/// Only raises StaticContentUpdaterIsReadyRecieved; the rest of the work happens in
	/// CheckForUpdateStaticContent.
	/// </summary>
	private static void OnGetStaticContentInfo(GSErrorDescription operationResult)
	{
		StaticContentUpdater.Instance.StaticContentInfoCallback -= OnGetStaticContentInfo;

		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnGetStaticContentInfo");

		if (pauseGameForError)
		{
			return;
		}

		if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
		{
			StaticContentUpdaterIsReadyRecieved = true;
			LogAssetsTimeString("OnGetStaticContentInfo End");
		}
	}

	public static string GetAssetUrl(string asset_name)
	{
		return StaticContentUpdater.Instance.GetUrlByContentName(asset_name);
	}

	public static int GetAssetVersion(string asset_name)
	{
		return StaticContentUpdater.Instance.GetVersionByContentName(asset_name);
	}

	public static string GetPictureLocalUrl(string pic_name)
	{
		return "file://" + Application.dataPath + "/Bundle_Assets/WebPlayer/" + pic_name + ".unity3d";
	}

	/// <summary>
	/// Consumes the received flag once, marks the updater ready and notifies NewAtlasHandler before
	/// the configured hook runs.
	/// </summary>
	public static void CheckForUpdateStaticContent()
	{
		if (StaticContentUpdaterIsReadyRecieved)
		{
			StaticContentUpdaterIsReadyRecieved = false;

			StaticContentUpdaterIsReady = true;

			NewAtlasHandler.RecieveStaticContentUpdaterIsReady();

			OnStaticContentConfigured();
		}
	}

	private static void OnStaticContentConfigured()
	{

	}
	

	//Rewards mechanics
	//========================================================= 

	public static void GetCustomAndSocialAndDailyAndPvPRewards()
	{
		// Requests every reward type listed in RemoteRewardData.AllRewardTypes.
		GetRewards(RemoteRewardData.AllRewardTypes);
	}

	public static void GetCustomAndSocialAndPvPRewards()
	{
		GetRewards(new List<RemoteRewardType>() { RemoteRewardType.custom, RemoteRewardType.social, RemoteRewardType.pvp });
	}

	/// <summary>
	/// Remembers the requested types in rewardTypesToRecieve, subscribes the handler, and sends the
	/// type names joined by MyUtil.StringListToString along with the limit and count constants.
	/// </summary>
	private static void GetRewards(List<RemoteRewardType> reward_types)
	{
		rewardTypesToRecieve = reward_types;
		Rewards.Instance.RemoteRewardReceived += OnRemoteRewardReceived;

		List<string> typeStrings = reward_types.ConvertAll(r_type => r_type.ToString());
		string rTypesStr = MyUtil.StringListToString(typeStrings);

		Rewards.Instance.GetRewards(rTypesStr, Constants.MAX_REWARDS_LIMIT, Constants.MAX_REWARDS_COUNT);
	}

    /// <summary>
    /// A positive count deserializes the XML into allRecievedRewards and raises
    /// HasAllRewardsRecieved. Zero rewards and a non-pausing error both go through
    /// HandleNoRewardsRecieved.
    /// </summary>
    private static void OnRemoteRewardReceived(GSErrorDescription operationResult, int dataCount, byte[] xmlData)
    {
        Rewards.Instance.RemoteRewardReceived -= OnRemoteRewardReceived;

        bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnRemoteRewardReceived", true);

        if (pauseGameForError)
        {
            return;
        }


        if (operationResult.ErrorCode == JalviRo.ErrorCodes.NoError)
        {
            if (dataCount > 0)
            {
				allRecievedRewards = MyUtil.BytesToObject<RemoteRewardData[]>(xmlData, true, false, string.Empty);
                HasAllRewardsRecieved = true;
            }
            else
            {
                HandleNoRewardsRecieved();
            }
        }
        else
        {
            HandleNoRewardsRecieved();
            Debug.LogError("OnRemoteRewardReceived . Error: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
        }
    }

	//Rbk mechanics
	//========================================================= 

	public static void RbkBuyItem(string projectId, string lotId, string userId, string lotIsBundle)
	{
		// OnRbkBuySendResponse removes this subscription when the reply arrives.
		RbkBuy.Instance.RbkBuySendResponse += OnRbkBuySendResponse;
		RbkBuy.Instance.SendRbkBuyData(projectId, lotId, userId, lotIsBundle);
	}

	/// <summary>
	/// Unlocks any shown shop or bundle window before checking the result, so neither stays locked
	/// after a reply. Success passes the transaction id to RbkAPI.onItemBought. On a non-pausing
	/// error, the payment view opens when money is short, and RbkAPI.FaildBought runs in every
	/// case.
	/// </summary>
	static void OnRbkBuySendResponse(GSErrorDescription operationResult, string transactionId)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnRbkBuySendResponse");

		RbkBuy.Instance.RbkBuySendResponse -= OnRbkBuySendResponse;
		
		if(WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
		{
			ShopWindow.setLockState(false);
		}
		if(WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
		{
			BundleWindow.setLockState(false);
		}
		
	
		if (pauseGameForError)
		{
			Debug.LogError("OnRbkBuySendResponse error: " + operationResult.ErrorCode);
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			RbkAPI.onItemBought(transactionId);
		}
		else
		{
			Debug.Log("OnRbkBuySendResponse error: " + operationResult.ErrorCode);
			if (operationResult.ErrorCode == ErrorCodes.NotEnoughtMoneyForPurchase)
			{
				// show payment
				RbkAPI.RbkShowPayment();

			}
			
			RbkAPI.FaildBought();
		}
	}

	/// <summary>
	/// Empty stat names are not sent.
	/// </summary>
	public static void RbkSendStat(string statName, string statVal, string Id, string project_id)
	{
		if (!string.IsNullOrEmpty(statName))
		{
			RbkBuy.Instance.SendRbkStat(statName, statVal, Id, project_id);
		}
	}

	/// <summary>
	/// Requests the user's items only for a non-empty user id; the reply string goes to
	/// RbkAPI.UserItemsLoaded.
	/// </summary>
	public static void RbkInfoItems(string userId)
	{
		if (!string.IsNullOrEmpty(userId))
		{
			RbkBuy.Instance.RbkInfoSendResponse += OnRbkInfoSendResponse;
			RbkBuy.Instance.SendRbkInfoData(userId);
		}
	}

	static void OnRbkInfoSendResponse(GSErrorDescription operationResult, string allRecievedRewards)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnRbkInfoSendResponse");

		RbkBuy.Instance.RbkInfoSendResponse -= OnRbkInfoSendResponse;


		if (pauseGameForError)
		{
			Debug.LogError("OnRbkInfoSendResponse error: " + operationResult.ErrorCode);
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			RbkAPI.UserItemsLoaded(allRecievedRewards);
		}
	}
	
	/// <summary>
	/// Requests a payment token only for a non-empty user id; OnGetXsollaTokkenResponse stores it
	/// in xsolla_current_token.
	/// </summary>
	public static void GetXsollaToken(string userId, string projectId, int lotId, int isBundle)
	{
		if (!string.IsNullOrEmpty(userId))
		{
			Debug.Log(userId + " " + projectId + " " + lotId + " " + isBundle);
			WebPayments.Instance.GetXsollaTokenResponse += OnGetXsollaTokkenResponse;
			WebPayments.Instance.SendGetXsollaTokken(userId, projectId, lotId, isBundle);
		}
	}
	
	
	/// <summary>
	/// Unlocks the shop and bundle windows, each only when it is instantiated and shown.
	/// </summary>
	public static void HideLockOnCompletePayment()
	{
		if(WindowScriptCore<ShopWindow>.IsInstantiatedAndShown())
		{
			ShopWindow.setLockState(false);
		}
		if(WindowScriptCore<BundleWindow>.IsInstantiatedAndShown())
		{
			BundleWindow.setLockState(false);
		}
	}
	
	static void OnGetXsollaTokkenResponse(GSErrorDescription operationResult, string token)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnGetXsollaTokkenResponse");

		WebPayments.Instance.GetXsollaTokenResponse -= OnGetXsollaTokkenResponse;


		if (pauseGameForError)
		{
			Debug.LogError("OnGetXsollaTokkenResponse error: " + operationResult.ErrorCode);
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			Debug.Log(token + "token receaved");
			xsolla_current_token = token;
		}
	}

	/// <summary>
	/// Requests bought items; the returned list goes through the same RbkAPI.UserItemsLoaded path
	/// as the item info request.
	/// </summary>
	public static void GetSteamPayments()
	{
		WebPayments.Instance.GetSteamBoughtItemsResponse += OnGetSteamPaymentsResponse;
		WebPayments.Instance.SendSteamBoughtItems();
	}

	static void OnGetSteamPaymentsResponse(GSErrorDescription operationResult, string itemsList)
	{
		bool pauseGameForError = CheckForErrorRecieved(operationResult, "OnGetSteamPaymentsResponse");

		WebPayments.Instance.GetSteamBoughtItemsResponse -= OnGetSteamPaymentsResponse;


		if (pauseGameForError)
		{
			Debug.LogError("OnSteamBoughtItems error: " + operationResult.ErrorCode);
			return;
		}

		if (operationResult.ErrorCode == ErrorCodes.NoError)
		{
			RbkAPI.UserItemsLoaded(itemsList);
		}
	}
	
	/// <summary>
	/// The handler is subscribed before the request is sent, so it is in place when the reply
	/// arrives.
	/// </summary>
	public static void GetFbPayments()
	{
		WebPayments.Instance.GetFbPaymentsResponse += OnGetFbPaymentsResponse;
		WebPayments.Instance.SendGetFbPayments();
	}
}

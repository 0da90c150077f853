/*
 * Fills one contract row of the UI with a star, a description label and a row of reward slots. It
 * also highlights army units that break the row's contract. One of four Init methods sets the row
 * up: a normal level contract, a team-panel contract, a "complete the level" entry, or an empty
 * slot. The label, the star and the reward list are looked up among the children on first use and
 * then cached. The two label colors are static and are built on the first Init call that needs
 * them.
 */
using System.Collections.Generic;
using UnityEngine;


public class ContractDescription : MonoBehaviourExt
{
	public enum ContractDificulty
	{
		BRONSE,
		SILVER,
		GOLD
	}
	
	private static readonly Color AVAILABLE = new Color(0x48/ 255.0f, 0x2C / 255.0f, 0x01/ 255.0f);
	private static readonly Color WRONG_ARMY = new Color(0.71f, 0f, 0f);
	/// <summary>
	/// GREEN and RED are shared by every instance and filled from constants by initColors. That is
	/// why each Init that uses them checks colorsInited first.
	/// </summary>
	private static Color GREEN;
	private static Color RED;
	
	private bool colorsInited;
	private void initColors()
	{
		var gr = MyUtil.Vector3ByString(Constants.contract_not_complite_color);
		var rd = MyUtil.Vector3ByString(Constants.contract_complite_color);

		// GREEN is built from the completed-color constant and RED from the not-completed one.
		GREEN = MyUtil.GetColor(rd.x, rd.y, rd.z, 1f);
		RED = MyUtil.GetColor(gr.x, gr.y, gr.z, 1f);

		colorsInited = true;
	}

	private UILabel _ContractDescr;
	private UILabel ContractDescr
	{
		get
		{
			if (_ContractDescr == null)
			{
				_ContractDescr = transform.Find("ContractDescr_TF").GetComponent<UILabel>();
			}
			return _ContractDescr;
		}
	}
	private UISprite _ContractStar;
	private UISprite ContractStar
	{
		get
		{
			if (_ContractStar == null)
			{
				_ContractStar = transform.Find("ContractStar").GetComponent<UISprite>();
			}
			return _ContractStar;
		}
	}
	/// <summary>
	/// Built once, on first access, by probing children named "Reward0", "Reward1" and so on for
	/// each index below childCount. Missing names are skipped, so later entries shift down. Most
	/// callers assume at least one reward exists at index 0.
	/// </summary>
	private List<ContractReward> _Rewards;
	private List<ContractReward> Rewards
	{
		get
		{
			if (_Rewards == null)
			{
				_Rewards = new List<ContractReward>();
				for (int i = 0; i < transform.childCount; i++)
				{
					if (transform.Find("Reward" + i) != null)
						_Rewards.Add(transform.Find("Reward" + i).GetComponent<ContractReward>());
				}
			}
			return _Rewards;
		}
	}
	
	private static string GetStarSpriteByRarity(ContractDificulty rarity, bool completed)
	{
		switch(rarity)
		{
		case ContractDificulty.BRONSE:
			return "star_bronz";
		case ContractDificulty.SILVER:
			return "star_silver";
		case ContractDificulty.GOLD:
			return "star_gold";
		}
		// Any value not matched above falls back to the gold sprite.
		return "star_gold";
	}
	
	/// <summary>
	/// A completed star is drawn opaque. Otherwise it is white at 40% alpha, so it reads as faded.
	/// </summary>
	private static Color GetStarColorByRarity(ContractDificulty rarity, bool completed)
	{
		if (completed)
			return Color.white;
		else
			return new Color(1f, 1f, 1f, 0.4f);
	}
	
	public ContractHandler.ContractVO curContract; 
	public ContractDificulty positionDifficulty;
	public bool isEmpty;
	public bool opened;
	/// <summary>
	/// The lock state comes from the positionDifficulty field set on the component, not from the
	/// difficulty argument; the argument only picks the star sprite and color.
	/// </summary>
	public void InitContract(ContractHandler.ContractVO contract, ContractDificulty difficulty, MapLevelDataObscured level)
	{
		if (!colorsInited) initColors();
		
		var finished = contract.isFinishedBefore;
		
		isEmpty = false;
		opened = false;
		if (positionDifficulty == ContractDificulty.BRONSE)
		{
			opened = true;
		}
		if (positionDifficulty == ContractDificulty.SILVER)
		{
			opened = UserDataStorage.EventLevelCompleted(level);
		}
		if (positionDifficulty == ContractDificulty.GOLD)
		{
			// Gold opens only when the level is completed and at least one completed contract
			// record matches this level's level, location, sector, sector type and location type
			// ids. !(Count < 1) means Count >= 1.
			opened = (UserDataStorage.EventLevelCompleted(level) &&
			          !(UserDataStorage.completedContracts.FindAll(obj => 
			                                                     obj.level == level.level_id &&
			                                                     obj.location == level.location_id &&
			                                                     obj.sector == level.sector_id && 
			                                                     obj.completed &&
			                                                     obj.sectorType == level.sector_type &&
			                                                     obj.locationType == level.type).Count < 1)
			          );
		}
		
		this.curContract = contract;

		ContractStar.enabled = true;
		ContractStar.spriteName = GetStarSpriteByRarity(difficulty, finished);
		ContractStar.color = GetStarColorByRarity(difficulty, finished);
		// A finished contract shows a completed marker in slot 0 and has no click handler; an
		// unfinished one shows its reward, or a lock, and gets one.
		if (!finished)
		{
			LevelReward reward = new LevelReward(contract.rewardQty, contract.rewardName);
			if (opened)
				Rewards[0].InitReward(reward, !opened);
			else
				Rewards[0].InitLockReward();
			for (int i = 1; i < Rewards.Count; i++)
			{
				Rewards[i].InitEmptyReward();
			}
            ButtonEventListener.AddFunctionToButton(ContractDescr.gameObject, highlightBadUnits);
		}
		else
		{
			Rewards[0].InitCompletedReward();
			for (int i = 1; i < Rewards.Count; i++)
			{
				Rewards[i].InitEmptyReward();
			}
			ButtonEventListener.RemoveFunctionFromButton(ContractDescr.gameObject);
		}
		
		
		if (contract.isPossible)
		{
			ContractDescr.color = GREEN;
		}
		else
		{
			ContractDescr.color = RED;
		}

		int val;
		var isDigits = int.TryParse(contract.val, out val);
		// A numeric val is shown as is. Anything else is used as a localization key, for example
		// "#contract_" plus the formatted rarity.
		var valStr = isDigits ? contract.val : Localization.instance.Get("#contract_" + ContractHandler.formatRarity(contract.val));

		var contractTypeStr = "#contract_" + contract.type.ToString().ToLower();
		var warlord = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId);
		// With the warlord already fitting a FINISH_ONLY_WITH contract, the "_countless" variant
		// of the text key is used instead.
		if (contract.MonsterFitContract(warlord) && contract.type == ContractHandler.ContractTypes.FINISH_ONLY_WITH)
		{
			contractTypeStr = "#contract_" + contract.type.ToString().ToLower() + "_countless";
		}
		var str = Localization.instance.Get(contractTypeStr)
				.Replace("%val%", valStr)
				.Replace("%count%", contract.counter + "")
				.Replace("%notReady%", contract.isPossible || contract.isFinishedBefore ? string.Empty : " " + Localization.instance.Get("#contract_not_ready"))
				.Replace("%maxcount%", contract.intVal + "");

		// Strips every bracketed markup tag. For example, "[ff0000]Win[-]" loses "[ff0000]" and
		// then "[-]", leaving "Win". Replace removes all copies of a tag in one pass.
		while (str.Contains("["))
		{
			var substr = str.Substring(str.IndexOf("["), str.IndexOf("]") - str.IndexOf("[") + 1);
			str = str.Replace(substr, "");
		}
		ContractDescr.enabled = true;
		ContractDescr.text = str;
	}

	public void InitTeamPanelContract(ContractHandler.ContractVO contract, ContractDificulty difficulty)
	{
		if (!colorsInited) initColors();

		isEmpty = false;
		// Team-panel contracts are always open, so slot 0 always gets the real reward below.
		opened = true;

		this.curContract = contract;

		// Links the contract to the team window's current contract.
		curContract.TeamPanelDescription = WindowScriptCore<TeamPanelWindow>.instance.CurrentContract;

		LevelReward reward = new LevelReward(contract.rewardQty, contract.rewardName);
		if (opened)
			Rewards[0].InitReward(reward, !opened);
		else
			Rewards[0].InitLockReward();
		for (int i = 1; i < Rewards.Count; i++)
		{
			Rewards[i].InitEmptyReward();
		}

		if (contract.isPossible)
		{
			ContractDescr.color = GREEN;
		}
		else
		{
			ContractDescr.color = RED;
		}

		if (ContractDescr.color == WRONG_ARMY)
		{
			ContractDescr.text = ContractDescr.text.Replace("[883300]", "[ff0000]");
		}

		ButtonEventListener.AddFunctionToButton(ContractDescr.gameObject, highlightBadUnits);

		int val;
		var isDigits = int.TryParse(contract.val, out val);
		var valStr = isDigits ? contract.val : Localization.instance.Get("#contract_" + ContractHandler.formatRarity(contract.val));

		var contractTypeStr = "#contract_" + contract.type.ToString().ToLower();
		var warlord = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId);
		if (contract.MonsterFitContract(warlord) && contract.type == ContractHandler.ContractTypes.FINISH_ONLY_WITH)
		{
			contractTypeStr = "#contract_" + contract.type.ToString().ToLower() + "_countless";
		}
		var str = Localization.instance.Get(contractTypeStr)
			.Replace("%val%", valStr)
			.Replace("%count%", contract.counter + "")
			.Replace("%notReady%", contract.isPossible || contract.isFinishedBefore ? string.Empty : " " + Localization.instance.Get("#contract_not_ready"))
			.Replace("%maxcount%", contract.intVal + "");

		ContractDescr.enabled = true;
		// Only the "[883300]" color tag is removed here; any other markup stays in the text.
		str = str.Replace("[883300]", "");
		ContractDescr.text = str;

		// Highlights at once, besides the click handler registered above, so bad units show as
		// soon as the panel opens.
		highlightBadUnits();
	}

	public void InitCompleteLevelContract(MapLevelDataObscured level, ContractDificulty difficulty)
	{
		// "Finished" here means the level itself has been completed.
		var finished = UserDataStorage.EventLevelCompleted(level);
		
		isEmpty = false;

		ContractDescr.enabled = true;

		// The star is hidden for this entry, though its sprite and color are still set.
		ContractStar.enabled = false;
		ContractStar.spriteName = GetStarSpriteByRarity(difficulty, finished);
		ContractStar.color = GetStarColorByRarity(difficulty, finished);
		string str = Localization.instance.Get("#complete_level_contract");
		// Markup is stripped only once the level is done, so the unfinished text keeps its
		// formatting.
		if (finished)
		{
			while (str.Contains("["))
			{
				string substr = str.Substring(str.IndexOf("["), str.IndexOf("]") - str.IndexOf("[") + 1);
				str = str.Replace(substr, "");
			}
		}
		ContractDescr.text = str;
		ContractDescr.color = AVAILABLE;
		if (!finished)
		{
			LevelInfoData levelInfo = LevelInfoDataHelper.GetLevelInfoData(level);

            List<LevelReward> rs = new List<LevelReward>(levelInfo.Rewards);
            // Fills slots from the level's rewards up to the smaller count. For example, with 2
            // rewards and 3 slots, slots 0 and 1 get rewards and the next loop empties slot 2.
            for (int i = 0; i < rs.Count && i < Rewards.Count; i++)
			{
                Rewards[i].InitReward(rs[i], false);
			}

			for (int i = rs.Count; i < Rewards.Count; i++)
			{
				Rewards[i].InitEmptyReward();
			}
		}
		else
		{
			Rewards[0].InitCompletedReward();
			for (int i = 1; i < Rewards.Count; i++)
			{
				Rewards[i].InitEmptyReward();
			}
		}
	}

	/// <summary>
	/// isEmpty marks the row as holding no contract. The star, the label and every reward slot are
	/// hidden or emptied.
	/// </summary>
	public void InitEmptyContract()
	{
		ContractDescr.enabled = false;
		isEmpty = true;
		for (int i = 0; i < Rewards.Count; i++)
		{
			Rewards[i].InitEmptyReward();
		}
		ContractStar.enabled = false;
	}
	
	private void highlightBadUnits()
	{
		// Locked rows highlight nothing.
		if (!opened)
			return;

		// FINISH_WITHOUT flags the units that match the contract, since bringing them breaks it.
		if (curContract.type == ContractHandler.ContractTypes.FINISH_WITHOUT) 
		{
			List<ArmyMonster> tempMonster = BackPackArmyController.instance.ArmyUnits.FindAll((ArmyMonster tempArmyMonster) =>
			                                                                              {
				return (curContract.MonsterFitContract(tempArmyMonster.Data));
			});

			foreach(ArmyMonster tempArmyMonster in tempMonster)
			{
				tempArmyMonster.ShowNewTweened(true);
                MoveMonstersController.GetTileUnderArmyMonster(tempArmyMonster).SetTileHighlight(Tile.TileHighlightning.BAD_FOR_CONTRACT_MONSTER);
			}
		}
		
		// FINISH_ONLY_WITH flags the units that do not match. The warlord is exempt even when it
		// does not fit.
		if (curContract.type == ContractHandler.ContractTypes.FINISH_ONLY_WITH) 
		{
			List<ArmyMonster> tempMonster = BackPackArmyController.instance.ArmyUnits.FindAll((ArmyMonster tempArmyMonster) =>
			                                                                       {
				return (!curContract.MonsterFitContract(tempArmyMonster.Data) && tempArmyMonster.Data.real_id != UserDataStorage.WarlordRealId);
            });
            foreach(ArmyMonster tempArmyMonster in tempMonster)
			{
				tempArmyMonster.ShowNewTweened(true);
                MoveMonstersController.GetTileUnderArmyMonster(tempArmyMonster).SetTileHighlight(Tile.TileHighlightning.BAD_FOR_CONTRACT_MONSTER);
            }
		}
	}
}

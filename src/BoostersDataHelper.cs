/*
 * Loads booster rows from XML into BoostersData objects, held in a static list that is read lazily
 * and backed by the last constructed instance. Each apply method looks up a booster by id, gets a
 * clone, and calls the method on that clone that matches its currentType. ApplyBoost handles
 * one-off effects. ApplyTimeBoost and SetEndTimeBoost form start and end pairs for the same
 * sixteen timed types. ApplyBossBoost and ApplyEnemyBoost cover only the AllAttack stats.
 * OnSetEndPvpShield ends every PvpShield booster and drops matching guild castle boost entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostersDataHelper : XMLHandler
{
	/// <summary>
	/// Set by each constructor; the static members dereference it, so one must be built before any
	/// of them is called.
	/// </summary>
	private static BoostersDataHelper instance;

	public BoostersDataHelper(bool read_xml)
	{
		_initPaths(
			xls_path : "XLS/Boosters.xlsx",
			xml_file_name : "XML/Boosters",
			isPatch : false);

		instance = this;

		// With read_xml false, the list is read on the first boosters access.
		if(read_xml) ReadObjectsListFromXml();
	}

	private List<BoostersData> _boosters;
	public static List<BoostersData> boosters
	{
		get
		{
			// Read once and then kept; later XML changes reach the list only through
			// ReadObjectsListFromXml.
			if(instance._boosters == null)
			{
				instance._boosters = instance.ReadFromXML();
			}

			return instance._boosters;
		}
	}

	public override void SaveToXML ()
	{
		// Converts sheet "List_1" of the spreadsheet into the XML file read by ReadFromXML.
		MyDataTable table = Read_XLS(_xlsPath, "List_1");

		WriteDataTableToXml(table, _fullXmlPath);
	}

	public override void ReadObjectsListFromXml ()
	{
		base.ReadObjectsListFromXml ();
		_boosters = ReadFromXML();
	}

	private List<BoostersData> ReadFromXML()
	{	
		List<ColumnItem> headers = new List<ColumnItem>();

		headers.Add(new ColumnItem("id", typeof(string)));
		headers.Add(new ColumnItem("boost_type", typeof(string)));
		headers.Add(new ColumnItem("parameter", typeof(string)));
		headers.Add(new ColumnItem("boost_count", typeof(string)));
		headers.Add(new ColumnItem("sprite", typeof(string)));
		headers.Add(new ColumnItem("time", typeof(string)));

		// No patch path is passed, so only the base booster file is read.
		MyDataTable table = _readXml(headers, false, "", false, "");
		List<BoostersData> lList = new List<BoostersData>();
		
		// Unlike the bank reader, every row becomes a BoostersData, including rows with an empty
		// first column.
		for(int i = 0; i < table.Rows.Count; i ++)
		{
			MyDataRow row = table.Rows[i];

			lList.Add(new BoostersData(row));
		}

		return lList;
	}

	public static BoostersData GetBoosterById(int id)
	{
		// Returns a clone of the first booster with this id, or null when none has it.
		BoostersData data = boosters.Find(x => x.boosterId == id);
		if(data != null)
			return data.Clone();

		return null;
	}
	
	public static BoostersData.BoosterType GetBoosterTypeById(int id)
	{
		BoostersData data = boosters.Find(x => x.boosterId == id);
		if(data != null)
			return data.currentType;
		
		// Returned when no booster has the id.
		return BoostersData.BoosterType.MaxBoostType;
	}

	public static void ApplyBoost(int key)
	{
		// An unknown key yields null here, and reading data.currentType then throws
		// NullReferenceException. The same holds in every apply method below.
		BoostersData data = GetBoosterById(key);
		switch (data.currentType)
		{
			case BoostersData.BoosterType.EvolveUnlock: data.evolveUnlockedGrads();  break;
			case BoostersData.BoosterType.EvolvePrice: data.EvolvePriceApply();  break;
			case BoostersData.BoosterType.MegaevolveBonus: data.EvolveMegaEvolveBonusApply();  break;
			case BoostersData.BoosterType.FusePrice: data.FusePriceApply();  break;
			case BoostersData.BoosterType.FuseXp: data.FuseMoreXpApply();  break;
			case BoostersData.BoosterType.MegafuseBonus: data.FuseMegaFuseBonusApply();  break;
			// The PvpDefence types and ResourceMining are matched but have no effect here, like
			// any type not listed.
			case BoostersData.BoosterType.PvpDefenceAtk: break;
			case BoostersData.BoosterType.PvpDefenceDef: break;
			case BoostersData.BoosterType.PvpDefenceHp: break;
			case BoostersData.BoosterType.PvpAttackAtk: data.AttackPvpAttackApply(); break;
			case BoostersData.BoosterType.PvpAttackDef: data.AttackPvpDeffApply(); break;
			case BoostersData.BoosterType.PvpAttackHp: data.AttackPvpHPApply(); break;
			case BoostersData.BoosterType.SummonLotUpgrade: data.SummonLockRankUp(); break;
			case BoostersData.BoosterType.SummonOffer: data.SummonEssenseMultiply(); break;
			case BoostersData.BoosterType.RefreshPrice: data.SummonRefreshPriceApply(); break;
			case BoostersData.BoosterType.SummonElite: data.SummonElitechanceModific(); break;			
			case BoostersData.BoosterType.ItemPrice: data.ItemPriceApply(); break;
			case BoostersData.BoosterType.ItemPower: data.ItemPowerApply(); break;
			case BoostersData.BoosterType.RunesPower: data.ItemRuneApply(); break;
			case BoostersData.BoosterType.ResourceMining : break;
			case BoostersData.BoosterType.LevelPlayerExperience: data.ApplyLevelPlayerExperience(); break;
			case BoostersData.BoosterType.LevelMonsterExperience: data.ApplyLevelMonsterExperience(); break;
			case BoostersData.BoosterType.LevelGold: data.ApplyLevelGold(); break;
			default: break;
		}
	}

	public static void ApplyTimeBoost(int key)
	{
		BoostersData data = GetBoosterById(key);
		// Each type listed here has a matching end call in SetEndTimeBoost, so a boost started
		// with a key is stopped by calling SetEndTimeBoost with the same key.
		switch (data.currentType)
		{
			case BoostersData.BoosterType.LevelPlayerExperience: data.TimeApplyLevelPlayerExperience(); break;
			case BoostersData.BoosterType.LevelMonsterExperience: data.TimeApplyLevelMonsterExperience(); break;
			case BoostersData.BoosterType.LevelGold: data.TimeApplyLevelGold(); break;
			case BoostersData.BoosterType.AllAttackAtk: data.AllAttackApply();  break;
			case BoostersData.BoosterType.AllAttackDef: data.AllDeffApply();  break;
			case BoostersData.BoosterType.AllAttackHp:	data.AllHPApply();  break;
			case BoostersData.BoosterType.AllAttackReg: data.AllRegApply();  break;
			case BoostersData.BoosterType.AllAttackSp: data.AllSpApply();  break;
			case BoostersData.BoosterType.EnergyRegen: data.TimeApplyEnergyRegen();  break;
			case BoostersData.BoosterType.RageRegen: data.TimeApplyRageRegen();  break;
			case BoostersData.BoosterType.EnergyMaxValue: data.TimeApplyEnergyMaxValue();  break;
			case BoostersData.BoosterType.BackPackSize: data.TimeApplyBackPackSize();  break;
			case BoostersData.BoosterType.SellPrice: data.TimeApplySellPrice();  break;
			case BoostersData.BoosterType.DropChance: data.TimeApplyDropChanceBonus();  break;
			case BoostersData.BoosterType.CaptureChance: data.TimeApplyCaptureChanceBonus();  break;
			case BoostersData.BoosterType.PvpShield: data.TimeApplyPvpShieldBonus();  break;
			default: break;
		}
	}

	public static void SetEndTimeBoost(int key)
	{
		BoostersData data = GetBoosterById(key);
		// Must cover the same types as ApplyTimeBoost; a type missing here would keep its timed
		// effect after the timer ends.
		switch (data.currentType)
		{
			case BoostersData.BoosterType.LevelPlayerExperience: data.TimeEndApplyLevelPlayerExperience(); break;
			case BoostersData.BoosterType.LevelMonsterExperience: data.TimeEndApplyLevelMonsterExperience(); break;
			case BoostersData.BoosterType.LevelGold: data.TimeEndApplyLevelGold(); break;
			case BoostersData.BoosterType.AllAttackAtk: data.AllEndAttackApply(); break;
			case BoostersData.BoosterType.AllAttackDef: data.AllEndDeffApply(); break;
			case BoostersData.BoosterType.AllAttackHp: data.AllEndHPApply(); break;
			case BoostersData.BoosterType.AllAttackReg: data.AllEndRegApply(); break;
			case BoostersData.BoosterType.AllAttackSp: data.AllEndSpApply(); break;
			case BoostersData.BoosterType.EnergyRegen: data.TimeEndApplyEnergyRegen(); break;
			case BoostersData.BoosterType.RageRegen: data.TimeEndApplyRageRegen(); break;
			case BoostersData.BoosterType.EnergyMaxValue: data.TimeEndApplyEnergyMaxValue(); break;
			case BoostersData.BoosterType.BackPackSize: data.TimeEndApplyBackPackSize(); break;
			case BoostersData.BoosterType.SellPrice: data.TimeEndApplySellPrice(); break;
			case BoostersData.BoosterType.DropChance: data.TimeEndApplyDropChanceBonus(); break;
			case BoostersData.BoosterType.CaptureChance: data.TimeEndApplyCaptureChanceBonus(); break;
			case BoostersData.BoosterType.PvpShield: data.TimeEndApplyPvpShieldBonus(); break;
			default: break;
		}
	}

	public static void ApplyBossBoost(int key)
	{
		BoostersData data = GetBoosterById(key);
		switch (data.currentType)
		{
			// Only the five AllAttack stats have boss variants; every other type falls through to
			// default and does nothing.
			case BoostersData.BoosterType.AllAttackAtk: data.AllAttackBossApply();  break;
			case BoostersData.BoosterType.AllAttackDef: data.AllDeffBossApply();  break;
			case BoostersData.BoosterType.AllAttackHp:	data.AllHPBossApply();  break;
			case BoostersData.BoosterType.AllAttackReg: data.AllRegBossApply();  break;
			case BoostersData.BoosterType.AllAttackSp: data.AllSpBossApply();  break;
			default: break;
		}
	}

	public static void ApplyEnemyBoost(int key)
	{
		BoostersData data = GetBoosterById(key);
		switch (data.currentType)
		{
			// The same five AllAttack stats as the boss variant, applied through the enemy-side
			// methods.
			case BoostersData.BoosterType.AllAttackAtk: data.AllAttackEnemyApply(); break;
			case BoostersData.BoosterType.AllAttackDef: data.AllDeffEnemyApply(); break;
			case BoostersData.BoosterType.AllAttackHp: data.AllHPEnemyApply(); break;
			case BoostersData.BoosterType.AllAttackReg: data.AllRegEnemyApply(); break;
			case BoostersData.BoosterType.AllAttackSp: data.AllSpEnemyApply(); break;
			default: break;
		}
	}
		
	public static void OnSetEndPvpShield()
	{
		// Every PvpShield booster is ended, not just the one whose timer ran out.
		List<BoostersData> endGuildBoosts = boosters.FindAll(x =>x.currentType == BoostersData.BoosterType.PvpShield);

		foreach (var boost in endGuildBoosts)
		{
			// Called for each PvpShield booster whether or not a castle boost uses it.
			GuildBoostSaveDataHelper.OnBoostTimeEnd(boost.boosterId);

			// booster_id is cast to int to compare with boosterId. RemoveAll then deletes all
			// castle boost entries for that booster.
			if (UserDataStorage.guildCastleBoosts.FindAll(x => (int)x.booster_id == boost.boosterId).Count > 0)
			{
				UserDataStorage.guildCastleBoosts.RemoveAll(x => (int)x.booster_id == boost.boosterId);
			}
		}
	}
}

/*
 * Describes one summon lot read from a table row and rolls monsters for it. The row constructor
 * fills the display, price, lock and chance settings, and it keeps in RarityValues only the rarity
 * pairs whose weight is nonzero. GetSummonedMonsters draws from those weights with a generator
 * seeded from the lot's save data. Pity counters in that save data push rolls away from the lowest
 * rarity tier and toward elite modifiers, and the method writes the counters and the next seed
 * back. The price, text and IsActual helpers read the same fields, plus player resources, level,
 * payments and booster bonuses, to show the lot and decide whether it is offered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[System.Serializable]
public class SummonData
{
	/// <summary>
	/// lot_id keys the localization texts, the booster bonus lookups and the per-lot save data used
	/// throughout.
	/// </summary>
	public int lot_id = 0;
	public int position = 0;
	public Color color;
	public Color monster_color;
	public Color bg_color;
	public string frame;
	public Color frame_color;
	public string sprite;

	public string prefab = string.Empty;
	public int summon_window_type;

	public string stand;
	public List<int> coverMonsters;
	public float coverMultiplier = 1.0f;

	public string helpType = string.Empty;
	public int helpId = 0;

	public ResourceType resource_type;
	/// <summary>
	/// Price tiers that GetPrice indexes from 1 through its num argument.
	/// </summary>
	public List<int> prices;

	public bool hasPrevPrice = false;
	public float prevPrice = 0;

	public bool invisible = false;
	public int summon_count;
    public bool first_time = false;
    public float time = 0.0f;

	/// <summary>
	/// A lock value of -1 turns that check off; IsActual compares the player against each lock that
	/// is set.
	/// </summary>
	private int LockMinArmyPower = -1;
	private int LockMaxArmyPower = -1;
	private int LockSlotId = -1;
	private int LockMinRank = -1;
	private int LockMaxRank = -1;

	/// <summary>
	/// The payment window is half-open: IsActual needs start_payment &lt;= total payments &lt;
	/// end_payment, so the defaults -1 and float.MaxValue let any total through.
	/// </summary>
	private float start_payment = -1f;
	private float end_payment = float.MaxValue;

	/// <summary>
	/// Maps a (current, max) rarity pair to its roll weight. The row constructor stores only pairs
	/// with a nonzero weight, so the rolls here never see a zero weight.
	/// </summary>
	private Dictionary<RarityPair,float> RarityValues = null;

	/// <summary>
	/// inborn_chance and megaevolve_chance are probabilities; the booster bonus is added before
	/// they go to Common.IsChance or are shown as whole percents.
	/// </summary>
	private float inborn_min = 0.0f;
	private float inborn_max = 0.0f;
	private float inborn_chance = 0.0f;
	private float megaevolve_chance = 0.0f;

	/// <summary>
	/// Pity settings. When weak_summoned_for_lot passes the interval, the lowest rarity tier is
	/// left out of that one roll and the interval grows by increase_step, clamped to the min-max
	/// range. increase_time_modifier is the number of seconds per point taken off the interval for
	/// time since the last summon. The elite set below works the same way for
	/// not_elite_summoned_for_lot and forces a gold inborn modifier.
	/// </summary>
	public int increase_interval_min = 0;
	public int increase_interval_max = 0;
	public int increase_step = 0;
	public int increase_time_modifier = 0;

	public int elite_increase_interval_min = 0;
	public int elite_increase_interval_max = 0;
	public int elite_increase_step = 0;
	public int elite_increase_time_modifier = 0;

	/// <summary>
	/// An id may be listed more than once, and each listing adds one more ticket for that monster
	/// in the weighted draw. Any listing lets the monster pass the can_summon, race, gender and
	/// class filters. forceForbiddenMonsters removes ids from both draws and from CanGetMonster.
	/// </summary>
	List<int> forceAllowedMonsters = new List<int>();
	List<int> forceForbiddenMonsters = new List<int>();

	/// <summary>
	/// Set from the lot_gold column; when it is true, IsActual hides the lot unless
	/// GameSettings.IS_GOLD_VERSION is set.
	/// </summary>
	bool IsOnlyGoldVersionLot;

	public bool hasEssenceSale = true;
	public ResourceType essenceSaleResource;

	/// <summary>
	/// Fraction taken off the price when the essence sale applies: GetPrice multiplies by 1 minus
	/// this value, and GetInfoString shows it as a whole percent.
	/// </summary>
	float _essencePriceMultipl = 1.0f; 
	public float essencePriceMultipl
	{
		get { return _essencePriceMultipl; }
		set { _essencePriceMultipl = value; }
	}

	public bool isSpecialOffer = false;

	/// <summary>
	/// Leaves every field at its initializer, so RarityValues, prices and coverMonsters stay null
	/// until Clone or a caller fills them.
	/// </summary>
	public SummonData()
	{
	}

	/// <summary>
	/// Walks the row's columns by name, so the result does not depend on column order. Any column
	/// not named below is read as a rarity weight if its name parses as a pair. Columns read with
	/// Int32.Parse must hold an integer, and an empty cell there throws.
	/// </summary>
	public SummonData(MyDataRow row)
	{
		// Set before the loop so that a row without a summon_window_type column keeps type 1.
		summon_window_type = 1;
		Dictionary<RarityPair, float> rp = new Dictionary<RarityPair, float>();

		for (int i = 0; i < row.ItemArray.Length; i++)
		{
			string name = row.Columns[i];
			string data = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;
			switch (name)
			{
			case "id":
				lot_id = Int32.Parse (data);
				break;
			case "position" :
				position = Int32.Parse (data);
				break;
			case "color":
				color = MyUtil.ColorByString (data);
				break;
			case "monster_color":
				monster_color = MyUtil.ColorByString (data);
				break;
			case "bg_color":
				bg_color = MyUtil.ColorByString (data);
				break;
			case "frame":
				frame = data;
				break;
			case "frame_color":
				frame_color = MyUtil.ColorByString (data);
				break;
			case "sprite":
				sprite = data;
				break;
			case "summon_window_type":
				summon_window_type = Int32.Parse (data);
				break;
			case "prefab":
				prefab = data;
				break;
			case "stand":
				stand = data;
				break;
			case "cover_monsters":
				coverMonsters = MyUtil.StringToIntList (data);
				break;
			case "cover_multiplier" :
				coverMultiplier = MyUtil.ParseStringToFloat (data);
				break;
			case "help_type":
				helpType = data;
				break;
			case "help_id":
				// An empty help_id cell gives 0 instead of throwing.
				helpId = data != string.Empty ? Int32.Parse (data) : 0;
				break;
			case "essence_type":
				// hasEssenceSale starts true and is only ever ANDed, so an empty essence_type or
				// essence_sale cell turns the sale off for good, whichever of the two columns
				// comes first.
				hasEssenceSale = hasEssenceSale && data != string.Empty;
				if (hasEssenceSale)
				{
					essenceSaleResource = UserDataStorage.GetResourceTypeByString (data);
				}
				break;
			case "essence_sale":
				hasEssenceSale = hasEssenceSale && data != string.Empty;
				if (hasEssenceSale)
				{
					essencePriceMultipl = MyUtil.ParseStringToFloat (data);
				}
				break;
			case "prev_price":
				// prevPrice is parsed only when the cell has text, and hasPrevPrice records
				// whether it did.
				hasPrevPrice = data != string.Empty;
				if (hasPrevPrice)
				{
					prevPrice = MyUtil.ParseStringToFloat (data);
				}
				break;
			case "lot_gold":
				// Only the exact text "1" counts as true, here and in the other flag columns.
				IsOnlyGoldVersionLot = data == "1";
				break;
			case "summon_count":
				summon_count = Int32.Parse (data);
				break;
			case "prices":
				prices = MyUtil.StringToIntList (data);
				break;
			case "resource_type":
				resource_type = UserDataStorage.GetResourceTypeByString (data);
				break;
			case "special_offer":
				isSpecialOffer = data == "1";
				break;
			case "first_time":
				first_time = data == "1";
				break;
			case "time":
				time = MyUtil.ParseStringToFloat (data);
				break;
			case "type":
				// The same cell is parsed three times, for classes, genders and races, so one type
				// string can set all three filters.
				modulateClassList = MonsterData.GetClassListByString (data);
				modulateGenderList = MonsterData.GetGenderListByString (data);
				modulateRaceList = MonsterData.GetRaceListByString (data);
				break;
			case "start_payment":
				// Empty payment bounds fall back to the open defaults, -1 and float.MaxValue.
				start_payment = (data != string.Empty) ? MyUtil.ParseStringToFloat (data) : -1f;
				break;
			case "end_payment":
				end_payment = (data != string.Empty) ? MyUtil.ParseStringToFloat (data) : float.MaxValue;
				break;
			case "invisible":
				invisible = data == "1";
				break;
			case "lock_max_rank":
				// An empty lock cell gives -1, which turns that lock off.
				LockMaxRank = (data != string.Empty) ? Int32.Parse (data) : -1;
				break;
			case "lock_min_rank":
				LockMinRank = (data != string.Empty) ? Int32.Parse (data) : -1;
				break;
			case "lock_slot_id":
				LockSlotId = (data != string.Empty) ? Int32.Parse (data) : -1;
				break;
			case "lock_min_army_power":
				LockMinArmyPower = (data != string.Empty) ? Int32.Parse (data) : -1;
				break;
			case "lock_max_army_power":
				LockMaxArmyPower = (data != string.Empty) ? Int32.Parse (data) : -1;
				break;
			case "inborn_min" :
				inborn_min = MyUtil.ValueToFloat (data);
				break;
			case "inborn_max" :
				inborn_max = MyUtil.ValueToFloat (data);
				break;
			case "inborn_chance" :
				inborn_chance = MyUtil.ValueToFloat (data);
				break;
			case "megaevolve_chance":
				megaevolve_chance = MyUtil.ValueToFloat (data);
				break;
			case "increase_interval_min":
				increase_interval_min = Int32.Parse (data);
				break;
			case "increase_interval_max":
				increase_interval_max = Int32.Parse (data);
				break;
			case "increase_step":
				increase_step = Int32.Parse (data);
				break;
			case "increase_time_modifier":
				increase_time_modifier = Int32.Parse (data);
				break;
			case "elite_increase_interval_min":
				elite_increase_interval_min = Int32.Parse (data);
				break;
			case "elite_increase_interval_max":
				elite_increase_interval_max = Int32.Parse (data);
				break;
			case "elite_increase_step":
				elite_increase_step = Int32.Parse (data);
				break;
			case "elite_increase_time_modifier":
				elite_increase_time_modifier = Int32.Parse (data);
				break;
			case "force_allowed_monsters":
				forceAllowedMonsters = new List<int> (MyUtil.IntListFromString (data));
				break;
			case "force_forbidden_monsters":
				forceForbiddenMonsters = new List<int> (MyUtil.IntListFromString (data));
				break;
			default:
				// A column named like "rar_2-5" becomes cur 2, max 5, with its cell as the weight.
				// Names that do not parse leave a zero pair, which this check rejects.
				var pair = GetRarityPair (name);
				if ((int)pair.cur_rarity > 0 && (int)pair.max_rarity > 0)
				{
					float chance = MyUtil.ValueToFloat (data);
					rp.Add (pair, chance);
				}
				break;
			}
		}

		// Pairs with a zero weight are dropped here, so RarityValues holds only pairs that can be
		// rolled.
		List<RarityPair> sortedrp = new List<RarityPair> ();
		foreach (var pair in rp)
		{
			if (pair.Value != 0f)
			{
				sortedrp.Add (pair.Key);				
			}
		}

		// Orders the kept pairs by max_rarity before they are copied into RarityValues.
		sortedrp.Sort ((x, y) => 
		{
			int xsum = (int)x.max_rarity; 
			int vxsum = (int)x.max_rarity; 
			int ysum = (int)y.max_rarity; 
			int vysum = (int)y.max_rarity;
			int comp = xsum.CompareTo (ysum);
			if(comp == 0)
				return vxsum.CompareTo (vysum);
			else
				return comp;
		});

		RarityValues = new Dictionary<RarityPair, float> ();
		foreach (var pair in sortedrp)
		{
			RarityValues.Add (pair, rp [pair]);
		}
	}

	/// <summary>
	/// Strips "rar_", splits on '-', and parses both halves. If either half fails to parse, the
	/// returned pair keeps its default values, and the constructor's &gt;0 check discards it.
	/// </summary>
	static RarityPair GetRarityPair(string pair_string)
	{
		pair_string = pair_string.Replace ("rar_", string.Empty);
		string[] rarities = pair_string.Split ('-');
		int first = 0;
		int second = 0;
		RarityPair result = new RarityPair();
		if (Int32.TryParse (rarities [0], out first) && Int32.TryParse (rarities [1], out second))
		{
			result.cur_rarity = (MonsterData.Rarity)first;
			result.max_rarity = (MonsterData.Rarity)second;
		}

		return result;
	}

	[System.ObsoleteAttribute]
	public SummonData Clone()
	{
		SummonData res = new SummonData ();

		res.lot_id = lot_id;
		res.position = position;
		res.color = color;
		res.monster_color = monster_color;
		res.bg_color = bg_color;
		res.frame = frame;
		res.frame_color = frame_color;
		res.sprite = sprite;
		res.summon_window_type = summon_window_type;
		res.prefab = prefab;
		res.stand = stand;
		res.coverMonsters = new List<int>(coverMonsters.ToArray());
		res.coverMultiplier = coverMultiplier;
		res.helpType = helpType;
		res.helpId = helpId;
        res.IsOnlyGoldVersionLot = IsOnlyGoldVersionLot;
		res.summon_count = summon_count;
		res.prices = new List<int> (prices.ToArray ());
		res.hasPrevPrice = hasPrevPrice;
		res.prevPrice = prevPrice;
		res.resource_type = resource_type;
		res.isSpecialOffer = isSpecialOffer;
		res.hasEssenceSale = hasEssenceSale;
		res.essencePriceMultipl = essencePriceMultipl;
		res.essenceSaleResource = essenceSaleResource;
		res.first_time = first_time;
		res.time = time;
		res.modulateRaceList = modulateRaceList.ConvertAll (x => x);
		res.modulateClassList = modulateClassList.ConvertAll (x => x);
		res.modulateGenderList = modulateGenderList.ConvertAll (x => x);
		res.start_payment = start_payment;
		res.end_payment = end_payment;
		res.invisible = invisible;
		res.LockMaxRank = LockMaxRank;
		res.LockMinRank = LockMinRank;
		res.LockSlotId = LockSlotId;
		res.LockMinArmyPower = LockMinArmyPower;
		res.LockMaxArmyPower = LockMaxArmyPower;

		res.RarityValues = new Dictionary<RarityPair, float> ();
		foreach (var rarPair in RarityValues)
		{
			res.RarityValues.Add (rarPair.Key, rarPair.Value);
		}
		res.inborn_min = inborn_min;
		res.inborn_max = inborn_max;
		res.inborn_chance = inborn_chance;
		res.megaevolve_chance = megaevolve_chance;
		res.increase_interval_min = increase_interval_min;
		res.increase_interval_max = increase_interval_max;
		res.increase_step = increase_step;
		res.increase_time_modifier = increase_time_modifier;
		res.elite_increase_interval_min = elite_increase_interval_min;
		res.elite_increase_interval_max = elite_increase_interval_max;
		res.elite_increase_step = elite_increase_step;
		res.elite_increase_time_modifier = elite_increase_time_modifier;

		return res;
	}

	/// <summary>
	/// Picks monsters from coverMonsters at random with no repeats inside one pass over the list,
	/// starting a new pass when it runs out. Example: with 3 cover ids and count 5 the result holds
	/// 3 distinct ids, then 2 more from a fresh shuffle. An empty coverMonsters gives an empty
	/// result.
	/// </summary>
	public List<MonsterData> GetCoverMonsters(int count)
	{
		var res = new List<MonsterData> ();
		// The Count check ends the outer loop on an empty list, since i would otherwise never
		// advance.
		for (int i = 0; i < count && coverMonsters.Count > 0;)
		{
			var tempList = new List<int> (coverMonsters.ToArray ());
			int j = 0;
			while (tempList.Count > 0 && i < count)
			{
				int index = UnityEngine.Random.Range (0, tempList.Count);
				var id = tempList [index];
				tempList.RemoveAt (index);
				res.Add (MonsterDataHelper.GetMonsterDataById (id));
				j++;
			}
			i += coverMonsters.Count;
		}

		return res;
	}

	/// <summary>
	/// calcCount counts nested recalculations: an outside call resets it to 0, and each recursive
	/// call with recalculating true adds one. This caps the retries before the fallback.
	/// </summary>
	int calcCount = 0;
	/// <summary>
	/// Rolls count monsters, or summon_count when count is -1. Each pass picks a rarity pair by
	/// weight, then a monster of that pair, then maybe elite modifiers. A pass that finds no
	/// monster, or breaks the last-slot rule, is rolled again. The rarity and monster draws use one
	/// System.Random seeded from the save data.
	/// </summary>
	public List<MonsterData> GetSummonedMonsters(int count = -1, bool recalculating = false)
	{
		if (recalculating)
		{
			calcCount++;
		}
		else
		{
			calcCount = 0;
		}

		if (count == -1)
		{
			count = summon_count;
		}

		List<MonsterData> _summoned = new List<MonsterData> ();

		SummonSaveDataObscured saveData = GetSaveData();
		saveData.InitNewDataBeforeSummon();
        Debug.Log(saveData.ToString() + ", seed: " + saveData.seed);
		// The draw sequence depends only on the stored seed, which is replaced only when a full
		// result is returned.
		int seed = saveData.seed + 123;

		System.Random rand = new System.Random (seed);

		List<KeyValuePair<RarityPair, float>> rarityValuesList = new List<KeyValuePair<RarityPair, float>> ();
		List<RarityPair> rarityPairs = new List<RarityPair>(RarityValues.Keys);
		rarityPairs.Sort(SortRarityPairs);

		int iter = 0;

		// The lowest rarity tier is the smallest cur+max sum; for pairs (1,3) and (2,4) it is 4.
		// RarityValues must hold at least one pair here.
		int min_rar_sum = (int)rarityPairs[0].cur_rarity + (int)rarityPairs[0].max_rarity;
		List<RarityPair> emptyRarityPairs = new List<RarityPair> ();
		//Summon cycle
		for (int i = 0; i < count; i++)
		{
			iter++;
			// iter counts every pass, retries included, so one call makes at most 15 passes and
			// returns at most 15 monsters before the shortfall path below runs.
			if (iter > 15)
				break;

			// These snapshots let restorePity undo this pass's counter and date changes when the
			// pass is rolled again.
			var prevWeakSummoned = saveData.weak_summoned_for_lot;
			var prevNotEliteSummoned = saveData.not_elite_summoned_for_lot;
			var prevIncreaseInterval = saveData.increase_interval;
			var prevEliteIncreaseInterval = saveData.elite_increase_interval;
			var prevDateLastSummon = saveData.date_last_summon;
			// A retried roll puts the pity state back as it was before this pass.
			Action restorePity = () => {
				saveData.weak_summoned_for_lot = prevWeakSummoned;
				saveData.not_elite_summoned_for_lot = prevNotEliteSummoned;
				saveData.increase_interval = prevIncreaseInterval;
				saveData.elite_increase_interval = prevEliteIncreaseInterval;
				saveData.date_last_summon = prevDateLastSummon;
			};

			// Time since the last summon shortens the weak interval. With increase_time_modifier
			// 60 and 250 seconds passed, 250 / 60 = 4 is subtracted, then the value is clamped to
			// its range. The elite interval below works the same way.
			saveData.increase_interval -= GetIncreaseIntervalMinusForTimePassed();
			saveData.increase_interval = Mathf.Clamp (saveData.increase_interval, increase_interval_min, increase_interval_max);

			saveData.elite_increase_interval -= GetEliteIncreaseIntervalMinusForTimePassed();
			saveData.elite_increase_interval = Mathf.Clamp (saveData.elite_increase_interval, elite_increase_interval_min, elite_increase_interval_max);

			saveData.date_last_summon = System.DateTime.Now;

			// randomizer is -1, 0 or 1. It shifts both thresholds by one randomizer constant, so a
			// pity trigger can fire a pass early or late.
			int randomizer = rand.Next(0, 3) - 1;
			int increase_interval_randomizer = Constants.IncreaseIntervalRandomizer * randomizer;
			int elite_increase_interval_randomizer = Constants.EliteIncreaseIntervalRandomizer * randomizer;
			bool changedToWeak = false;
			bool changedToElite = false;

			// Example: weak counter 10, interval 10 and a randomizer term of +2 give 12 > 10. The
			// counter resets, the interval grows by increase_step, and this pass leaves out the
			// lowest tier.
			if(saveData.weak_summoned_for_lot + increase_interval_randomizer > saveData.increase_interval)
			{
				saveData.weak_summoned_for_lot = 0;
				saveData.increase_interval += increase_step;
				saveData.increase_interval = Mathf.Clamp(saveData.increase_interval, increase_interval_min, increase_interval_max);

				changedToWeak = true;
			}

			// Crossing the elite threshold resets the elite counter and grows its interval. It
			// also marks this pass, so the picked monster gets a gold inborn modifier.
			if(saveData.not_elite_summoned_for_lot + elite_increase_interval_randomizer > saveData.elite_increase_interval)
			{
				string debugString = string.Format ("SummonSaveData. not_elite_summoned_for_lot: {0}, elite_increase_interval_randomizer: {1}, elite_increase_interval: {2}", saveData.not_elite_summoned_for_lot, elite_increase_interval_randomizer, saveData.elite_increase_interval);

				saveData.not_elite_summoned_for_lot = 0;
				saveData.elite_increase_interval += elite_increase_step;
				saveData.elite_increase_interval = Mathf.Clamp(saveData.elite_increase_interval, elite_increase_interval_min, elite_increase_interval_max);

				changedToElite = true;
			}

			// Both counters count this pass after any reset, so a pass that reset a counter leaves
			// it at 1.
			saveData.weak_summoned_for_lot++;
			saveData.not_elite_summoned_for_lot++;

			// The weights are rebuilt from RarityValues on every pass, so leaving out the lowest
			// tier affects only this pass.
			rarityValuesList = new List<KeyValuePair<RarityPair, float>> ();
			rarityPairs = new List<RarityPair>(RarityValues.Keys);
			rarityPairs.Sort(SortRarityPairs);

			min_rar_sum = (int)rarityPairs[0].cur_rarity + (int)rarityPairs[0].max_rarity;

			if (changedToWeak)
			{
				// Walks backward so that RemoveAt never shifts an index not yet visited. If only
				// one pair is left, it stays, with a warning, so the list never goes empty here.
				for (int index = rarityPairs.Count - 1; index > -1; index--)
				{
					int min_value = (int)rarityPairs[index].cur_rarity + (int)rarityPairs[index].max_rarity;
					if (min_value == min_rar_sum)
					{
						if (rarityPairs.Count > 1)
							rarityPairs.RemoveAt (index);
						else
						{
							Debug.LogWarning ("rarityPairs for summon lot " + lot_id + ". cant remove min_rar_sum == " + min_rar_sum + ". Count == 1");
							break;
						}
					}
				}
			}

			// Builds cumulative weights: pairs A 0.7 and B 0.3 become A 0.7 and B 1.0, with sum
			// 1.0. Pairs found empty earlier in this call are skipped.
			float sum = 0f;
			foreach (RarityPair pair in rarityPairs)
			{
				if (RarityValues [pair] > 0f && !emptyRarityPairs.Contains (pair))
				{
					rarityValuesList.Add (new KeyValuePair<RarityPair, float> (pair, sum + RarityValues [pair]));
					sum += RarityValues [pair];
				}
			}

			// When every pair is excluded nothing can be rolled, so the loop ends and the
			// shortfall path handles the missing monsters.
			if (rarityValuesList.Count == 0)
				break;

			// The first entry whose cumulative value exceeds the roll wins: a roll of 0.85 against
			// A 0.7 and B 1.0 picks B. If no entry exceeds the roll, the first entry is kept.
			float randomRar = MyUtil.RandomFloat (rand, 0f, sum);
			RarityPair bingoRarity = rarityValuesList [0].Key;
			int index2 = 0;
			while (index2 < rarityValuesList.Count)
			{
				if (rarityValuesList [index2].Value > randomRar)
				{
					bingoRarity = rarityValuesList [index2].Key;
					break;
				}
				else
				{
					index2++;
				}
			}

			// A candidate must match the pair exactly, not already be in this result, not be
			// forbidden or a warlord, and be summonable or force-allowed. Each filter that follows
			// applies only when its list is set, and force-allowed ids pass each one. Without a
			// class list, only MonsterDataHelper.availableClasses are allowed.
			var monstersList = MonsterDataHelper.MonstersList.FindAll (x => (x.rarity == bingoRarity.cur_rarity && x.max_rarity == bingoRarity.max_rarity && !_summoned.ConvertAll (y => y.monster_id).Contains (x.monster_id) && !forceForbiddenMonsters.Contains (x.monster_id) && !x.IsWarlord && (x.can_summon || forceAllowedMonsters.Contains (x.monster_id))));
			if (modulateRaceList.Count > 0)
			{
				monstersList = monstersList.FindAll (x => (modulateRaceList.Contains (x.race) || forceAllowedMonsters.Contains (x.monster_id)));
			}
			if (modulateGenderList.Count > 0)
			{
				monstersList = monstersList.FindAll (x => (modulateGenderList.Contains (x.gender) || forceAllowedMonsters.Contains (x.monster_id)));
			}
			if (modulateClassList.Count > 0)
			{
				monstersList = monstersList.FindAll (x => (modulateClassList.Contains (x.monster_class) || forceAllowedMonsters.Contains (x.monster_id)));
			}
			else
			{
				monstersList = monstersList.FindAll (x => (MonsterDataHelper.availableClasses.Contains (x.monster_class) || forceAllowedMonsters.Contains (x.monster_id)));
			}

			//small fix for situations when current list of available monsters is empty - remove rarity from roll and try again
			if (monstersList.Count == 0)
			{
				string warn = "No monsters with cur_rarity = " + bingoRarity.cur_rarity + " and max_rarity = " + bingoRarity.max_rarity;
				if (modulateRaceList.Count > 0)
				{
					warn += ". And Races: ";
					foreach (var race in modulateRaceList)
					{
						warn += race + ", ";
					}
				}
				if (modulateClassList.Count > 0)
				{
					warn += ". And Classes: ";
					foreach (var mClass in modulateClassList)
					{
						warn += mClass + ", ";
					}
				}
				Debug.LogError (warn);

				sum = 0f;
				// This rebuilds the cumulative list without the empty rarity, and the rarity is
				// kept out of later passes of this call.
				emptyRarityPairs.Add (bingoRarity);
				rarityValuesList = rarityValuesList.FindAll (x => !(x.Key.max_rarity == bingoRarity.max_rarity && x.Key.cur_rarity == bingoRarity.cur_rarity));
				for (int j = 0; j < rarityValuesList.Count; j++)
				{
					rarityValuesList [j] = new KeyValuePair<RarityPair, float> (rarityValuesList [j].Key, sum + RarityValues [rarityValuesList [j].Key]);
					sum += RarityValues [rarityValuesList [j].Key];
				}

				// Restoring the counters and stepping i back makes the retry a new pass with the
				// empty pair excluded, and iter still counts it.
				restorePity();
				i--;
				continue;
			}

			var pre_monstersList = new List<MonsterData> ();
			//Fill list with increased chances
			foreach (var pre_mon in monstersList)
			{
				// Duplicates in forceAllowedMonsters act as weights: an id listed three times gets
				// three entries here, so it is three times as likely as an unlisted candidate.
				var force_count = forceAllowedMonsters.FindAll (x => x == pre_mon.monster_id).Count;
				if (force_count < 1)
					force_count = 1;

				for (int k = 0; k < force_count; k++)
				{
					pre_monstersList.Add (pre_mon);
				}
			}

			int bingoIndex = rand.Next (0, pre_monstersList.Count);

			MonsterData tempMonsterData = pre_monstersList [bingoIndex];
			MonsterData monsterData = MonsterDataHelper.GetMonsterDataById (tempMonsterData.monster_id);

			// Last-slot rule: this applies when the weak interval is at or below count and a tier
			// above the lowest exists. A result made only of lowest-tier monsters is then not
			// accepted, and the last pass is rolled again with the counters restored. Example:
			// count 3, with all three picks at tier sum 4 while a sum-6 pair exists, gives a
			// retry.
			if (i == count - 1 && saveData.increase_interval <= count)
			{
				bool allSame = false;

				bool increase = false;

				for (int j = 0; j < rarityPairs.Count; j++)
				{
					int min_value = (int)rarityPairs[j].cur_rarity + (int)rarityPairs[j].max_rarity;
					if (min_value > min_rar_sum)
					{
						increase = true;
						break;
					}
				}

				if (increase)
				{
					allSame = (int)monsterData.rarity + (int)monsterData.max_rarity == min_rar_sum;

					foreach (MonsterData mon in _summoned)
					{
						allSame = allSame && (int)mon.rarity + (int)mon.max_rarity == min_rar_sum;
					}

					if (allSame)
					{
						sum = 0f;
						rarityValuesList = rarityValuesList.FindAll (x => (int)x.Key.cur_rarity + (int)x.Key.max_rarity == min_rar_sum);
						for (int j = 0; j < rarityValuesList.Count; j++)
						{
							rarityValuesList [j] = new KeyValuePair<RarityPair, float> (rarityValuesList [j].Key, sum + RarityValues [rarityValuesList [j].Key]);
							sum += RarityValues [rarityValuesList [j].Key];
						}
						restorePity();
						i--;
						continue;
					}
				}
			}

			// Both chances add the same booster bonus for this lot. The inborn roll, or a crossed
			// elite threshold, gives a gold inborn modifier. Otherwise a second roll with a
			// different second argument gives a non-gold one, but only to monsters that can
			// evolve.
			float chance_1 = inborn_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
			float chance_2 = megaevolve_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
			if (Common.IsChance (chance_1, seed + monsterData.monster_id) || changedToElite)
			{
				var inborn = monsterData.CreateFullMegaEvolveInbornModifier (withEvo:false, withGold:true);
				monsterData.ApplyInbornModifiers (inborn);
			}
			else if (Common.IsChance (chance_2, seed + monsterData.monster_id * 34))
			{
				if(monsterData.CanEvolveTo())
				{
					var inborn = monsterData.CreateFullMegaEvolveInbornModifier (withEvo:false, withGold:false);
					monsterData.ApplyInbornModifiers (inborn);
				}
			}

			// Every monster goes through ResetBuffsAndHealth(true) before it is added.
			monsterData.ResetBuffsAndHealth (true);
			_summoned.Add (monsterData);
		}

		// Elite guarantee: this applies when the elite interval is at or below count and no
		// summoned monster above the lowest tier has a gold inborn modifier. The highest-tier
		// monster then gets one. The sort is descending by cur+max, so _summoned[0] is that
		// monster.
		if (saveData.elite_increase_interval <= count)
		{
			var elite = _summoned.Find (x => (int)x.rarity + (int)x.max_rarity > min_rar_sum && x.HasInbornModifierType (ModifierType.GOLD));
			if (elite == null)
			{
				Debug.LogWarning (saveData.lot_id + ": Calculated without any elite modifiers. Assighn elite");

				_summoned.Sort ((x, y) => {
					int xsum = (int)x.rarity + (int)x.max_rarity;
					int ysum = (int)y.rarity + (int)y.max_rarity;
					return ysum.CompareTo (xsum);
				});

				var inborn = _summoned[0].CreateFullMegaEvolveInbornModifier (withEvo:false, withGold:true);
				_summoned[0].ApplyInbornModifiers (inborn);
			}
		}


		// A short result is recalculated up to five times through recursion, then replaced by
		// GetRandomAvailableMonsters.
		if (_summoned.Count < count)
		{
			if (calcCount < 5)
				return GetSummonedMonsters (count, true);
			else
				return GetRandomAvailableMonsters (count);
		}

		// Shuffling hides the order left by the elite sort and the passes. The stored seed is then
		// replaced by the first value of a generator seeded with it, so the next call rolls
		// differently.
		_summoned.Shuffle ();
		saveData.seed = new System.Random(saveData.seed).Next(); //Make random seed for next calc
		return _summoned;
	}

	/// <summary>
	/// Fallback draw that ignores weights, pity and the stored seed. It picks count monsters with
	/// an unseeded generator from every candidate whose pair is in RarityValues, allows repeats,
	/// and gives each one a gold inborn modifier. When there are no candidates, it returns an empty
	/// list.
	/// </summary>
	private List<MonsterData> GetRandomAvailableMonsters(int count)
	{
		List<MonsterData> resultList = new List<MonsterData> ();
		List<MonsterData> availableMonsters = new List<MonsterData> ();
		List<RarityPair> rarityPairList = new List<RarityPair> (RarityValues.Keys);

		foreach (var mon in MonsterDataHelper.MonstersList)
		{
			if (rarityPairList.Contains (new RarityPair (mon.rarity, mon.max_rarity)) && !mon.IsWarlord && !forceForbiddenMonsters.Contains (mon.monster_id))
			{
				if (forceAllowedMonsters.Contains (mon.monster_id) || mon.can_summon)
				{
					availableMonsters.Add (mon);
				}
			}
		}

		if (modulateRaceList.Count > 0)
		{
			availableMonsters = availableMonsters.FindAll (x => (modulateRaceList.Contains (x.race) || forceAllowedMonsters.Contains (x.monster_id)));
		}
		if (modulateGenderList.Count > 0)
		{
			availableMonsters = availableMonsters.FindAll (x => (modulateGenderList.Contains (x.gender) || forceAllowedMonsters.Contains (x.monster_id)));
		}
		if (modulateClassList.Count > 0)
		{
			availableMonsters = availableMonsters.FindAll (x => (modulateClassList.Contains (x.monster_class) || forceAllowedMonsters.Contains (x.monster_id)));
		}
		else
		{
			availableMonsters = availableMonsters.FindAll (x => (MonsterDataHelper.availableClasses.Contains (x.monster_class) || forceAllowedMonsters.Contains (x.monster_id)));
		}

		if (availableMonsters.Count > 0)
		{
			System.Random rand = new System.Random ();

			for (int i = 1; i <= count; i++)
			{
				int bingoIndex = rand.Next (0, availableMonsters.Count);
				MonsterData monsterData = MonsterDataHelper.GetMonsterDataById (availableMonsters [bingoIndex].monster_id);
				var inborn = monsterData.CreateFullMegaEvolveInbornModifier (withEvo:false, withGold:true);
				monsterData.ApplyInbornModifiers (inborn);
				resultList.Add (monsterData);
			}
			return resultList;
		}

		return resultList;
	}

	public string GetName()
	{
		// The key is "#summon_item_" + lot id + "_name", so lot 7 reads "#summon_item_7_name".
		return Localization.instance.Get ("#summon_item_" + lot_id + "_name");
	}

	/// <summary>
	/// Raises the number in every "[grade_N]" tag in incStr by the lot's booster rank bonus.
	/// Numbers are replaced from highest to lowest so that a value already raised is not raised
	/// again. With grades 1 and 2 and a bonus of 1, grade_2 becomes grade_3 first, then grade_1
	/// becomes grade_2. With no bonus, the text is returned unchanged.
	/// </summary>
	private string MakeUpdateGrades(string incStr){
		string retStr = incStr;

		var inbornGrade = (int)UserDataStorage.boosterBonuses.getSummonLockRankUp (lot_id);
		if (inbornGrade != 0) {
			// Each split piece starts right after a "[grade_" marker, and the text before its
			// first ']' is the number. Pieces without a ']' are skipped.
			String[] formLow = incStr.Split (new string[]{ "[grade_" }, StringSplitOptions.RemoveEmptyEntries);
			var gradeNumbers = new List<int>();
			foreach (string block in formLow) {

				int endIndexInBlock = block.IndexOf (']');
				if (endIndexInBlock < 0)
					continue;
				string gradeStr = block.Substring (0, endIndexInBlock);
				int grade = -1;
				Int32.TryParse (gradeStr, out grade);
				if(grade != -1)
					gradeNumbers.Add (grade);
			}
			gradeNumbers.Sort ((int x, int y) => {
				return -1 * x.CompareTo(y);
			});
			foreach(int grade in gradeNumbers){
				retStr = retStr.Replace ("grade_" + grade, "grade_" + (grade + inbornGrade));
			}
		}
		return retStr;
	}

	public string GetFullDescription()
	{
		float chance_1 = inborn_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		float chance_2 = megaevolve_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		// Placeholders: the two chances become whole percents truncated toward zero (0.25 gives
		// 25%), and %val% becomes the player's current count of the lot's resource.
		string res = Localization.instance.Get ("#summon_item_" + lot_id + "_description");
		res = res.Replace ("%inbornChance%", ((int)(chance_1 * 100)).ToString () + "%");
		res = res.Replace ("%megaeChance%", ((int)(chance_2 * 100)).ToString () + "%");
		res = res.Replace ("%val%", UserDataStorage.GetResourceCount (resource_type) + string.Empty);
		res = MakeUpdateGrades (res);
		return res;
	}

	public string GetGradeDescription()
	{
		// Only grade tags are adjusted here; no chance placeholders are replaced.
		string res = Localization.instance.Get ("#summon_item_" + lot_id + "_grades");
		return MakeUpdateGrades (res);
	}

	public string GetMonstersDescription()
	{
		float chance_1 = inborn_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		float chance_2 = megaevolve_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		// Replaces both chance placeholders with truncated whole percents, then adjusts grade
		// tags; the two methods below do the same with other text keys.
		string res = Localization.instance.Get ("#summon_monsters_" + lot_id + "_description");
		res = res.Replace ("%inbornChance%", ((int)(chance_1 * 100)).ToString () + "%");
		res = res.Replace ("%megaeChance%", ((int)(chance_2 * 100)).ToString () + "%");
		res = MakeUpdateGrades (res);
		return res;
	}

	public string GetMonstersChancelessDescription()
	{
		float chance_1 = inborn_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		float chance_2 = megaevolve_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		string res = Localization.instance.Get ("#summon_monsters_" + lot_id + "_description_chanceless");
		res = res.Replace ("%inbornChance%", ((int)(chance_1 * 100)).ToString () + "%");
		res = res.Replace ("%megaeChance%", ((int)(chance_2 * 100)).ToString () + "%");
		res = MakeUpdateGrades (res);
		return res;
	}

	public string GetMonstersChanceDescription()
	{
		float chance_1 = inborn_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		float chance_2 = megaevolve_chance + UserDataStorage.boosterBonuses.getSummonEliteChanceBonus(lot_id);
		string res = Localization.instance.Get ("#summon_monsters_" + lot_id + "_description_chance");
		res = res.Replace ("%inbornChance%", ((int)(chance_1 * 100)).ToString () + "%");
		res = res.Replace ("%megaeChance%", ((int)(chance_2 * 100)).ToString () + "%");
		res = MakeUpdateGrades (res);
		return res;
	}

	SummonSaveDataObscured GetSaveData()
	{
		// Every lookup goes through InitNewDataBeforeSummon, so each caller reads the lot's save
		// data after the same preparation.
		var saveData = UserDataStorage.GetSummonSaveData (lot_id);
		saveData.InitNewDataBeforeSummon();
		return saveData;
	}

	public string GetMonstersTitle()
	{
		return GetName ();
	}

	/// <summary>
	/// Picks price tier num, which is 1-based and capped at the number of tiers, and applies the
	/// essence discount. Only essence resource types multiply by the summon count. Example: prices
	/// 100 and 450, num 2, discount 0.2 and a non-essence resource give 450 * 0.8 * 1 = 360.
	/// </summary>
	public float GetPrice(int num = 1, int summonNum = -1, bool countEssence = true)
	{
		// The discount needs the sale flag and at least one unit of the sale resource; passing
		// countEssence false prices without it.
		bool useEssence = hasEssenceSale && UserDataStorage.GetResourceCount (essenceSaleResource) > 0;
		float mult = (useEssence && countEssence) ? 1f - essencePriceMultipl : 1f;

		if (num > prices.Count)
			num = prices.Count;

		if (summonNum == -1)
			summonNum = summon_count;

		if (resource_type != ResourceType.ESSENCE && 
			resource_type != ResourceType.ESSENCE_BLUE && 
			resource_type != ResourceType.ESSENCE_GOLD && 
			resource_type != ResourceType.ESSENCE_GREEN && 
			resource_type != ResourceType.ESSENCE_RED)
		{
			summonNum = 1;
		}

		// The result is rounded to a whole number and returned as a float.
		return Mathf.RoundToInt (prices[num - 1] * mult * summonNum);
	}

	public string GetPrevPriceString()
	{
		string font_icon = UserDataStorage.GetFontSpriteByResourceType (resource_type);
		// prevPrice is shown as stored, without the essence discount.
		string s = prevPrice.ToString () + font_icon;
		return s;
	}

	public string GetPriceString(int num = 1)
	{
		string font_icon = UserDataStorage.GetFontSpriteByResourceType (resource_type);
		// Uses GetPrice with the lot's default summon count and the essence discount, cut to an
		// integer.
		string s = ((int)GetPrice (num)).ToString () + font_icon;
		return s;
	}

	public float GetTimeRemains()
	{
		// A time of 0 marks a lot without a time limit.
		if (time == 0.0f)
		{
			return 0;
		}

		var saveData = GetSaveData ();
		// Example: time 3600 and date_appear 1000 seconds ago give 2600. Once the time has passed,
		// the result stays 0.
		var diff = System.DateTime.Now - saveData.date_appear;
		return (float) Math.Max(0, time - diff.TotalSeconds);
	}

	/// <summary>
	/// Whole seconds since the last summon, divided by increase_time_modifier with integer
	/// division, give the amount taken off the weak interval.
	/// </summary>
	int GetIncreaseIntervalMinusForTimePassed()
	{
		var saveData = GetSaveData ();
		var diff = System.DateTime.Now - saveData.date_last_summon;
		int timePassed = (int)diff.TotalSeconds;
		return timePassed / increase_time_modifier;
	}

	/// <summary>
	/// Same as the weak version, but divides by elite_increase_time_modifier.
	/// </summary>
	int GetEliteIncreaseIntervalMinusForTimePassed()
	{
		var saveData = GetSaveData ();
		var diff = System.DateTime.Now - saveData.date_last_summon;
		int timePassed = (int)diff.TotalSeconds;
		return timePassed / elite_increase_time_modifier;
	}

	public string GetTimeRemainsString()
	{
		int seconds = (int) GetTimeRemains ();
		string text = Localization.instance.Get ("#summon_expired_subtitle");

		// 90061 seconds become 1 day, 1 h, 1 min, 1 s. Only hours, minutes and seconds reach the
		// text, each padded to two digits, so it shows 01, 01, 01.
		var time = new TimeSpan(
			seconds / 86400, 
			(seconds % 86400) / 3600, 
			(seconds % 3600) / 60, 
			seconds % 60);

		string hours = time.Hours < 10 ? "0" + time.Hours : time.Hours + string.Empty;
		string minutes = time.Minutes < 10 ? "0" + time.Minutes : time.Minutes + string.Empty;
		string seconds_s = time.Seconds < 10 ? "0" + time.Seconds : time.Seconds + string.Empty;

		text = text.Replace ("%hrs%", hours);
		text = text.Replace ("%mnts%", minutes);
		text = text.Replace ("%scs%", seconds_s);
		return text;
	}

	/// <summary>
	/// Returns one line with a fixed priority. The order is: time left or expiry for timed lots,
	/// then the max-rank lock, then first-time, then an active essence sale, then a per-lot info
	/// key if one exists. Otherwise the line is empty.
	/// </summary>
	public string GetInfoString()
	{
		string s = string.Empty;
		if (time > 0)
		{
			if (GetTimeRemains () > 0)
				s = GetTimeRemainsString ();
			else
			{
				s = Localization.instance.Get ("#summon_lot_time_is_out");
			}
		}
		else if (LockMaxRank > -1)
		{
			s = Localization.instance.Get ("#summon_lot_max_locked").Replace ("%rank%", LockMaxRank + string.Empty);
		}
		else if (first_time)
		{
		    s = Localization.instance.Get("#summon_lot_first_time");
		}
		else if (hasEssenceSale && UserDataStorage.GetResourceCount(essenceSaleResource) > 0)
		{
			s = Localization.instance.Get("#summon_lot_essence_sale").Replace ("%val%", (int) ((essencePriceMultipl * 100)) + string.Empty);
		}
		else if (Localization.instance.HasKey ("#summon_lot_info_" + lot_id))
		{
			s = Localization.instance.Get ("#summon_lot_info_" + lot_id);
		}

		return s;
	}

	/// <summary>
	/// Decides whether the lot is offered by ANDing every configured requirement. For timed lots it
	/// also writes the appear date, as described below.
	/// </summary>
	public bool IsActual()
	{
		bool result = true;
		bool slotBought = false;

		if (first_time)
		{
			// A first-time lot disappears once it has been bought.
			result = result && ((int)GetSaveData().bought_count <= 0);
		}

		if (LockMaxRank > -1)
			result = result && UserDataStorage.Level < LockMaxRank;

		// LockSlotId names another lot. An untimed lot counts as bought after one purchase; a
		// timed one counts once its time has run out. This matters only for the min-rank rule
		// below.
		if (LockSlotId > -1)
		{
			if (SummonDataHelper.GetSummonDataByID (LockSlotId).time <= 0)
			{
				slotBought = (int)UserDataStorage.GetSummonSaveData (LockSlotId).bought_count > 0;
			}
			else
			{
				slotBought = SummonDataHelper.GetSummonDataByID (LockSlotId).GetTimeRemains () <= 0;
			}
		}

		if (LockMinArmyPower > -1)
			result = result && UserDataStorage.GetMaxArmyStrength > LockMinArmyPower;

		if (LockMaxArmyPower > -1)
			result = result && UserDataStorage.GetMaxArmyStrength < LockMaxArmyPower;

		// Example: with the defaults -1 and float.MaxValue, any total passes; with start 10 and
		// end 50, a total of 50 fails.
		float totalPaymentSum = UserDataStorage.GetPayments ();
		bool payments = totalPaymentSum >= start_payment && totalPaymentSum < end_payment;
		result = result && payments;

		// Buying the slot lot lets the player skip the LockMinRank requirement; with LockMinRank
		// at -1, any level of at least -1 passes.
		result = result && (slotBought || UserDataStorage.Level >= LockMinRank);
		// Gold-only lots need the gold version; other lots pass either way.
		result = result && ((GameSettings.IS_GOLD_VERSION) || (!GameSettings.IS_GOLD_VERSION && !IsOnlyGoldVersionLot));

		// While the requirements fail, date_appear is set to now on every check. So a timed lot's
		// countdown starts from the last check before its requirements were met.
		if (time > 0)
		{
			if (!result) //if no reqirements we need to refresh appear time to make lot appear in future
			{
				UserDataStorage.GetSummonSaveData (lot_id).date_appear = System.DateTime.Now;
			}
			else //if we have requirements we check aviable time
			{
				result = GetTimeRemains () > 0;
			}
		}

		return result;
	}

	/// <summary>
	/// Orders pairs by ascending Value, and equal values give 0.
	/// </summary>
	public static int SortMonsterValues(KeyValuePair<int, float> val_1, KeyValuePair<int, float> val_2)
	{
		if (val_1.Value > val_2.Value) return 1;
		if (val_1.Value < val_2.Value) return -1;
		return 0;
	}

	/// <summary>
	/// Orders rarity pairs by ascending cur+max sum, so (1,3) with sum 4 comes before (2,3) with
	/// sum 5; equal sums count as equal.
	/// </summary>
	static int SortRarityPairs(RarityPair x, RarityPair y)
	{
		int xsum = (int)x.cur_rarity + (int)x.max_rarity;
		int ysum = (int)y.cur_rarity + (int)y.max_rarity;
		return Math.Sign (xsum - ysum);
	}

	/// <summary>
	/// Filters parsed from the type column, where an empty list means no restriction. An empty
	/// class list still limits monsters to MonsterDataHelper.availableClasses.
	/// </summary>
	public List<MonsterData.Class> modulateClassList = new List<MonsterData.Class>();
	public List<MonsterData.Race> modulateRaceList = new List<MonsterData.Race>();
	public List<MonsterData.Gender> modulateGenderList = new List<MonsterData.Gender>();

	/// <summary>
	/// Returns false for a null or forbidden monster. It returns true when a positive-weight pair
	/// matches the monster's rarities and all filters pass, and also true for a force-allowed id
	/// even when no pair matches. Otherwise it returns false.
	/// </summary>
	public bool CanGetMonster(MonsterData mon)
	{
		if (mon == null)
			return false;

		// With no class list, the class must be in availableClasses; with a class list, it must be
		// in that list.
		bool availableByClass = modulateClassList.Count == 0 && MonsterDataHelper.availableClasses.Contains (mon.monster_class) || modulateClassList.Contains (mon.monster_class);
		bool availableByRace = modulateRaceList.Count == 0 || modulateRaceList.Contains (mon.race);
		bool availableByGender = modulateGenderList.Count == 0 || modulateGenderList.Contains (mon.gender);

		foreach (int forbidden_id in forceForbiddenMonsters)
		{
			if (forbidden_id == mon.monster_id)
				return false;
		}

		foreach (var pair in RarityValues)
		{
			bool byRarity = ((pair.Key.cur_rarity == mon.rarity) && (pair.Key.max_rarity == mon.max_rarity));
			bool mustBeInLootbox = byRarity && pair.Value > 0 && availableByRace && availableByGender && availableByClass;

			if (mustBeInLootbox)
				return true;
		}

		foreach (int id in forceAllowedMonsters)
		{
			if (id == mon.monster_id)
				return true;
		}

		return false;
	}
}

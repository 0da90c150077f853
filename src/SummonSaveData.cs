/*
 * SummonSaveData holds plain ints for saving, while SummonSaveDataObscured holds ObscuredInt
 * fields for use at runtime. The two implicit conversions copy all nine fields in either direction
 * and map null to null. A new runtime record is built from a lot and completed by
 * InitNewDataBeforeSummon. That method fills only fields still at their defaults, so calling it
 * again leaves values already set alone.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Saved state of one summon lot: purchases, the random seed and the weak and elite pity counters.
/// </summary>
[Serializable]
public class SummonSaveData
{
	public int lot_id { get; set; }
	public int bought_count { get; set; }
	public int seed { get; set; }
	public int increase_interval { get; set; }
	public int elite_increase_interval { get; set; }
	public int weak_summoned_for_lot { get; set; }
	public int not_elite_summoned_for_lot { get; set; }
	public DateTime date_last_summon { get; set; }
	public DateTime date_appear { get; set; }

	/// <summary>
	/// ObscuredInt fields accept and return plain ints through their own implicit conversions, so a
	/// round trip keeps every value.
	/// </summary>
	public static implicit operator SummonSaveDataObscured(SummonSaveData v)
	{
		if (v == null) return null;
		return new SummonSaveDataObscured
		{
			lot_id = v.lot_id, bought_count = v.bought_count, seed = v.seed, increase_interval = v.increase_interval,
			elite_increase_interval = v.elite_increase_interval, weak_summoned_for_lot = v.weak_summoned_for_lot,
			not_elite_summoned_for_lot = v.not_elite_summoned_for_lot, date_last_summon = v.date_last_summon, date_appear = v.date_appear
		};
	}
}

/// <summary>
/// Runtime form of SummonSaveData.
/// </summary>
public class SummonSaveDataObscured
{
	public ObscuredInt lot_id { get; set; }
	public ObscuredInt bought_count { get; set; }
	public ObscuredInt seed { get; set; }
	public ObscuredInt increase_interval { get; set; }
	public ObscuredInt elite_increase_interval { get; set; }
	public ObscuredInt weak_summoned_for_lot { get; set; }
	public ObscuredInt not_elite_summoned_for_lot { get; set; }
	public DateTime date_last_summon { get; set; }
	public DateTime date_appear { get; set; }

	public SummonSaveDataObscured() { }

	public SummonSaveDataObscured(SummonData lot)
	{
		// The id must be set first, because InitNewDataBeforeSummon finds the lot by it.
		lot_id = lot.lot_id;
		InitNewDataBeforeSummon();
	}

	/// <summary>
	/// Fills what a fresh (or older) save lacks: the seed, the pity intervals at their minimum and
	/// the appear and last summon dates.
	/// </summary>
	public void InitNewDataBeforeSummon()
	{
		// If no lot has this id, the two pity intervals stay as they are (0 on a new record), but
		// the seed and dates are still set.
		SummonData lot = SummonDataHelper.SummonItems.Find(x => x.lot_id == lot_id);
		// Zero marks an unset seed, so the range starts at 1. Next(1, int.MaxValue) gives 1 to
		// int.MaxValue − 1 and never 0, so a seeded record is never reseeded.
		if (seed == 0) seed = new Random().Next(1, int.MaxValue);
		if (lot != null && increase_interval == 0) increase_interval = lot.increase_interval_min;
		if (lot != null && elite_increase_interval == 0) elite_increase_interval = lot.elite_increase_interval_min;
		// DateTime.MinValue, the default of an unset DateTime, marks a missing date; both dates
		// become the current local time.
		if (date_appear == DateTime.MinValue) date_appear = DateTime.Now;
		if (date_last_summon == DateTime.MinValue) date_last_summon = DateTime.Now;
	}

	public static implicit operator SummonSaveData(SummonSaveDataObscured v)
	{
		if (v == null) return null;
		return new SummonSaveData
		{
			lot_id = v.lot_id, bought_count = v.bought_count, seed = v.seed, increase_interval = v.increase_interval,
			elite_increase_interval = v.elite_increase_interval, weak_summoned_for_lot = v.weak_summoned_for_lot,
			not_elite_summoned_for_lot = v.not_elite_summoned_for_lot, date_last_summon = v.date_last_summon, date_appear = v.date_appear
		};
	}
}

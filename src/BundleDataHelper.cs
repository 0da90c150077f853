/*
 * Loads special offer bundle rows from the configured sheet into a list and answers static lookups
 * by id, by in-app SKU and by current availability. The static methods all go through the last
 * constructed instance, so one must be constructed first. If it was built with read_xml false, the
 * first lookup reads the rows.
 */
using System.Collections.Generic;

/// <summary>
/// Special offer bundles, one row each; the in-app SKU is the price_inapp column.
/// </summary>
public class BundleDataHelper : XMLHandler
{
	static BundleDataHelper instance;
	List<BundleData> _bundles;

	public BundleDataHelper(bool read_xml)
	{
		_initPaths("XLS/Items/Bundles.xlsx", "XML/Bundles");
		instance = this;
		if (read_xml)
			ReadObjectsListFromXml();
	}

	public override void ReadObjectsListFromXml()
	{
		base.ReadObjectsListFromXml();
		_bundles = _readRows("id", "rewards_type", "rewards_count", "reward_icons", "reward_icon_atlas", "price_type", "price_count", "price_prev_count",
			"price_inapp", "price_ok_value", "min_rank", "max_rank", "summon_lot", "bank_lot", "one_time", "time", "date_appear", "date_start", "date_end",
			"destroy_after_close", "position", "icon", "prefab", "small_prefab", "show_on_top", "top_back_color", "min_payment", "max_payment", "force_show_level")
			.ConvertAll(row => new BundleData(row));
	}

	static List<BundleData> Bundles
	{
		get
		{
			if (instance._bundles == null)
				instance.ReadObjectsListFromXml();
			return instance._bundles;
		}
	}

	public static BundleData GetBundleDataById(int id)
	{
		// Returns the first row with a matching id, or null when none matches.
		return Bundles.Find(x => x.id == id);
	}

	public static BundleData GetBundleDataBySku(string sku)
	{
		return Bundles.Find(x => x.priceInapp == sku);
	}

	public static List<BundleData> GetActualBundleData()
	{
		return Bundles.FindAll(x => x.IsActual());
	}
}

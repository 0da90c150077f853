/*
 * Checks that plug-ins the game rests on work through the game's own calls: a tween that runs over
 * engine frames, obscured profile values that survive an XML round trip, and a bank purchase that
 * billing refuses. The three tests share no state and need no order. The first starts the engine
 * itself, and the last starts the offline game.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The plug-ins the jobs rest on, reached through the game's own code.
public class PluginTests
{
	[Fact]
	public void GameTweenMovesPropertyThenCallsOnComplete()
	{
		TestGame.InitEngine();
		Transform target = new GameObject("tweened").transform;
		bool completed = false;
		MyUtil.TweenShiftTransform(target, 1f, new Vector3(30f, 0f, 0f), () => completed = true);

		// Halfway through the tween, x lies strictly between its start and its 30 shift, and the
		// completion callback has not run yet.
		TestGame.Frames(15);
		Assert.False(completed);
		Assert.InRange(target.localPosition.x, 1f, 29f);
		TestGame.RunUntil(() => completed, 40);
		// xUnit's precision argument compares to three decimal places, so the tween must end on
		// the full shift.
		Assert.Equal(30f, target.localPosition.x, 3);
	}

	[Fact]
	public void ObscuredProfileValuesSurviveXmlSaveAndLoad()
	{
		UserData profile = new UserData();
		profile.InitArrays();
		profile.InitUserAttributes();
		profile.attributes.user_id = "player-7";
		// Gold 1234.5 and essence 2.25 are exact in binary, so the exact Assert.Equal checks after
		// the round trip cannot fail on rounding.
		profile.attributes.gold = 1234.5;
		profile.attributes.essence = 2.25f;
		profile.attributes.warlordRealId = 42;
		profile.attributes.friend_invited = true;
		profile.finished_tutorials.Add(3);
		profile.available_army_tiles.Add(new Vector2(1f, -2f));

		// The profile is written as an XML string and read back by StringToUserData in the Xml
		// format. The casts in the checks below turn the obscured fields back into plain values.
		UserData loaded = UserData.StringToUserData(UserData.UserDataToXmlString(profile), JalviRo.DataFormat.Xml);

		Assert.Equal("player-7", (string)loaded.attributes.user_id);
		Assert.Equal(1234.5, (double)loaded.attributes.gold);
		Assert.Equal(2.25f, (float)loaded.attributes.essence);
		Assert.Equal(42, (int)loaded.attributes.warlordRealId);
		Assert.True(loaded.attributes.friend_invited);
		Assert.Equal(new[] { 3 }, loaded.finished_tutorials.Select(t => (int)t));
		Assert.Equal(new Vector2(1f, -2f), (Vector2)loaded.available_army_tiles.Single());
	}

	/// <summary>
	/// Finds a child of the component by path and returns its label.
	/// </summary>
	static UILabel Label(Component c, string path) { return c.transform.Find(path).GetComponent<UILabel>(); }

	[Fact]
	public void BankPurchaseEndsUnpaid()
	{
		TestGame.StartOffline();
		double gems = UserDataStorage.Gems;
		ShopWindow.ShowShop(ShopWindow.State.BANK);
		var items = WindowScriptCore<ShopWindow>.instance.bankWindow.itemsController.BankItems;
		BankItem item = items[0];
		// the gem packs (Bank_Items.xml rows 1-3, one day) show their amount; only the 30 days' lot reads as a ticket
		Assert.Equal(new[] { "100", "550", "1200" }, items.Where(i => Label(i, "ResourceCount_TF").enabled).Select(i => System.Text.RegularExpressions.Regex.Match(Label(i, "ResourceCount_TF").text, @"^\d+").Value));
		Assert.Equal(new[] { "ticket_1" }, items.Where(i => Label(i, "ResourceTicketCount_TF").enabled).Select(i => i.Data.name));
		// each gem pack's bonus line, and the item (Items.xml) that it shows and a paid purchase gives
		// (UserDataBankModule.ApplyBankItem): a health potion, an attack potion, a resurrection
		var packs = items.Where(i => i.Data.days == 1).ToArray();
		Assert.All(packs, i => Assert.Equal(Localization.instance.Get("#bank_bonus_item_label"), Label(i, "OneTime_Label").text));
		Assert.Equal(new[] { "ITEM:1", "ITEM:3", "ITEM:5" }, packs.Select(i => i.Data.bonusShowReward.Type + ":" + i.Data.bonusShowReward.item_reward_id));
		Assert.Equal(new[] { "ITEM:1", "ITEM:3", "ITEM:5" }, packs.Select(i => i.Data.bonusReward.Type + ":" + i.Data.bonusReward.item_reward_id));
		// Records the id of the purchase that billing reports as failed. The handler is removed
		// after the click so that the static event keeps no reference to this test.
		string failed = null;
		System.Action<PurchasableItem> onFailed = p => failed = p.Id;
		Unibiller.onPurchaseFailed += onFailed;

		item.transform.Find("BuyButton").GetComponent<ButtonListener>().OnClick();
		TestGame.Frames(10);
		Unibiller.onPurchaseFailed -= onFailed;

		// The failed id is the clicked item's name, no gems are added, and the buy block is lifted
		// with the item clickable again, so the purchase can be tried later.
		Assert.Equal(item.Data.name, failed);
		Assert.Equal(gems, UserDataStorage.Gems);
		Assert.False(BankItem.buyBlock);
		Assert.True(item.isClickable);
	}
}

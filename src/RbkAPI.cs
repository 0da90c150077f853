using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's side of web payments: the server's answers about web purchases. There is no payment
/// page here; items the server lists as bought ({"sku": count}) are given as the bank restores them.
/// </summary>
public static class RbkAPI
{
	public static void onItemBought(string transactionId)
	{
		Debug.Log("Web purchase done: " + transactionId);
		JalviRo.HideLockOnCompletePayment();
	}

	public static void RbkShowPayment()
	{
		Debug.Log("No web payment page");
	}

	public static void FaildBought()
	{
		JalviRo.HideLockOnCompletePayment();
	}

	public static void UserItemsLoaded(string items)
	{
		if (!string.IsNullOrEmpty(items))
		{
			BankManager.restoreItemsByDic(MyUtil.JsonStringToObject<Dictionary<string, int>>(items));
		}
	}
}

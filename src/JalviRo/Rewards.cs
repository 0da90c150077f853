using System;
using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary> Rewards the server holds for the player, unique redeem codes and the e-mail check. </summary>
	public class Rewards : GSService<Rewards>
	{
		public event RewardsDataCallback RemoteRewardReceived;
		public event Action<GSErrorDescription, byte[]> AcceptRewardsReceived;

		public void GetRewards(string rewardTypes, int limit, int count)
		{
			Send("rewards/get_rewards", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "rewards_b64_gzip_xml_data");
				if (RemoteRewardReceived != null)
					RemoteRewardReceived(errDesc, xmlData == null ? 0 : Tools.GetPListInt(result, "count"), xmlData);
			}, "reward_types", rewardTypes, "limit", limit.ToString(), "count", count.ToString());
		}

		/// <summary> ids and counts are lists joined in the same order; with RewardAlreadyAccepted the rewards come back too. </summary>
		public void AcceptRewards(string ids, string counts, int revision)
		{
			Send("rewards/accept_rewards", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "rewards_b64_gzip_xml_data");
				if (AcceptRewardsReceived != null)
					AcceptRewardsReceived(errDesc, xmlData);
			}, "reward_ids", ids, "reward_counts", counts, "revision", revision.ToString());
		}

		public static void CheckUniqueRedeem(string code, NetworkOperationCallback callback)
		{
			Send("rewards/check_unique_redeem", (errDesc, result) => callback(errDesc), "code", code);
		}

		public static void SendEmailToServerToCheck(string email, SendEmailDelegate callback)
		{
			Send("rewards/check_email", (errDesc, result) => callback(errDesc), "email", email);
		}
	}
}

/*
 * Wraps the friends service calls: each public method subscribes a private callback to a service
 * event and then sends the request, and each callback unsubscribes itself first so it handles a
 * single reply. Callbacks pass the result to CheckForErrorRecieved and return when it says to
 * stop. Otherwise they store parsed data in shared static fields and raise flags such as
 * HasFriendsRecieved or HasUsedFriendWarlordSucsess for other code to consume. For example,
 * CheckPalPointsForFriendWarlord turns a successful warlord use into a reward. The local friend
 * cache is edited directly on removal and read to decide whether any warlord is usable.
 */
using System.Collections.Generic;
using static JalviRo;
using UnityEngine;
using static Common;
using System.Linq;

public partial class JalviRo
{
    /// <summary>
    /// Subscribing before sending keeps a handler attached when the reply arrives; incoming invites
    /// go to OnGetIncomingInvitesList.
    /// </summary>
    public static void GetFriendsAndInvites()
    {
        JalviRo.Friends.Instance.OnFriendsListReceived += OnGetFriendsList;
        JalviRo.Invites.Instance.OnGetList += OnGetIncomingInvitesList;
        JalviRo.Friends.Instance.GetList(UserDataStorage.MaxFriendsCount, false);
        JalviRo.Invites.Instance.GetList(InviteDirection.Incoming, Constants.MAX_INVITES_COUNT);
    }

    /// <summary>
    /// Sends the same two requests as GetFriendsAndInvites; only the invites reply handler differs,
    /// OnGetAllInvitesList instead of the incoming-only one.
    /// </summary>
    public static void GetFriendsAndInvitesAndRequests()
    {
        JalviRo.Friends.Instance.OnFriendsListReceived += OnGetFriendsList;
        JalviRo.Invites.Instance.OnGetList += OnGetAllInvitesList;
        JalviRo.Friends.Instance.GetList(UserDataStorage.MaxFriendsCount, false);
        JalviRo.Invites.Instance.GetList(InviteDirection.Incoming, Constants.MAX_INVITES_COUNT);
    }

    public static void RemoveFriend(string friend_id)
    {
        JalviRo.Friends.Instance.OnRemove += OnRemoveFriend;
        // The cache below is filtered in this same call, before the server answers, and
        // OnRemoveFriend only logs, so a failed removal does not put the friend back into
        // cachedFriends. FindAll builds a new list without every entry whose ID matches.
        JalviRo.Friends.Instance.Remove(friend_id);

        // remove from cache
        cachedFriends = cachedFriends.FindAll(x => x.ID != friend_id);
    }

    /// <summary>
    /// The outcome is handled in OnUseFriendWarlord, which only sets HasUsedFriendWarlordSucsess;
    /// the reward is granted later by CheckPalPointsForFriendWarlord.
    /// </summary>
    public static void UseFriendWarlord(string friend_id)
    {
        JalviRo.Friends.Instance.OnUseWarlord += OnUseFriendWarlord;
        JalviRo.Friends.Instance.UseWarlord(friend_id);
    }

    public static void SendEnergyToFriend(string friend_unique_id)
    {
        JalviRo.Friends.Instance.OnSendEnergy += OnSendEnergy;
        JalviRo.Friends.Instance.SendEnergy(friend_unique_id);
    }

    // CALLBACKS ////////////////////////////////////////////////////////////////
    private static void OnGetFriendsList(JalviRo.GSErrorDescription operationResult,
            string currentPlayerID,
            int dataCount,
            byte[] xmlData,
            byte[] currentSocialPlayerXmlData)
    {
        // Detaching first means a later fetch adds exactly one handler again instead of stacking
        // them.
        JalviRo.Friends.Instance.OnFriendsListReceived -= OnGetFriendsList;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetFriendsList");
        if (stop) return;

        // The social id is stored before the error-code check, so it is set even for a reply with
        // an error code that CheckForErrorRecieved did not stop on.
        recieved_social_id = currentPlayerID;
        HasRecievedSocialID = true;

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            // A zero count skips parsing and goes through HandleNoFriendsRecieved, which stores an
            // empty array, so recievedFriends is not left null once HasFriendsRecieved is set.
            if (dataCount > 0)
            {
                LightFriend[] friends = MyUtil.BytesToObject<LightFriend[]>(xmlData, true, true, string.Empty);
                recievedFriends = friends;
                HasFriendsRecieved = true;
            }
            else
            {
                HandleNoFriendsRecieved(operationResult);
            }
            
            // The current player's own record is parsed on every NoError reply, including one with
            // no friends; it supplies the accepted invites and the country passed to
            // UserDataStorage.
            thisFriendObject = MyUtil.BytesToObject<Friend>(currentSocialPlayerXmlData, true, false, string.Empty);
            SentAndAppliedInvites = thisFriendObject.accepted_invites;
            UserDataStorage.SetUserCountry(thisFriendObject.user_country);
        }
        else
        {
            HandleNoFriendsRecieved(operationResult);
        }
    }

    /// <summary>
    /// Shared fallback for an empty list and for a failed reply: it runs the error check again,
    /// logs any non-NoError code, and publishes an empty array with HasFriendsRecieved so waiting
    /// code is released.
    /// </summary>
    private static void HandleNoFriendsRecieved(JalviRo.GSErrorDescription operationResult)
    {
        bool stop = CheckForErrorRecieved(operationResult, "HandleNoFriendsRecieved");
        if (stop) return;

        if (operationResult.ErrorCode != ErrorCodes.NoError)
        {
            Debug.LogError("HandleNoFriendsRecieved " + operationResult.ErrorCode + ", message: " + operationResult.Message);
        }

        recievedFriends = new LightFriend[0];
        HasFriendsRecieved = true;
    }

    private static void OnRemoveFriend(JalviRo.GSErrorDescription operationResult)
    {
        JalviRo.Friends.Instance.OnRemove -= OnRemoveFriend;
        bool stop = CheckForErrorRecieved(operationResult, "OnRemoveFriend");
        if (stop) return;

        Debug.Log("OnRemoveFriend " + operationResult.ErrorCode + ", message: " + operationResult.Message);
    }

    private static void OnUseFriendWarlord(JalviRo.GSErrorDescription operationResult)
    {
        JalviRo.Friends.Instance.OnUseWarlord -= OnUseFriendWarlord;
        bool stop = CheckForErrorRecieved(operationResult, "OnUseFriendWarlord", dont_add_to_queue:true);
        if (stop) return;

        string message = "OnUseFriendWarlord " + operationResult.ErrorCode
            + ", message: " + operationResult.Message;
        // Every code except NoError ends with shouldReport true, so only success is logged at
        // normal level; the two named cases behave the same as default.
        bool shouldReport = false;
        switch (operationResult.ErrorCode)
        {
            case ErrorCodes.NoError:
                // Consumed and cleared by CheckPalPointsForFriendWarlord.
                HasUsedFriendWarlordSucsess = true;
                break;

            case ErrorCodes.SocialPlayerError:  //правильный код при отсутствии варлорда у друга
                shouldReport = true;
                break;
            case ErrorCodes.SocialPlayerNotFound:
                shouldReport = true;
                break;

            default:
                shouldReport = true;
                break;
        }

        if (shouldReport)
        {
            Debug.LogError(message);
        }
        else
        {
            Debug.Log(message);
        }
    }

    private static void OnSendEnergy(JalviRo.GSErrorDescription operationResult,
            int energy_link_id, int energy_reward_id)
    {
        JalviRo.Friends.Instance.OnSendEnergy -= OnSendEnergy;
        bool stop = CheckForErrorRecieved(operationResult, "OnSendEnergy", dont_add_to_queue:true);
        if (stop) return;

        string message = "OnSendEnergy " + operationResult.ErrorCode
            + ", message: " + operationResult.Message
            + ", energy_link_id " + energy_link_id
            + ", energy_reward_id " + energy_reward_id;
        if (operationResult.ErrorCode == ErrorCodes.SocialPlayerNotFound)
        {
            Debug.LogError(message);
        }
        if (operationResult.ErrorCode == ErrorCodes.SocialPlayerError)
        {
            //Это стандартный ответ когда нет вэйл варлорда
            Debug.LogError(message);
        }
        else if (operationResult.ErrorCode != ErrorCodes.NoError)
        {
            //Это действительно ошибка, она должна внимательно отслеживаться
            Debug.LogError(message);
        }
        else
        {
            Debug.Log(message);
        }
    }

    // FRIENDS USAGE STATISTICS ////////////////////////////////////////////////
    public static void GetFriendsUsageStats()
    {
        JalviRo.Friends.Instance.OnFriendsStatsReceived += OnFriendsStatsReceived;
        JalviRo.Friends.Instance.GetFriendsStats();
    }

    private static void OnFriendsStatsReceived(JalviRo.GSErrorDescription operationResult, byte[] xmlData)
    {
        JalviRo.Friends.Instance.OnFriendsStatsReceived -= OnFriendsStatsReceived;
        bool stop = CheckForErrorRecieved(operationResult, "OnFriendsStatsReceived");
        if (stop) return;

        Debug.LogWarning("OnFriendsStatsReceived " + operationResult.ErrorCode);

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            // Parsing runs in the callback, and the window is touched only inside
            // InvokeInMainThread; the stats are dropped if FriendsWindow is not instantiated by
            // then.
            FriendUsageStats[] friendStats = MyUtil.BytesToObject<FriendUsageStats[]>(xmlData, true, true, string.Empty);
            MainThreadInvocator.InvokeInMainThread(() => {
                if (WindowScriptCore<FriendsWindow>.IsInstantiated())
                {
                    WindowScriptCore<FriendsWindow>.instance.RecieveFriendsUsageStats(friendStats);
                }
            });
        }
    }

    // OTHER
    public static void CheckPalPointsForFriendWarlord()
    {
        // Clearing the flag before applying the reward means each successful use pays out once,
        // however often this is polled. The same reward value goes to the user and to the level's
        // collected rewards.
        if (HasUsedFriendWarlordSucsess)
        {
            HasUsedFriendWarlordSucsess = false;
            UserDataStorage.ApplyReward(UserDataStorage.GetRewardForUseFriensWarlord(),true);
            UserDataStorage.AddCollectedOnLevelReward(UserDataStorage.GetRewardForUseFriensWarlord());
        }
    }

    public static bool CanUseAnyWarlord()
    {
        // Any cached invite is enough; otherwise the first friend whose canUseWarlord equals 1
        // gives true, and empty caches give false.
        if (cachedInvites.Count > 0) return true;

        for (int i = 0; i < cachedFriends.Count; i++)
        {
            if (cachedFriends[i].canUseWarlord == 1) return true;
        }
        return false;
    }
}

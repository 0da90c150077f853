/*
 * Requests the tournament league for the current player level and delivers the parsed league, or
 * null after an error, to TournamentWindow on the main thread. The window also gets the operation
 * result, so it can tell a failure from data.
 */
using static JalviRo;
using UnityEngine;
using static Common;

public partial class JalviRo
{
    public static void CheckForLeagueRecieved()
    {
    }

    public static void GetTournamentLeague()
    {
        JalviRo.Tournaments.Instance.OnGetLeague += OnGetLeague;

        // The level is cast to int before sending.
        int lvl = (int)UserDataStorage.Level;
        JalviRo.Tournaments.Instance.GetLeague(lvl);
    }

    private static void OnGetLeague(JalviRo.GSErrorDescription operationResult, byte[] xml_data)
    {
        JalviRo.Tournaments.Instance.OnGetLeague -= OnGetLeague;
        bool stop = CheckForErrorRecieved(operationResult, "OnGetLeague", dont_add_to_queue: true);
        if (stop) return;

        if (operationResult.ErrorCode == ErrorCodes.NoError)
        {
            Debug.Log("OnGetLeague ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            LeagueServerData leagueData = MyUtil.BytesToObject<LeagueServerData>(xml_data, true, true, string.Empty);
            Debug.Log("LeagueServerData " + leagueData.ToString());
            recievedLeagueData = leagueData;
        }
        else
        {
            Debug.LogError("OnGetLeague ErrorCode: " + operationResult.ErrorCode + ", Message: " + operationResult.Message);
            recievedLeagueData = null;
        }

        // Delivery is skipped when the window is not waiting, but recievedLeagueData keeps the
        // value either way.
        MainThreadInvocator.InvokeInMainThread(() =>
        {
            if (TournamentWindow.WaitingForLeagueToRecieve)
            {
                WindowScriptCore<TournamentWindow>.instance.RecievePlayerLeague(recievedLeagueData, operationResult);
            }
        });
    }
}

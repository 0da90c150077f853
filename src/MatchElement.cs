/*
 * Builds the PvP match log: MatchElementsController makes one MatchElement row per PVPMatch from a
 * prefab and stacks the rows ROW_HEIGHT apart inside a vertical slider. A row whose match has no
 * id is an opponent and shows attack and refresh buttons. Every other row shows its result and,
 * when allowed, a revenge button. A refresh goes either to the server loader or to a local fake
 * list. waitingForRefresh blocks new requests until RecieveRefreshedOpponent or
 * ResetWaitForRefreshOpponents clears it. The new opponents then replace the old ones at the top.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of the PvP match log: an opponent to attack (a row without a match id, with a refresh
/// button) or a past match, with revenge when it may be taken.
/// </summary>
public class MatchElement : MonoBehaviour
{
    public PVPMatch Data { get; private set; }

    /// <summary>
    /// Reads Data, so it is only valid after Init has set a match.
    /// </summary>
    public bool IsOpponent { get { return string.IsNullOrEmpty(Data.matchID); } }

    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("AttackButton").gameObject, OnAttackClick);
        ButtonEventListener.AddFunctionToButton(transform.Find("RevengeButton").gameObject, OnRevengeClick);
        // The refresh button calls the parent's controller, so a row must be a direct child of a
        // MatchElementsController.
        ButtonEventListener.AddFunctionToButton(transform.Find("RefreshButton").gameObject, delegate { transform.parent.GetComponent<MatchElementsController>().RefreshOpponents(); });
    }

    public void Init(PVPMatch match)
    {
        Data = match;
        PVPPlayer opponent = match.Opponent;
        Label("Name_TF").text = opponent.user_id;
        Label("Rating_TF").text = opponent.rating.ToString();
        Label("Strength_TF").text = Mathf.RoundToInt(match.CurrentOpponentStrength).ToString();
        // The log's matches are defences: current_player_win is the attacker's result, so 1 is the player's loss.
        Label("Result_TF").text = IsOpponent ? string.Empty : Localization.instance.Get(match.current_player_win == 1 ? "#match_lost" : "#match_won");
        transform.Find("AttackButton").gameObject.SetActive(IsOpponent);
        transform.Find("RefreshButton").gameObject.SetActive(IsOpponent);
        // Revenge only appears on past matches that allow it. OnRevengeClick checks Can_Revenge
        // again at click time.
        transform.Find("RevengeButton").gameObject.SetActive(!IsOpponent && match.Can_Revenge);
    }

    void OnAttackClick()
    {
        MatchLogWindow.HideMatchLogWindow(false);
        PvPWindow.initPVPWindow(Data.Opponent.account_id);
    }

    public void OnRevengeClick()
    {
        if (Data.Can_Revenge)
            WaitForResultWindow.ShowWaitForResultWindow(Data, true);
    }
}

/// <summary>
/// The match log's rows top-down; the opponents on top can be refreshed from the server.
/// </summary>
public class MatchElementsController : ElementSlider
{
    const float ROW_HEIGHT = 110f;

    readonly List<MatchElement> elements = new List<MatchElement>();
    /// <summary>
    /// Set from a refresh request until the reply or a reset arrives. While it is set, further
    /// RefreshOpponents calls do nothing.
    /// </summary>
    bool waitingForRefresh;

    public void Init(List<PVPMatch> matches)
    {
        // Old rows are destroyed first, so Init can be called again with a complete new list.
        RemoveAllItems();
        foreach (PVPMatch match in matches)
            Add(match);
        Layout();
        EnableSlide(true);
    }

    void Add(PVPMatch match)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/MatchElement"));
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        MatchElement element = go.GetComponent<MatchElement>();
        element.Init(match);
        elements.Add(element);
    }

    void Layout()
    {
        for (int i = 0; i < elements.Count; i++)
            elements[i].transform.localPosition = new Vector3(0f, -ROW_HEIGHT * i, 0f);
        // The height passed to the slider is the row count times ROW_HEIGHT, with positions
        // running from 0 down to minus that height. For example, 4 rows give 440 and y −440. The
        // width comes from the drag collider.
        InitVerticalSlider(ROW_HEIGHT * elements.Count, Vector3.zero, new Vector3(0f, -ROW_HEIGHT * elements.Count, 0f), DragCollider.size.x);
    }

    public void RemoveAllItems()
    {
        foreach (MatchElement element in elements)
            Destroy(element.gameObject);
        elements.Clear();
    }

    public void MoveToBasePosition()
    {
        MoveToLocalPosition(Vector3.zero);
    }

    public void DeleteMatch(string matchId)
    {
        MatchElement element = elements.Find(x => x.Data.matchID == matchId);
        if (element == null)
            return;
        elements.Remove(element);
        Destroy(element.gameObject);
        // The remaining rows close the gap, and the slider is sized again for one row fewer.
        Layout();
    }

    public void RefreshOpponents()
    {
        if (waitingForRefresh)
            return;
        waitingForRefresh = true;
        if (GameSettings.USE_SERVER)
            JalviRo.Load_Pvp_Enemies();
        else
            MatchLogWindow.RecieveRefreshedOpponents(PvPWindow.GetFakeEnemies().ToArray());
    }

    public bool WaitingForRefreshOpponent()
    {
        return waitingForRefresh;
    }

    public void ResetWaitForRefreshOpponents()
    {
        waitingForRefresh = false;
    }

    /// <summary>
    /// The opponent rows are replaced by rows of the new opponents (matches stay).
    /// </summary>
    public void RecieveRefreshedOpponent(List<PVPPlayer> opponents)
    {
        waitingForRefresh = false;
        // A null list only clears the wait flag, and the current rows stay as they are.
        if (opponents == null)
            return;
        // Past matches keep their current order and are placed after the new opponent rows, so
        // opponents stay on top.
        List<PVPMatch> matches = elements.FindAll(x => !x.IsOpponent).ConvertAll(x => x.Data);
        // Each new row copies the opponent's id, rating and army strength and has no match id, so
        // it counts as an opponent. The attacker is the current account.
        List<PVPMatch> rows = opponents.ConvertAll(o => new PVPMatch
        {
            defencePVPPlayer = o,
            defence_pvp_player_account_id = o.account_id,
            currentDefenderRating = o.rating,
            currentDefenderStrength = o.armyStrength,
            attack_pvp_player_account_id = JalviRo.GetAccountId()
        });
        rows.AddRange(matches);
        // Init rebuilds everything, so every row, including the kept matches, is destroyed and
        // created again.
        Init(rows);
    }
}

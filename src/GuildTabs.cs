/*
 * Two guild window tabs driven by server answers. GuildsTab shows the cached rating or assortment
 * at once, swaps in fresh lists when guilds change, and shows name search results;
 * WaitingForSearchGuilds keeps those results from being replaced. GuildAttackTab requests the
 * guild's wars, fills three war slots and loads the chosen enemy guild's members. The requests go
 * out through JalviRo, and the matching Recieve methods must be called with the answers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guild window's list of guilds: the rating or the assortment (guilds to join), or the
/// guilds found by name.
/// </summary>
public class GuildsTab : MonoBehaviourExt
{
    public enum State { Rating, Assortment }

    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UIAnchor TopElementBorder;

    public bool WaitingForSearchGuilds { get; private set; }
    State state;

    GuildElementsController Guilds { get { return transform.Find("Guilds").GetComponent<GuildElementsController>(); } }
    UIInput SearchInput { get { return transform.Find("SearchInput").GetComponent<UIInput>(); } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("SearchButton").gameObject, OnSearchClick);
    }

    public void Show(State _state)
    {
        state = _state;
        gameObject.SetActive(true);
        // Clearing a pending search lets RecieveGuildsChanged update the list again.
        WaitingForSearchGuilds = false;
        Guilds.SetBorders(TopElementBorder.transform, LeftElementBorder.transform, RightElementBorder.transform);
        // the cached list now; the fresh one comes with RecieveGuildsChanged
        Guilds.Init(state == State.Rating ? JalviRo.AllGuildInfo.GetGuildsRating() : JalviRo.AllGuildInfo.GetGuildsAssortment(), GuildElement.State.GUILD_VIEW);
    }

    public void Hide()
    {
        WaitingForSearchGuilds = false;
        gameObject.SetActive(false);
    }

    void OnSearchClick()
    {
        string name = SearchInput.text.Trim();
        // A blank or all-space name is ignored, and only one search may be pending.
        if (name == string.Empty || WaitingForSearchGuilds)
            return;
        WaitingForSearchGuilds = true;
        JalviRo.SearchGuildsByName(name);
    }

    public void RecieveAllSearchGuildData(List<GuildInfoData> guilds)
    {
        WaitingForSearchGuilds = false;
        Guilds.Init(guilds, GuildElement.State.GUILD_VIEW);
    }

    public void RecieveGuildsChanged()
    {
        // Skipped while the tab is hidden or a search is pending, so found guilds are not
        // overwritten by the rating or assortment.
        if (gameObject.activeSelf && !WaitingForSearchGuilds)
            Guilds.Init(state == State.Rating ? JalviRo.AllGuildInfo.GetGuildsRating(false) : JalviRo.AllGuildInfo.GetGuildsAssortment(false), GuildElement.State.GUILD_VIEW, false);
    }

    public void RecieveFailedRequest()
    {
        WaitingForSearchGuilds = false;
        Guilds.RecieveFailedRequest();
    }
}

/// <summary>
/// The guild's attack wars (children Wars/War_1 ... 3): choosing one loads the enemy guild's
/// members to attack.
/// </summary>
public class GuildAttackTab : MonoBehaviourExt
{
    const int WARS_SHOWN = 3;

    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UIAnchor TopElementBorder;

    public bool WaitingForGuildWars { get; private set; }
    public bool WaitingForEnemyMembers { get; private set; }
    /// <summary>
    /// -1 until a war is chosen.
    /// </summary>
    int curWarId = -1;

    GuildMemberElementsController Members { get { return transform.Find("Members").GetComponent<GuildMemberElementsController>(); } }

    public void Show(int chosenWarId)
    {
        gameObject.SetActive(true);
        curWarId = chosenWarId;
        // Members stay hidden and the waiting label shows until the wars arrive.
        SetWaitingForWarsState();
        JalviRo.GetGuildWars();
    }

    public void Hide()
    {
        WaitingForGuildWars = WaitingForEnemyMembers = false;
        gameObject.SetActive(false);
    }

    public void SetWaitingForWarsState()
    {
        WaitingForGuildWars = true;
        transform.Find("Waiting_TF").gameObject.SetActive(true);
        Members.gameObject.SetActive(false);
    }

    public void RecieveGuildWarsReady()
    {
        WaitingForGuildWars = false;
        transform.Find("Waiting_TF").gameObject.SetActive(false);
        List<GuildWarData> wars = JalviRo.AllGuildInfo.GetAttackGuildWars(false);
        for (int i = 0; i < WARS_SHOWN; i++)
        {
            // Slots past the war count get no war and no click handler; each slot is numbered 1 to
            // 3.
            GuildWarData war = i < wars.Count ? wars[i] : null;
            transform.Find("Wars/War_" + (i + 1)).GetComponent<WarGuildElement>()
                .Init(war, war == null ? (Common.VoidDelegate)null : delegate { ChooseWar(war); }, i + 1, WarGuildElement.ViewState.IN_ATTACK_TAB);
        }
        // The previously chosen war is kept when it is still listed; otherwise the first war is
        // taken, and with no wars nothing is loaded.
        GuildWarData chosen = wars.Find(x => x.id == curWarId);
        if (chosen == null && wars.Count > 0)
            chosen = wars[0];
        if (chosen != null)
            ChooseWar(chosen);
    }

    void ChooseWar(GuildWarData war)
    {
        // The id is set before the request, so GetCurGuildWarId already reports this war while its
        // members load.
        curWarId = war.id;
        WaitingForEnemyMembers = true;
        JalviRo.GetEnemyGuildMembers(war.GetEnemyGuild().id);
    }

    public void RecieveEnemyGuildMembers(GuildMemberData[] members)
    {
        WaitingForEnemyMembers = false;
        Members.gameObject.SetActive(true);
        Members.SetBorders(TopElementBorder.transform, LeftElementBorder.transform, RightElementBorder.transform);
        // A null answer gives an empty list, and the enemy view has no requests or profiles to
        // show.
        Members.InitItems(new List<GuildMemberData>(members ?? new GuildMemberData[0]), new List<MemberRequestInfo>(), new List<RequestProfile>(), GuildMemberElement.State.ENEMY_GUILD, true);
    }

    public int GetCurGuildWarId()
    {
        return curWarId;
    }

    public int GetCurGuildWarIndex()
    {
        return JalviRo.AllGuildInfo.GetCurGuildWarIndex(curWarId);
    }
}

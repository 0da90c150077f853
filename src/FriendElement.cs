/*
 * Builds and drives the friends list shown by FriendsWindow. FriendElementsController creates one
 * FriendElement per FriendElementData from a prefab and stacks the rows top-down on its vertical
 * slider. Each row sends its button taps back to FriendsWindow.instance. The window later fills
 * the rows' new-message badges, warlord marks and energy markers through the controller. For a
 * chat, the controller hides every row but one and scrolls that row to the top; afterwards it
 * shows them all again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of the friends list: a friend (chat, gift of energy) or an incoming invite (accept,
/// decline), with the friend's new messages and whether their warlord was used.
/// </summary>
public class FriendElement : MonoBehaviour
{
    public FriendElementData Data { get; private set; }

    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }
    GameObject Child(string path) { return transform.Find(path).gameObject; }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(Child("SpeechButton"), OnSpeechClick);
        ButtonEventListener.AddFunctionToButton(Child("AcceptButton"), delegate { FriendsWindow.instance.RecieveAcceptInvite(Data); });
        ButtonEventListener.AddFunctionToButton(Child("DeclineButton"), delegate { FriendsWindow.instance.RecieveDeclineInvite(Data); });
    }

    public void Init(FriendElementData data)
    {
        // Data is set only here, so the button handlers wired in Start use whatever data the last
        // Init gave.
        Data = data;
        Label("Name_TF").text = data.Name;
        Label("Level_TF").text = data.Level.ToString();
        transform.Find("Flag").GetComponent<UISprite>().spriteName = data.GetSpriteByCountry();
        // Friends get the chat button; invites get accept and decline instead.
        Child("SpeechButton").SetActive(data.IsFriend);
        Child("AcceptButton").SetActive(!data.IsFriend);
        Child("DeclineButton").SetActive(!data.IsFriend);
        // The energy marker is up when this data can no longer get energy, and SetEnergySent keeps
        // it hidden for invites.
        SetEnergySent(!data.CanSendEnergy());
        // The badge and the warlord mark start cleared; SetFriendsNewMessagesCount and
        // SetFriendUsageStats fill them in later.
        SetNewMessages(0);
        SetWarlordUsed(false);
    }

    void OnSpeechClick()
    {
        // This toggles on the window's ChatShown flag, so tapping any row's button while a chat is
        // open closes that chat rather than switching to this friend.
        if (FriendsWindow.ChatShown)
            FriendsWindow.instance.HideChat();
        else
            FriendsWindow.instance.ShowChat(this);
    }

    public void SetSpeechButtonHighlighted(bool highlighted)
    {
        transform.Find("SpeechButton").GetComponent<UISprite>().color = highlighted ? Color.yellow : Color.white;
    }

    public void SetEnergySent(bool sent)
    {
        Child("EnergySent").SetActive(sent && Data.IsFriend);
    }

    public void SetNewMessages(int count)
    {
        Child("NewMessages").SetActive(count > 0);
        // The count is written even when it is zero, but the badge is hidden then.
        Label("NewMessages/Label").text = count.ToString();
    }

    public void SetWarlordUsed(bool used)
    {
        Child("WarlordUsed").SetActive(used);
    }

    public void SetWidth(float width)
    {
        Transform bg = transform.Find("BG");
        bg.localScale = new Vector3(width, bg.localScale.y, bg.localScale.z);
    }
}

/// <summary>
/// The friends list, top-down; while chatting only the chat's friend stays, on top.
/// </summary>
public class FriendElementsController : ElementSlider
{
    /// <summary>
    /// This is static, so SetElementWidth on one controller also changes the starting width of
    /// controllers created later.
    /// </summary>
    public static Vector2 RealElementRectangle = new Vector2(600f, 100f);

    readonly List<FriendElement> elements = new List<FriendElement>();
    float width = RealElementRectangle.x;

    public int ElementNum { get { return elements.Count; } }

    public void InitItems(List<FriendElementData> data, bool setOnTop)
    {
        // Old rows are destroyed first, so calling InitItems again replaces the list instead of
        // stacking a second one under it.
        foreach (FriendElement element in elements)
            Destroy(element.gameObject);
        elements.Clear();
        foreach (FriendElementData item in data)
        {
            GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/FriendElement"));
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one;
            FriendElement element = go.GetComponent<FriendElement>();
            element.Init(item);
            element.SetWidth(width);
            elements.Add(element);
        }
        Layout(elements);
        if (setOnTop)
            MoveToLocalPosition(Vector3.zero);
    }

    void Layout(List<FriendElement> shown)
    {
        // Row i sits at y = -100·i. With three rows they sit at 0, -100 and -200, and the slider
        // spans 300 units, down to -300.
        for (int i = 0; i < shown.Count; i++)
            shown[i].transform.localPosition = new Vector3(0f, -RealElementRectangle.y * i, 0f);
        InitVerticalSlider(RealElementRectangle.y * shown.Count, Vector3.zero, new Vector3(0f, -RealElementRectangle.y * shown.Count, 0f), width);
    }

    public void SetElementWidth(float value)
    {
        width = value;
        RealElementRectangle.x = value;
        foreach (FriendElement element in elements)
            element.SetWidth(value);
    }

    public void SetFriendUsageStats(Dictionary<string, FriendUsageStats> stats)
    {
        foreach (FriendElement element in elements)
            element.SetWarlordUsed(stats != null && stats.ContainsKey(element.Data.ID));
    }

    public void SetFriendsNewMessagesCount(List<MessageCount> counts)
    {
        foreach (FriendElement element in elements)
        {
            // Counts are matched by Account_Id, a different field from the ID used for warlord
            // stats. A friend with no entry gets 0, which hides the badge.
            MessageCount count = counts.Find(x => x.accountID == element.Data.Account_Id);
            element.SetNewMessages(count != null ? count.messages : 0);
        }
    }

    /// <summary>
    /// Every friend that could get energy is shown as having got it.
    /// </summary>
    public void SendMeatToAll()
    {
        foreach (FriendElement element in elements)
        {
            // Rows whose data already cannot get energy are skipped. Only the data's canSendEnergy
            // and the row markers change here.
            if (!element.Data.CanSendEnergy())
                continue;
            element.Data.friend.canSendEnergy = 0;
            element.SetEnergySent(true);
        }
    }

    public void SetElementOnTop(FriendElement friend)
    {
        // The slider moves by the row's negated offset: a row at y = -200 moves the list to +200,
        // which brings that row to the top.
        MoveToLocalPosition(new Vector3(0f, -friend.transform.localPosition.y, 0f));
    }

    public void HideAllElementsExept(FriendElement friend)
    {
        // Rows are compared by reference, so only the given row instance stays visible.
        foreach (FriendElement element in elements)
            element.gameObject.SetActive(element == friend);
    }

    /// <summary>
    /// Shows every row again; after a chat the list goes back to its top.
    /// </summary>
    public void ShowAllElements(bool afterChat)
    {
        foreach (FriendElement element in elements)
            element.gameObject.SetActive(true);
        if (afterChat)
            MoveToLocalPosition(Vector3.zero);
    }
}

/*
 * Runs the guild overview tab: guild info, a guild chat and a message input. Show activates the
 * tab, fills the guild container, clears the chat, sizes the frame and input to the borders and
 * requests the posts. RecieveGuildPosts then fills the chat and starts a coroutine loop that
 * requests new posts every Constants.GUILD_POSTS_UPDATE_INTERVAL seconds, and RecieveNewGuildPosts
 * appends each answer. The Waiting flags are true while a request is out. Typed text is checked
 * character by character, and on send it is shown at once and posted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildOverviewTab : MonoBehaviourExt
{
    /// <summary>
    /// Margin on each side: ResizeElements adds twice each offset to the frame size.
    /// </summary>
    private const float FRAME_HEIGHT_OFFSET = 4f;
    private const float FRAME_WIDTH_OFFSET = 15f;

    public UISprite Frame;
    public UIAnchor LeftElementBorder;
    public UIAnchor RightElementBorder;
    public UIAnchor TopElementBorder;
    public UIAnchor BottomElementBorder;
    public GuildContainerController guildContainer;
    public GuildChatController chatController;
    public UIImageButton SendMessageButton;
    public UIInput InputField;
    public UISprite Input_Frame;
    public UISprite BottomChatBG;
    public bool WaitingGuildPosts;
    public bool WaitingNewGuildPosts;

    /// <summary>
    /// False until ResizeElements has run; the first resize is deferred by 0.1 s.
    /// </summary>
    private bool AnchorsReady = false;

    public bool setSelected;

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(SendMessageButton.gameObject, OnSendMesasgeButtonClick);
    }

    /// <summary>
    /// StopAllCoroutines ends any polling loop from an earlier show before the posts are requested
    /// again.
    /// </summary>
    public void Show()
    {
        WaitingGuildPosts = false;
        WaitingNewGuildPosts = false;
        gameObject.SetActive(true);
        StopAllCoroutines();

        guildContainer.InitOnStart(JalviRo.AllGuildInfo.GetPlayerGuild(true));

        chatController.RemoveAllItems();
        if (!AnchorsReady)
        {
            Initializer.WaitForProcedure(0.1f, ResizeElements);
        }
        else
        {
            ResizeElements();
        }

        WaitingGuildPosts = true;
        JalviRo.GetGuildPosts();
        InitInputField();
    }

    public void Hide()
    {
        WaitingGuildPosts = false;
        WaitingNewGuildPosts = false;

        gameObject.SetActive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// Example: a screen height of 640 gives a frame height of 648, and borders 500 apart give a
    /// frame width of 530, which the input frame also takes. The label's line width leaves room for
    /// the send button plus 5 units.
    /// </summary>
    private void ResizeElements()
    {
        float height = Initializer.instance.ScreenSize().y + FRAME_HEIGHT_OFFSET * 2;
        float width = Mathf.Abs(RightElementBorder.transform.position.x - LeftElementBorder.transform.position.x) + FRAME_WIDTH_OFFSET * 2;

        Vector3 new_scale = Frame.transform.localScale;
        new_scale.x = width;
        new_scale.y = height;
        Frame.transform.localScale = new_scale;

        Vector3 input_field_scale = Input_Frame.transform.localScale;
        input_field_scale.x = new_scale.x;
        Input_Frame.transform.localScale = input_field_scale;

        int lineWidth = 0;
        if (ShowSendButton())
        {
            lineWidth = (int)(input_field_scale.x - SendMessageButton.target.transform.localScale.x - 5);
        }
        else
        {
            lineWidth = (int)(input_field_scale.x - 30);
        }
        InputField.label.lineWidth = lineWidth;

        Vector3 bg_scale = BottomChatBG.transform.localScale;
        bg_scale.y = width;
        BottomChatBG.transform.localScale = bg_scale;

        AnchorsReady = true;
    }

    /// <summary>
    /// Posts are reversed before they reach the chat controller, and a null or empty array gives an
    /// empty chat. Existing coroutines are stopped first so that only one polling loop runs.
    /// </summary>
    public void RecieveGuildPosts(GuildMessageData[] guild_posts)
    {
        WaitingGuildPosts = false;

        List<GuildMessageData> guild_posts_list = new List<GuildMessageData>();
        if (guild_posts != null && guild_posts.Length > 0)
        {
            guild_posts_list.AddRange(guild_posts);
        }

        guild_posts_list.Reverse();

        chatController.Init(guild_posts_list, LeftElementBorder.transform.position, RightElementBorder.transform.position, TopElementBorder.transform.position, BottomElementBorder.transform.position);
        StopAllCoroutines();
        StartCoroutine("WaitForUpdateGuildPosts");
    }

    /// <summary>
    /// Appends new posts in reversed order; a null or empty answer only clears the waiting flag.
    /// </summary>
    public void RecieveNewGuildPosts(GuildMessageData[] new_guild_posts)
    {
        WaitingNewGuildPosts = false;

        if (null != new_guild_posts && new_guild_posts.Length > 0)
        {
            var gpList = new List<GuildMessageData>(new_guild_posts);
            gpList.Reverse();
            chatController.AddNewMessages(gpList);
        }
    }

    /// <summary>
    /// Restarts itself after each request, forming a loop that runs until StopAllCoroutines is
    /// called in Show, Hide or RecieveGuildPosts.
    /// </summary>
    private IEnumerator WaitForUpdateGuildPosts()
    {
        yield return new WaitForSeconds(Constants.GUILD_POSTS_UPDATE_INTERVAL);

        WaitingNewGuildPosts = true;
        JalviRo.GetNewGuildPosts();
        StartCoroutine("WaitForUpdateGuildPosts");
    }

    private bool ShowSendButton()
    {
        return true;
    }

    /// <summary>
    /// NGUI's UIInput sends the named messages to eventReceiver, so OnMessageInputed and
    /// OnInputChanged are reached by these names. The localized prompt is both the starting text
    /// and the default text, and OnInputChanged then sets the send button's state for it.
    /// </summary>
    private void InitInputField()
    {
        InputField.functionName = "OnMessageInputed";
        InputField.onInputChangedFunction = "OnInputChanged";
        InputField.validator = InputMessageValidator;
        InputField.text = Localization.instance.Get("#input_guild_message");
        InputField.useLabelTextAtStart = false;
        InputField.defaultText = InputField.text;
        InputField.eventReceiver = gameObject;
        InputField.useLabelTextAtStart = false;
        SendMessageButton.gameObject.SetActive(ShowSendButton());

        OnInputChanged();
    }

    private void OnMessageInputed()
    {
        if (IsRightMessageInput(InputField.text))
        {
            RecieveMesasgeInputed();
        }
    }

    private void OnInputChanged()
    {
        var inputStr = InputField.text;
        if (IsRightMessageInput(inputStr))
        {
            SetSendButtonEnabled(true);
        }
        else
        {
            SetSendButtonEnabled(false);
        }
    }

    private void SetSendButtonEnabled(bool _enabled)
    {
        SendMessageButton.isEnabled = _enabled;
    }

    /// <summary>
    /// Valid text is non-empty, passes MyUtil's letter check, has no two spaces in a row and must
    /// fit the input. The label is measured with the caret appended, and its printed height times
    /// the label's x scale must stay below the input frame's height: for example, 1.5 × 20 = 30
    /// fits a frame of 32. The label text is then set back to the input whatever the result.
    /// </summary>
    private bool IsRightMessageInput(string inputStr)
    {
        var res = !string.IsNullOrEmpty(inputStr) && MyUtil.StringHasLatinOrCirillicOnlyLetters(inputStr) && !MyUtil.StringHasTwoSpacesInRow(inputStr);
        if (res)
        {
            InputField.label.text = inputStr + InputField.caratChar;
            Vector2 print_size = InputField.label.font.CalculatePrintedSize(InputField.label.processedText, false, InputField.label.symbolStyle);
            print_size *= InputField.label.transform.localScale.x;
            res = print_size.y < Input_Frame.transform.localScale.y;
        }
        InputField.label.text = inputStr;

        return res;
    }

    /// <summary>
    /// Checks the text as it would be with the new character added; returning '\0' makes UIInput
    /// drop the character.
    /// </summary>
    private char InputMessageValidator(string currentText, char nextChar)
    {
        if (IsRightMessageInput(currentText + nextChar))
        {
            return nextChar;
        }
        else
        {
            return '\0';
        }
    }

    private void OnSendMesasgeButtonClick()
    {
        if (IsRightMessageInput(InputField.text))
        {
            RecieveMesasgeInputed();
        }
    }

    /// <summary>
    /// Empty text and the localized prompt return early without sending. Otherwise the message is
    /// added to the chat locally before JalviRo.AddGuildPost sends it, and the field is selected
    /// again at the end of the frame.
    /// </summary>
    private void RecieveMesasgeInputed()
    {
        var messageToAdd = InputField.text;

        if (messageToAdd == string.Empty || messageToAdd == Localization.instance.Get("#input_guild_message"))
        {
            return;
        }

        InputField.text = string.Empty;
        GuildMessageData guildMessage = GuildMessageData.CreateThisPlayerMessage(messageToAdd);
        chatController.AddThisPlayerMessage(guildMessage);

        JalviRo.AddGuildPost(messageToAdd);

        StartCoroutine(SelectInput());
    }

    private IEnumerator SelectInput()
    {
        yield return new WaitForEndOfFrame();
        InputField.selected = true;
    }

    void Update()
    {
    }
}

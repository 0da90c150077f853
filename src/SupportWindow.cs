/*
 * ShowSupportWindow stores isSpecial on the shared instance and shows the window. The send button
 * passes the contacts, message, platform, bought bank item count, language and that flag to
 * JalviRo.MessegToSupportSend. OnSendToSupportResponse reports the result. The static
 * WaitingSupportWindowAnswer flag is set on send and cleared only by the response, so further
 * sends are ignored until the response arrives.
 */
using UnityEngine;

/// <summary>
/// A message to support (contacts and text); the server's answer is told to the player.
/// isSpecial marks a message sent from an error screen.
/// </summary>
public class SupportWindow : WindowScriptCore<SupportWindow>
{
    public static bool WaitingSupportWindowAnswer { get; private set; }

    bool isSpecial;

    UIInput Contacts { get { return transform.Find("ContactsInput").GetComponent<UIInput>(); } }
    UIInput Message { get { return transform.Find("MessageInput").GetComponent<UIInput>(); } }
    UILabel Info_TF { get { return transform.Find("Info_TF").GetComponent<UILabel>(); } }

    void Start()
    {
        ButtonEventListener.AddFunctionToButton(transform.Find("SendButton").gameObject, OnSendClick);
        ButtonEventListener.AddFunctionToButton(transform.Find("CloseButton").gameObject, delegate { WindowManager.HideWindow(NAME); });
    }

    public static void ShowSupportWindow(bool special)
    {
        instance.isSpecial = special;
        WindowManager.ShowWindow(NAME);
        instance.Info_TF.text = Localization.instance.Get("#support_descr");
    }

    void OnSendClick()
    {
        // A message of only whitespace counts as empty and is not sent.
        if (WaitingSupportWindowAnswer || Message.text.Trim() == string.Empty)
            return;
        WaitingSupportWindowAnswer = true;
        Info_TF.text = Localization.instance.Get("#support_sending");
        JalviRo.MessegToSupportSend(Contacts.text, Message.text, Application.platform.ToString(),
            UserDataStorage.dataobj.user_data.bought_bank_items.Count, Localization.instance.currentLanguage.ToString(), isSpecial);
    }

    public void OnSendToSupportResponse(bool sent)
    {
        WaitingSupportWindowAnswer = false;
        Info_TF.text = Localization.instance.Get(sent ? "#support_sent" : "#support_failed");
        // Only a sent message is cleared; after a failure the text stays, so the player can send
        // it again.
        if (sent)
            Message.text = string.Empty;
    }
}

using UnityEngine;

/// <summary>
/// A private message in the friends chat: the sender's name and the text, own messages on the
/// right. ElementRectangle is its measured size.
/// </summary>
public class MessageElement : MonoBehaviour
{
    public MessageData Data { get; private set; }
    public Vector2 ElementRectangle { get; private set; }

    public static MessageElement CreateMessageElement(Transform parent, Vector3 localPosition, MessageData data)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/MessageElement"));
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.transform.localScale = Vector3.one;
        MessageElement element = go.GetComponent<MessageElement>();
        element.Init(data);
        return element;
    }

    void Init(MessageData data)
    {
        Data = data;
        UILabel text = transform.Find("Message_TF").GetComponent<UILabel>();
        text.lineWidth = (int)ChatController.MessageLineWidth;
        text.text = data.message;
        transform.Find("Nick_TF").GetComponent<UILabel>().text = data.ThisPlayerMessage ? string.Empty : data.playerFromName;
        Vector3 size = NGUIMath.CalculateAbsoluteWidgetBounds(transform, false).size;
        ElementRectangle = new Vector2(size.x, size.y);
    }
}

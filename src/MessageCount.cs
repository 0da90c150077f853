/// <summary>
/// Pairs an account id with a message count and formats both as text.
/// </summary>
public class MessageCount
{
	public string accountID;

	public int messages;

	public override string ToString()
	{
		return string.Format("MessageCount: account_id: {0}, messages: {1}", this.accountID, this.messages);
	}
}

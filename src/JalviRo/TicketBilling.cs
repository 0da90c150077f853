using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary>
	/// Daily tickets bought in the store: the server registers and checks each purchase; the
	/// player's tickets come back as packed xml.
	/// </summary>
	public class TicketBilling : GSService<TicketBilling>
	{
		public event TicketResponseCallback TicketSendResponse;
		public event TicketResponseCallback TicketUpgradeSendResponse;
		public event TicketResponseCallback TicketGetResponse;

		public static bool UrlForSoftHandleError(string url)
		{
			// Compares with the full address Url builds, so the caller must pass a string built
			// the same way, not the bare path.
			return url == Url("tickets/get_tickets");
		}

		public void SendTicketData(string transactionId, string productId, BillingProvider provider, string userBillingId, string originalId)
		{
			// The provider goes as its enum name in lower case: BillingProvider.Android is sent as
			// "android".
			Send("tickets/create", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "tickets_b64_gzip_xml_data");
				if (TicketSendResponse != null)
					TicketSendResponse(errDesc, xmlData);
			}, "transaction_id", transactionId, "product_id", productId, "provider", provider.ToString().ToLowerInvariant(), "user_billing_id", userBillingId, "original_id", originalId);
		}

		public void SendTicketUpgrade(string transactionId, string prevTransactionId, string productId, BillingProvider provider, string userBillingId, string originalId)
		{
			// Same fields as create plus prev_transaction_id; the answer raises
			// TicketUpgradeSendResponse, not TicketSendResponse.
			Send("tickets/upgrade", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "tickets_b64_gzip_xml_data");
				if (TicketUpgradeSendResponse != null)
					TicketUpgradeSendResponse(errDesc, xmlData);
			}, "transaction_id", transactionId, "prev_transaction_id", prevTransactionId, "product_id", productId, "provider", provider.ToString().ToLowerInvariant(), "user_billing_id", userBillingId, "original_id", originalId);
		}

		public void GetTicketData()
		{
			Send("tickets/get_tickets", (errDesc, result) =>
			{
				byte[] xmlData = UnpackField(ref errDesc, result, "tickets_b64_gzip_xml_data");
				if (TicketGetResponse != null)
					TicketGetResponse(errDesc, xmlData);
			});
		}

		public static void CreateIosTicket(IosTicketCallback callback, string productId, string bundleId, string transactionId)
		{
			// The callback gets a null transaction_id when the result is null, lacks that key or
			// holds a dict or array there, since GetPListString then returns its default.
			Send("tickets/create_ios", (errDesc, result) => callback(errDesc, Tools.GetPListString(result, "transaction_id")),
				"product_id", productId, "bundle_id", bundleId, "transaction_id", transactionId);
		}

		public static void UpgradeIosTicket(IosTicketCallback callback, string productId, string bundleId, string transactionId, string prevTransactionId)
		{
			Send("tickets/upgrade_ios", (errDesc, result) => callback(errDesc, Tools.GetPListString(result, "transaction_id")),
				"product_id", productId, "bundle_id", bundleId, "transaction_id", transactionId, "prev_transaction_id", prevTransactionId);
		}
	}
}

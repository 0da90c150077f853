/*
 * Wraps the invites endpoints. Each method posts one request through Send, and the answer, or a
 * send-time error with no data, goes to the matching event. An event with no subscriber is
 * skipped.
 */
using static PList.PListContainer;

public partial class JalviRo
{
	/// <summary> Friend invites: create (by a player's id or with custom data), accept, remove, list. </summary>
	public class Invites : GSService<Invites>
	{
		public event InvitesCreateCallback OnCreate;
		public event InvitesAcceptCallback OnAccept;
		public event NetworkOperationCallback OnRemove;
		public event InvitesGetListCallback OnGetList;

		/// <summary>
		/// Returns true only for the get_list URL built from the current base address.
		/// </summary>
		public static bool UrlForSoftHandleError(string url)
		{
			return url == Url("invites/get_list");
		}

		public void Create(string data, bool isPlayerId)
		{
			// The data is posted under player_unique_id or custom_data, depending on isPlayerId.
			Send("invites/create", (errDesc, result) =>
			{
				if (OnCreate != null)
					OnCreate(errDesc, Tools.GetPListInt(result, "created") == 1, Tools.GetPListInt(result, "invite_id"));
			}, isPlayerId ? "player_unique_id" : "custom_data", data);
		}

		public void Accept(string inviteId)
		{
			Send("invites/accept", (errDesc, result) =>
			{
				if (OnAccept != null)
					OnAccept(errDesc, Tools.GetPListInt(result, "accepted") == 1, Tools.GetPListString(result, "social_id"));
			}, "invite_id", inviteId);
		}

		public void Remove(string inviteId)
		{
			Send("invites/remove", (errDesc, result) =>
			{
				if (OnRemove != null)
					OnRemove(errDesc);
			}, "invite_id", inviteId);
		}

		/// <summary> max 0 asks for every invite. </summary>
		public void GetList(InviteDirection direction, int max)
		{
			Send("invites/get_list", (errDesc, result) =>
			{
				// If the field can't be unpacked, errDesc becomes that error and xmlData is null.
				// The count is then reported as 0. The direction is sent as its lower-cased enum
				// name.
				byte[] xmlData = UnpackField(ref errDesc, result, "invites_b64_gzip_xml_data");
				if (OnGetList != null)
					OnGetList(errDesc, direction, xmlData == null ? 0 : Tools.GetPListInt(result, "count"), xmlData);
			}, "direction", direction.ToString().ToLowerInvariant(), "max", max.ToString());
		}
	}
}

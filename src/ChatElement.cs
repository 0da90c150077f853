/*
 * Builds one chat line: it picks localized nickname and body templates by message type and fills
 * them from the CommonMessage in Data. It also sizes and positions the two labels and records
 * their on-screen bounds. Init must run after Data is assigned, because it calls setStringText and
 * then measures the laid-out labels. CollidedWithNick depends on the NickRectangle that Init
 * stores. Nick taps, arriving through RecieveOnNickClick, open a private conversation in
 * ChatWindow. The info button fades to PlayerInfoWindow for the sender.
 */
using System;
using System.Collections.Generic;
using Unibill.Impl;
using UnityEngine;

public class ChatElement : MonoBehaviourExt
{
	public UILabel Message_TF;

	public UILabel Nick_TF;

	public GameObject Info_Btn;

	public GameObject Friend_img;

	public CommonMessage Data;

	public Vector2 ElementRectangle;

	public Vector2 NickRectangle;

	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(this.Info_Btn, new Common.VoidDelegate(this.onInfoBtnClick));
	}

	/// <summary>
	/// Tests a world-space point against a box that starts at the nick label's position and extends
	/// by NickRectangle in positive x and y. Until Init has set NickRectangle, the box is
	/// zero-sized.
	/// </summary>
	public bool CollidedWithNick(Vector3 globalPos)
	{
		Vector3 vector = this.Nick_TF.transform.position;
		bool insideX = globalPos.x >= vector.x && globalPos.x <= vector.x + this.NickRectangle.x;
		bool insideY = globalPos.y >= vector.y && globalPos.y <= vector.y + this.NickRectangle.y;
		return insideX && insideY;
	}

	public void RecieveOnNickClick()
	{
		this.onNickClick();
	}

	/// <summary>
	/// Another player's message opens a private chat with its sender. Your own message opens one
	/// with its recipient, but only while the window is in PM state.
	/// </summary>
	private void onNickClick()
	{
		if (this.Data != null && !string.IsNullOrEmpty(this.Data.from_profile_id))
		{
			if (this.Data.from_profile_id != JalviRo.GetAccountId())
			{
				ChatWindow.instance.writeToUser(this.Data.from_profile_id, this.Data.nickname);
			}
			else if (ChatWindow.instance.curState == ChatWindow.ChatState.PM && !string.IsNullOrEmpty(this.Data.to_profile_id))
			{
				ChatWindow.instance.writeToUser(this.Data.to_profile_id, this.Data.to_nickname);
			}
		}
	}

	private void onInfoBtnClick()
	{
		if (this.Data != null)
		{
			// Runs inside the fade transition, so the chat window is hidden and the player window
			// opened mid-fade. The friend flag is read from the friend icon's active state.
			Common.VoidDelegate action = delegate
			{
				PlayerInfoWindow.cameFrom = PlayerInfoWindow.PreviusWindow.ChatWindow;
				WindowManager.HideWindow(ChatWindow.NAME, true);
				PlayerInfoWindow.initPlayerInfoWindow(this.Data.from_profile_id, this.Friend_img.active);
			};
			WindowManager.instance.TweenWindowChangeFadeWithDelegate(action, 1f, null);
		}
	}

	/// <summary>
	/// Space reserved beside the nick is the label's integer x scale plus 50, minus a further 160.
	/// For example, width 800 with scale 1 gives 800 - 51 - 160 = 589 for the message line width.
	/// </summary>
	public void Init(float message_width, bool isFriend)
	{
		this.Friend_img.SetActive(isFriend);
		// Runs before the line widths below are reassigned, so the AUTO centring shift uses
		// whatever lineWidth the label already had.
		this.setStringText();
		int num = (int)this.Nick_TF.transform.lossyScale.x;
		if (isFriend)
		{
			this.Message_TF.transform.localPosition = new Vector3(this.Message_TF.transform.localPosition.x + 30f, this.Message_TF.transform.localPosition.y, this.Message_TF.transform.localPosition.z);
		}
		num += 50;
		this.Message_TF.lineWidth = (int)message_width - num - 160;
		if (this.Data.type == CommonMessage.MESSAGETYPE.AUTOGUILD)
		{
			// Guild system messages put all their text in the nick label, so it gets the wider
			// limit: 800 - 51 - 90 = 659 in the same example.
			this.Nick_TF.lineWidth = (int)message_width - num - 90;
		}
		// Bounds are measured after the text is set, so they reflect the final wrapped label
		// sizes.
		this.NickRectangle = (Vector2)NGUIMath.CalculateAbsoluteWidgetBounds(this.Nick_TF.transform, false).size;
		Vector3 vector = NGUIMath.CalculateAbsoluteWidgetBounds(base.transform, false).size;
		this.ElementRectangle = new Vector2(vector.x, vector.y);
		if (string.IsNullOrEmpty(this.Data.nickname))
		{
			this.Info_Btn.SetActive(false);
		}
	}

	private void setStringText()
	{
		string timeText = string.Empty;
		if (!string.IsNullOrEmpty(this.Data.publish_time))
		{
			DateTime dateTime = UserDataStorage.ServerTimeToLocal(this.Data.publishDateTime);
			timeText = string.Format("{0:D2}:{1:D2}", dateTime.Hour, dateTime.Minute);
		}
		// Untyped messages are classified permanently as MY or OPPONENT by comparing the sender
		// with the current account, which changes Data itself.
		if (this.Data.type == CommonMessage.MESSAGETYPE.NO)
		{
			if (this.Data.from_profile_id == JalviRo.GetAccountId())
			{
				this.Data.type = CommonMessage.MESSAGETYPE.MY;
			}
			else
			{
				this.Data.type = CommonMessage.MESSAGETYPE.OPPONENT;
			}
		}
		string nickText = string.Empty;
		string bodyText = string.Empty;
		switch (this.Data.type)
		{
		case CommonMessage.MESSAGETYPE.GM:
			nickText = Localization.instance.Get("#chat_element_nick_gm");
			bodyText = Localization.instance.Get("#chat_element_body_gm");
			break;
		case CommonMessage.MESSAGETYPE.MY:
			nickText = Localization.instance.Get("#chat_element_nick_my");
			bodyText = Localization.instance.Get("#chat_element_body_my");
			break;
		case CommonMessage.MESSAGETYPE.OPPONENT:
			nickText = Localization.instance.Get("#chat_element_nick_opponent");
			bodyText = Localization.instance.Get("#chat_element_body_opponent");
			break;
		case CommonMessage.MESSAGETYPE.OFFICER:
			nickText = Localization.instance.Get("#chat_element_nick_officer");
			bodyText = Localization.instance.Get("#chat_element_body_officer");
			break;
		case CommonMessage.MESSAGETYPE.AUTO:
			nickText = string.Empty;
			bodyText = Localization.instance.Get("#chat_element_body_auto");
			// Automatic messages have no nick; the body is top-centred by moving its pivot and
			// shifting it right by half the line width.
			this.Message_TF.pivot = UIWidget.Pivot.Top;
			this.Message_TF.transform.localPosition = new Vector3(this.Message_TF.transform.localPosition.x + (float)(this.Message_TF.lineWidth / 2), this.Message_TF.transform.localPosition.y, this.Message_TF.transform.localPosition.z);
			break;
		}
		if (this.Data.type == CommonMessage.MESSAGETYPE.AUTOGUILD)
		{
			nickText = Localization.instance.Get("#guild_system_message");
			nickText = nickText.Replace("%message%", Localization.instance.Get(this.Data.message));
			nickText = nickText.Replace("%time%", timeText);
			// Every key in the extra JSON object replaces a matching %key% placeholder. This
			// requires extra to decode to an object.
			Dictionary<string, object> dictionary = (Dictionary<string, object>)MiniJSON.jsonDecode(this.Data.extra);
			foreach (KeyValuePair<string, object> keyValuePair in dictionary)
			{
				nickText = nickText.Replace("%" + keyValuePair.Key + "%", keyValuePair.Value.ToString());
			}
			if (dictionary.ContainsKey("raid_data_id"))
			{
				// A raid id is resolved to the boss monster's display name for %boss_id%.
				int id = int.Parse(dictionary["raid_data_id"].ToString());
				string name = GuildBossRaidsDataHelper.GetAllBossRaidById(id).bossMonster.GetName();
				nickText = nickText.Replace("%boss_id%", name);
			}
		}
		else
		{
			if (ChatWindow.instance.curState == ChatWindow.ChatState.PM && this.Data.type == CommonMessage.MESSAGETYPE.MY)
			{
				string to_nickname = this.Data.to_nickname;
				if (to_nickname == null)
				{
					to_nickname = string.Empty;
				}
				// While viewing private messages, your own lines show ">>" followed by the
				// recipient, with a missing recipient treated as empty.
				nickText = nickText.Replace("%name%", string.Format(">>", new object[0]) + to_nickname);
			}
			else
			{
				nickText = nickText.Replace("%name%", this.Data.nickname);
			}
			nickText = nickText.Replace("%time%", timeText);
			bodyText = bodyText.Replace("%val%", this.Data.message);
		}
		this.Nick_TF.text = nickText;
		this.Message_TF.text = bodyText;
	}
}

/*
 * Declares the delegate types that server operations answer through. Each delegate takes a
 * GSErrorDescription first and then whatever the operation returns.
 */
using System.Collections.Generic;

public partial class JalviRo
{
	// Callbacks the library's services raise, with the arguments their invocations pass.
	public delegate void AccountUpdatedCallback(GSErrorDescription operationResult, UserData userData, int timestamp, int king_midas, int paying, int gems, int contribution, DataFormat dataFormat, Dictionary<string, object> friends);
	/// <summary>
	/// Operations with nothing to return pass only the result description.
	/// </summary>
	public delegate void CheckVersionCallback(GSErrorDescription operationResult);
	public delegate void CheckGoogleReceiptCallback(GSErrorDescription operationResult, string transaction_id);
	public delegate void CheckAppleReceiptCallback(GSErrorDescription operationResult, string transaction_id);
	/// <summary>
	/// The achievement data arrives as a raw byte array.
	/// </summary>
	public delegate void AchievementCallback(GSErrorDescription operationResult, byte[] xmlData);
	public delegate void ApplyPvERatingCallback(GSErrorDescription operationResult);
	public delegate void ChatStateCallback(GSErrorDescription operationResult, ChatState state);

	/// <summary>
	/// Guild operations that return a member, guild or match pass it as a byte array.
	/// </summary>
	public delegate void AcceptMemberRequestCallback(GSErrorDescription operationResult, byte[] member);
	public delegate void AddGuildPostCallback(GSErrorDescription operationResult);
	/// <summary>
	/// The flag reports whether the attack was created.
	/// </summary>
	public delegate void AttackGuildCallback(GSErrorDescription operationResult, bool created);
	public delegate void AttackGuildMemberCallback(GSErrorDescription operationResult, byte[] match);
	public delegate void ChangeMemberRankCallback(GSErrorDescription operationResult, byte[] member);
	/// <summary>
	/// The flag reports whether the name already exists.
	/// </summary>
	public delegate void CheckGuildNameCallback(GSErrorDescription operationResult, bool doesExist);
	public delegate void CreateGuildCallback(GSErrorDescription operationResult, byte[] guild);
	public delegate void DropGuildCallback(GSErrorDescription operationResult);
	public delegate void EditGuildCallback(GSErrorDescription operationResult, byte[] guild);
	public delegate void EndGuildCastleUpgradeCallback(GSErrorDescription operationResult);
}

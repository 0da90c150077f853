/*
 * Turns server error replies and caught exceptions into error description objects that carry an
 * ErrorCodes category, the raw native code, a message and, where given, a trace or the exception.
 * Numeric server codes are sorted into categories by a switch, while exceptions are sorted only by
 * whether they are web exceptions. CreateDescription is the path for server errors: it joins title
 * and message into display text, looks up the category and, for an active PvP match or a guild
 * join cooldown, parses extra numbers out of the raw message and returns a subclass. Callers read
 * those numbers by checking the runtime type.
 */
using System;

public partial class JalviRo
{
	public class GSErrorDescription
	{		
		/// <summary>
		/// Shared instance with native code 0, meaning no error.
		/// </summary>
		internal static readonly GSErrorDescription NoErrorDescription = new GSErrorDescription(0, ErrorCodes.NoError, string.Empty);
		/// <summary>
		/// Native code -2 is paired with an explicit category, so the numeric lookup is never used
		/// for it.
		/// </summary>
		internal static readonly GSErrorDescription FailForGuestDescription = new GSErrorDescription(-2, ErrorCodes.GSFailForGuest, "Failed for guest account");
		
		/// <summary>
		/// The category comes from the numeric switch; any number without a case becomes Unknown.
		/// </summary>
		internal GSErrorDescription(int nativeCode, string message)
		{
			NativeCode = nativeCode;
			Message = message;
			ErrorCode = GetErrorCode(nativeCode);
		}

		internal GSErrorDescription(int nativeCode, ErrorCodes errorCode, string message)
		{
			NativeCode = nativeCode;
			Message = message;
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Only this constructor sets Trace, so every other instance leaves it null.
		/// </summary>
		internal GSErrorDescription(int nativeCode, ErrorCodes errorCode, string message, string trace)
		{
			NativeCode = nativeCode;
			Message = message;
			ErrorCode = errorCode;
			Trace = trace;
		}
		
		/// <summary>
		/// NativeCode -1 marks descriptions built from an exception. Message is the exception's
		/// full ToString text, which includes the type name and stack trace, not just the
		/// exception's own message.
		/// </summary>
		internal GSErrorDescription(Exception exc)
		{
			NativeCode = -1;
			Message = exc.ToString();
			ErrorCode = GetErrorCode(exc);
			Exception = exc;
		}

		/// <summary>
		/// The given category is only a fallback. The exception's own classification wins when it
		/// is known, so a WebException still becomes WebError whatever code the caller passes.
		/// </summary>
		internal GSErrorDescription(Exception exc, ErrorCodes errorCode)
		{
			NativeCode = -1;
			Message = exc.ToString();
			ErrorCode = GetErrorCode(exc);
			Exception = exc;
			if (ErrorCode == ErrorCodes.Unknown)
				ErrorCode = errorCode;
		}
		
		/// <summary>
		/// The setter is private, but code inside this class can still assign it through an object
		/// initializer, as GetGuildErrorDescription does.
		/// </summary>
		public ErrorCodes ErrorCode { get; private set; }
		public string Message { get; private set; }
		public string Trace { get; private set; }
		public int NativeCode { get; private set; }
		public Exception Exception { get; private set; }
		/// <summary>
		/// No constructor sets this, so it stays 0 unless a caller assigns it. It is the only
		/// property with a public setter.
		/// </summary>
		public int timestamp { get; set; }

		/// <summary>
		/// Maps server codes to categories. A new server code needs a case here, or it becomes
		/// Unknown and CreateDescription will not choose a subclass for it.
		/// </summary>
		static private ErrorCodes GetErrorCode(int nativeCode)
		{
			switch(nativeCode)
			{
			case 503:
				return ErrorCodes.ServerMaintenanceError;
			case 1100:
				return ErrorCodes.StaticContentManagerError;
			case 1104:
				return ErrorCodes.PackNotFoundError;
			case 1105:
				return ErrorCodes.DiffPackNotFoundError;
			case 104:
				return ErrorCodes.NotReachedParamsInQuery;
			case 1404:
				return ErrorCodes.ConfigNotFoundError;
			case 701:
				return ErrorCodes.StoredProfileRevisionGreaterError;
			case 704:
			// Two different numbers lead to the same category here.
			case 13370400:
				return ErrorCodes.ProfileNotFoundError;
			case 705:
				return ErrorCodes.ProfileBase64DecodeError;
			case 706:
				return ErrorCodes.ProfileUnserializeError;
			case 744:
				return ErrorCodes.ProfileCommitError;
			case 708:
				return ErrorCodes.ProfileIntegrityError;
			case 709:
				return ErrorCodes.ProfileIsCheater;
			case 106:
				return ErrorCodes.StrictByAppVersionError;
			case 107:
				return ErrorCodes.ClientAppVersionIsGreaterError;
			case 2006:
				return ErrorCodes.StrictByLevelError;
			case 2014:
				return ErrorCodes.OffersProviderNotFoundError;
			case 2015:
				return ErrorCodes.OffersNotFoundError;
			case 2004:
				return ErrorCodes.RewardNotFoundError;
			case 90005:
				return ErrorCodes.RewardAlreadyAccepted;
			case 105:
				return ErrorCodes.QueryParamValidationError;
			case 903:
				return ErrorCodes.PayloadUnserializeError;
			case 904:
				return ErrorCodes.SaveSessionError;
			case 5600:
				return ErrorCodes.GoogleVerificationDisabledError;
			case 5700:
				return ErrorCodes.GoogleReceiptVerificationRequestError;
			case 5400:
				return ErrorCodes.AppleReceiptVerificationRequestError;
			case 5500:
				return ErrorCodes.AppleVerificationDisabledError;
			case 1400:
				return ErrorCodes.ActionValidationError;
			case 1406:
				return ErrorCodes.CriticalActionValidationError;
			case 7001:
				return ErrorCodes.PVPPlayerNotFound;
			case 7002:
				return ErrorCodes.PVPMatchNotFoundError;
			case 7003:
				return ErrorCodes.PVPOpponentsNotFoundError;
			case 7004:
				return ErrorCodes.PVPPlayerHasActiveMatch;
			case 7005:
				return ErrorCodes.PVPMatchCreateError;
			case 7006:
				return ErrorCodes.PVPMatchCanFinishError;
			case 7007:
				return ErrorCodes.PVPMatchFinishError;
			case 7008:
				return ErrorCodes.PVPMatchCanRevengeError;
			case 7010:
				return ErrorCodes.PVPMatchDistributeRewardsError;
			case 7012:
				return ErrorCodes.PVPMathFinishError;
			case 50000:
				return ErrorCodes.SocialPlayerError;
			case 50404:
				return ErrorCodes.SocialPlayerNotFound;
			case 50505:
				return ErrorCodes.RelationAlreadyExists;
			case 50405:
				return ErrorCodes.WarlordAlreadyUsed;

			case 40000:
				return ErrorCodes.InviteError;
			case 40404:
				return ErrorCodes.InviteNotFoundError;
			case 40405:
				return ErrorCodes.FriendsLimitExceed;
			case 40505:
				return ErrorCodes.InviteOutgoingAlreadyExistsError;
			case 40406:
				return ErrorCodes.InviteIncomingAlreadyExistsError;
                    
			case 13371404:
				return ErrorCodes.TournamentNotFound;
			case 13371400:
				return ErrorCodes.DidNotStartTournament;
			case 13371500:
				return ErrorCodes.LevelNotEnoughForTournament;
			case 13371409:
				return ErrorCodes.TournamentPlayersMigrationError;
			case 90000:
				return ErrorCodes.BankItemNotTicket;
			case 90001:
				return ErrorCodes.TransactionDoesNotExist;
			case 90002:
				return ErrorCodes.TicketProcessingError;
			case 90003:
				return ErrorCodes.BankItemNotFound;
			case 900082:
				return ErrorCodes.NotEnoughtMoneyForPurchase;
			case 900083:
				return ErrorCodes.RbkBuyExeption;
			case 90004:
				return ErrorCodes.RedeemAlreadyUsed;
			case 900084:
				return ErrorCodes.SteamBuyException;
			case 900085:
				return ErrorCodes.SteamFinalizeFailure;
			case 900086:
				return ErrorCodes.SteamDeadlineException;
			case 96430:
				return ErrorCodes.EmailAlreadyInUseError;
			case 96429:
				return ErrorCodes.IncorrectEmailError;

			case 13380000:
				return ErrorCodes.GuildNotFoundException;
			case 13380001:
				return ErrorCodes.GuildFoundException;

			case 138023:
				return ErrorCodes.CannotGetGuildCastle;
			case 138026:
				return ErrorCodes.NotEnoughContribution;
			case 138027:
				return ErrorCodes.CastleAlreadyUpdate;
			case 138028:
				return ErrorCodes.NoNextLevelException;
			case 138029:
				return ErrorCodes.NotActiveBuilding;
			case 13380002:
				return ErrorCodes.PlayerNotInGuildException;
			case 19423472:
				return ErrorCodes.PlayerAlreadyInGuildException;
			case 1532418://selfPlayerNotInGuildException
				return ErrorCodes.SelfPlayerNotInGuildException;
			case 15344917://selfPlayerAlreadyInGuildException
				return ErrorCodes.SelfPlayerAlreadyInGuildException;
			case 1233817:
				return ErrorCodes.SwapWithYourselfException;
			case 13380020:
				return ErrorCodes.MemberRequestNotExistException;
			case 13380003:
				return ErrorCodes.RequirementsException;
			case 13380004:
				return ErrorCodes.MemberRequestExistException;
			case 13380005:
				return ErrorCodes.RankPermissionException;
			case 13380006:
				return ErrorCodes.GuildIntegrityException;
			case 13380007:
				return ErrorCodes.MemberExceedException;
			case 1338755:
				return ErrorCodes.ProfilePermissionError;
			case 1338274:
				return ErrorCodes.CurrentOfficersCountIsCrowded;
			case 13381919:
				return ErrorCodes.RankProfileLessThenRankMember;
			case 13380015:
				return ErrorCodes.GuildWarExistException;
			case 13380016:
				return ErrorCodes.GuildWarLimitException;
			case 1338583:
				return ErrorCodes.NewGuildMemberRankEqualOld;
			case 13380017:
				return ErrorCodes.PvpMatchIntegrityException;
			case 1338829:
				return ErrorCodes.GuildMemberRankIsNotValid;
			case 13381135:
				return ErrorCodes.UpgradeNotExists;
			case 13380042:
				return ErrorCodes.GuildContainsNotOnlyGuildMasterError;
			case 13380019:
				return ErrorCodes.GuildNotEnoughResource;
			case 138021:
				return ErrorCodes.YouCannotAddMemberInGuild;
			case 138022:
				return ErrorCodes.YouCannotJoinGuild;
			case 138030:
				return ErrorCodes.GuildWasDisbandedBecauseOfInfluence;
			case 13380077:
				return ErrorCodes.GuildHasActiveRaid;
			case 13380024:
				return ErrorCodes.GuildHasNoCompletedRaids;
			case 13380091:
				return ErrorCodes.MemberHasNoCompletedRaids;
			case 13380046:
				return ErrorCodes.GuildHasNoActiveRaids;
			case 138025:
				return ErrorCodes.NotEnoughInfluence;
			case 138031:
				return ErrorCodes.BuildingAlreadyUpdated;
			case 138032:
				return ErrorCodes.NewGuildMemberCannotDonate;
			case 138033:
				return ErrorCodes.ShieldExists;
                    
			case 282202:
				return ErrorCodes.ReceiptAlreadyRegistered;
			case 282203:
				return ErrorCodes.WrongBundleId;
			case 282208:
				return ErrorCodes.ServiceDisabled;
			case 282207:
				return ErrorCodes.ServiceUnavailable;
			case 282206:
				return ErrorCodes.InternalValidationError;
            case 70635:
                return ErrorCodes.SenderFriendsMaxCountError;
            case 70636:
                return ErrorCodes.AddressFriendsMaxCountError;
				
			// Unmapped numbers stay Unknown; there is no fallback for the numeric path.
			default:
				return ErrorCodes.Unknown;
			}
		}

		/// <summary>
		/// Because the test uses is, subclasses of WebException also map to WebError; every other
		/// exception is Unknown.
		/// </summary>
		static private ErrorCodes GetErrorCode(System.Exception exc)
		{
			if (exc is System.Net.WebException)
				return ErrorCodes.WebError;
			return ErrorCodes.Unknown;
		}
		
		public static GSErrorDescription GetGuildErrorDescription ()
		{
			// Built through the exception constructor, so NativeCode is -1 and Message is the
			// exception's ToString text. The initializer runs after the constructor and replaces
			// its Unknown category.
			return new GSErrorDescription (new Exception ("You not in guild anymore")) { ErrorCode = ErrorCodes.SelfPlayerNotInGuildException };
		}
        
        static internal GSErrorDescription CreateDescription(int nativeErrorCode, string title, string message, string trace="")
        {
            // With an empty or null title the description is the message alone; otherwise title
            // "Error" and message "x" give "Error:\nx". Only the description is stored, while the
            // raw message is used for parsing below.
            string description = title;
				
            if(string.IsNullOrEmpty(description))
                description = message;
            else
                description = title + ":\n" + message;
						
            var errorCode = GSErrorDescription.GetErrorCode(nativeErrorCode);

            // The raw message is expected as "matchId,isFree": "42,1" gives ActiveMatchID 42 and
            // is_free_pvp 1. Any other part count keeps -1 and 0. The trace is not passed to the
            // subclass.
            if (errorCode == ErrorCodes.PVPPlayerHasActiveMatch)
            {
                long match_id = -1L;
                int is_free_pvp = 0;
                string[] split = message.Split(',');
                if (split.Length == 2)
                {
                    // TryParse writes 0 on failure, so -1 must be restored to keep the "unknown
                    // match" value. Each part is parsed on its own, so "x,1" still yields
                    // is_free_pvp 1.
                    if (!long.TryParse(split[0], out match_id))
                    { match_id = -1L; }
                    if (!int.TryParse(split[1], out is_free_pvp))
                    { is_free_pvp = 0; }
                }
                return new GSActiveMatchErrorDescription(nativeErrorCode, errorCode, description, match_id, is_free_pvp);
            }
            
            // For these two categories the raw message holds a number of seconds. Everything from
            // the first dot on is dropped, so "3600.5" becomes 3600.
            if (errorCode == ErrorCodes.YouCannotJoinGuild ||
                errorCode == ErrorCodes.YouCannotAddMemberInGuild
                )
            {
                long secondsLeft = -1;
                if (message.Contains("."))
                {
                    message = message.Split('.')[0];
                }
                // TryParse writes 0 on failure, so -1 is restored to tell unparsed input apart
                // from a real zero. For example, "soon" yields -1.
                if (!long.TryParse(message, out secondsLeft))
                { secondsLeft = -1 ; }
                return new GSCantJoinGuildErrorDescription(nativeErrorCode, errorCode, description, secondsLeft);
            }
                        
            // Only this general path keeps the trace argument.
            return new GSErrorDescription(nativeErrorCode, errorCode, description, trace);
        }
	}
	
	/// <summary>
	/// Returned by CreateDescription for native code 7004, the category for a player who already
	/// has an active PvP match.
	/// </summary>
	public class GSActiveMatchErrorDescription : GSErrorDescription
	{
		/// <summary>
		/// Set to -1 when the message did not give a usable match id.
		/// </summary>
		public long ActiveMatchID { get; private set; }
		public int is_free_pvp { get; private set; }
		
		internal GSActiveMatchErrorDescription(int nativeCode, ErrorCodes errorCode, string message, long activeMatchID, int is_free_pvp) : base(nativeCode, errorCode, message)
		{
			ActiveMatchID = activeMatchID;
			this.is_free_pvp = is_free_pvp;
		}
	}
	
	/// <summary>
	/// Returned by CreateDescription for native codes 138021 and 138022, the guild add-member and
	/// join cases.
	/// </summary>
	public class GSCantJoinGuildErrorDescription : GSErrorDescription
	{
		/// <summary>
		/// Set to -1 when the message did not start with a number.
		/// </summary>
		public long secondsLeft { get; private set; }
		
		internal GSCantJoinGuildErrorDescription(int nativeCode, ErrorCodes errorCode, string message, long seconds_left) : base(nativeCode, errorCode, message)
		{
			secondsLeft = seconds_left;
		}
	}
	
}

/*
 * Wraps the PvP endpoints of the game server. Init builds every endpoint URL from one base string
 * and creates the singleton, and it must run before Instance is read. Each public request method
 * checks its arguments, posts form fields through GSRequest and sends the request asynchronously
 * with a private response handler. That handler reads a plist dictionary, unpacks the payload
 * strings with Tools.UnpackNetworkData and reports through the matching event. A failure before or
 * during sending is reported at once through the same event with placeholder values, so
 * subscribers see both kinds of outcome on one channel.
 */
using System;
using System.Text;
using Ionic.Zlib;
using System.Globalization;

public partial class JalviRo
{
	/// <summary>
	/// The URLs are static and shared by all code, while event subscribers live on the single
	/// instance returned by Instance.
	/// </summary>
	public class PVP
	{
		/// <summary>
		/// Builds an empty parameter set, so none of the optional fields (limit, seconds_left,
		/// match_type, to_timestamp, check_match_unfinished) is posted.
		/// </summary>
		public void GetMatchesLog()
		{
			GetMatchesLogParams param = new GetMatchesLogParams();
			GetMatchesLog(param);
		}

		/// <summary>
		/// These overloads only fill a GetMatchesLogParams and delegate to
		/// GetMatchesLog(GetMatchesLogParams), where the filtering of values happens.
		/// </summary>
		public void GetMatchesLog(PvPMatchType type)
		{
			GetMatchesLogParams param = new GetMatchesLogParams();
			param.SetMatchTypeParam(type);
			GetMatchesLog(param);
		}

		public void GetMatchesLog(int limit)
		{
			GetMatchesLogParams param = new GetMatchesLogParams();
			param.SetLimitParam(limit);
			GetMatchesLog(param);
		}

		public void GetMatchesLog(PvPMatchType type, int limit)
		{
			GetMatchesLogParams param = new GetMatchesLogParams();
			param.SetMatchTypeParam(type);
			param.SetLimitParam(limit);
			GetMatchesLog(param);
		}

		/// <summary>
		/// The order of the setter calls does not matter, because each setter writes only its own
		/// field.
		/// </summary>
		public void GetMatchesLog(PvPMatchType type, int limit, int secondsLeft)
		{
			GetMatchesLogParams param = new GetMatchesLogParams();
			param.SetLimitParam(limit);
			param.SetMatchTypeParam(type);
			param.SetSecondsLeftParam(secondsLeft);
			GetMatchesLog(param);
		}

		/// <summary>
		/// Every field is nullable, and null means the matching post field is left out of the
		/// request. The setters do no checking: a value set here can still be dropped when the
		/// request is built, for example SetLimitParam(0) stores 0, but GetMatchesLog posts limit
		/// only when it is above 0. GetRevengeCount reuses this class but reads only Limit,
		/// SecondsLeft and ToTimetamp.
		/// </summary>
		public class GetMatchesLogParams
		{
			internal PvPMatchType? LogMatchType = null;
			internal int? Limit = null;
			internal int? SecondsLeft = null;
			internal int? ToTimetamp = null;
			internal int? CheckUnfinishedMatch = null;
			public GetMatchesLogParams()
			{ }

			public void SetMatchTypeParam(PvPMatchType type)
			{
				LogMatchType = type;
			}
			public void SetLimitParam(int limit)
			{
				Limit = limit;
			}
			public void SetSecondsLeftParam(int secondsLeft)
			{
				SecondsLeft = secondsLeft;
			}

			public void SetToTimetampParam(int toTimetamp)
			{
				ToTimetamp = toTimetamp;
			}

			/// <summary>
			/// Posted unchanged as check_match_unfinished whenever it is set, including 0.
			/// </summary>
			public void SetCheckUnfinishedMatchParam(int checkUnfinishedMatch)
			{
				CheckUnfinishedMatch = checkUnfinishedMatch;
			}
		}

		/// <summary>
		/// Set only by Init and cleared only by Reset; Instance throws while it is null.
		/// </summary>
		private static PVP instance = null;

		/// <summary>
		/// All endpoint URLs stay null until Init runs, and Reset does not clear them. attackUrl
		/// can be read from outside but set only inside this class, while finishUrl and revengeUrl
		/// are public fields.
		/// </summary>
		public static string attackUrl { get; private set; }
		public static string finishUrl = null;
		private static string getMatchesLogUrl = null;
		private static string getOpponentsUrl = null;
		public static string revengeUrl = null;
		private static string revengePreviewUrl = null;
		private static string skipPvPEventUrl = null;
		private static string getPlayerByIdUrl = null;
		private static string getRevengeCountUrl = null;
		private static string deleteMatchUrl = null;

		/// <summary>
		/// A private constructor makes Init the only place where the singleton is created.
		/// </summary>
		private PVP()
		{
		}

		/// <summary>
		/// Compares url by string value against a fixed set of endpoints: revenge count, players by
		/// id, opponents, finish, attack, revenge and close revenge match. The get_matches_log,
		/// revenge_preview and skip_pvp_event URLs are not in the set, so they return false. Before
		/// Init every field is null, so a null url returns true.
		/// </summary>
		public static bool UrlForSoftHandleError(string url)
		{
			return 
				url == getRevengeCountUrl   ||
				url == getPlayerByIdUrl     ||
				url == getOpponentsUrl      ||
				url == finishUrl            ||
				url == attackUrl            ||
				url == revengeUrl           ||
				url == getOpponentsUrl      ||
				url == deleteMatchUrl;
		}
		#region Callbacks

		/// <summary>
		/// Each add and remove runs under _lock, so two threads subscribing at the same time cannot
		/// lose one of the combined delegates. The fields are read without the lock when they are
		/// invoked.
		/// </summary>
		public event PVPRevengePreviewCallback OnRevengePreviewResponse
		{
			add { lock(_lock) { _revengePreviewResponseInvoker += value; } }
			remove { lock(_lock) { _revengePreviewResponseInvoker -= value; } }
		}

		public event PVPGetOpponentsCallback OnGetOpponentsResponse
		{
			add { lock(_lock) { _getOpponentsResponseInvoker += value; } }
			remove { lock(_lock) { _getOpponentsResponseInvoker -= value; } }
		}

		public event PVPMatchesLogCallback OnGetMatchesLogResponse
		{
			add { lock(_lock) { _getMatchesLogResponseInvoker += value; } }
			remove { lock(_lock) { _getMatchesLogResponseInvoker -= value; } }
		}

		public event OnRevengeCallback OnRevengeResponse
		{
			add { lock(_lock) { _revengeResponseInvoker += value; } }
			remove { lock(_lock) { _revengeResponseInvoker -= value; } }
		}

		public event OnAttackCallback OnAttackResponse
		{
			add { lock(_lock) { _attackResponseInvoker += value; } }
			remove { lock(_lock) { _attackResponseInvoker -= value; } }
		}

		public event PVPFinishCallback OnFinishResponse
		{
			add { lock(_lock) { _finishResponseInvoker += value; } }
			remove { lock(_lock) { _finishResponseInvoker -= value; } }
		}

		public event SkipPvPMatchCallback OnSkipPvPMatchResponse
		{
			add { lock(_lock) { _skipPvpMatchResponseInvoker += value; } }
			remove { lock(_lock) { _skipPvpMatchResponseInvoker -= value; } }
		}

		public event GetPlayerByIdCallback OnGetPlayerByIdResponse
		{
			add { lock(_lock) { _getPlayerByIdResponseInvoker += value; } }
			remove { lock(_lock) { _getPlayerByIdResponseInvoker -= value; } }
		}

		public event OnGetRevengeCountCallback OnGetRevengeCountResponse
		{
			add { lock(_lock) { _getRevengeCountInvoker += value; } }
			remove { lock(_lock) { _getRevengeCountInvoker -= value; } }
		}

		public event OnDeleteMatchCallback OnDeleteMatchResponse
		{
			add { lock(_lock) { _deleteMatchInvoker += value; } }
			remove { lock(_lock) { _deleteMatchInvoker -= value; } }
		}
		/// <summary>
		/// A null field means there are no subscribers. Each field is invoked from two places: from
		/// the public request method on an early failure, and from the private response handler
		/// when the server answers.
		/// </summary>
		private PVPRevengePreviewCallback _revengePreviewResponseInvoker = null;
		private PVPGetOpponentsCallback _getOpponentsResponseInvoker = null;
		private PVPMatchesLogCallback _getMatchesLogResponseInvoker = null;
		private OnRevengeCallback _revengeResponseInvoker = null;
		private OnAttackCallback _attackResponseInvoker = null;
		private PVPFinishCallback _finishResponseInvoker = null;
		private SkipPvPMatchCallback _skipPvpMatchResponseInvoker = null;
		private GetPlayerByIdCallback _getPlayerByIdResponseInvoker = null;
		private OnGetRevengeCountCallback _getRevengeCountInvoker = null;
		private OnDeleteMatchCallback _deleteMatchInvoker = null;
		#endregion

		/// <summary>
		/// Guards only event subscription and unsubscription.
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Throws if already initialized, so a second Init needs a Reset first. Each URL is the
		/// base string with a fixed path appended, for example base B gives B +
		/// "/gs_api/pvp/attack". The instance is created only after all URLs are assigned.
		/// </summary>
		public static void Init(string mainPartUrl)
		{
			if (instance != null)
			{
				throw new ApplicationException("Already initialized!");
			}

			if (mainPartUrl == null)
			{
				throw new ArgumentNullException("mainPartUrl");
			}

			attackUrl = mainPartUrl + "/gs_api/pvp/attack";
			finishUrl = mainPartUrl + "/gs_api/pvp/finish";
			getMatchesLogUrl = mainPartUrl + "/gs_api/pvp/get_matches_log";
			getOpponentsUrl = mainPartUrl + "/gs_api/pvp/get_opponents";
			revengeUrl = mainPartUrl + "/gs_api/pvp/revenge";
			revengePreviewUrl = mainPartUrl + "/gs_api/pvp/revenge_preview";
			skipPvPEventUrl = mainPartUrl + "/gs_api/pvp/skip_pvp_event";
			getPlayerByIdUrl = mainPartUrl + "/gs_api/pvp/get_players_by_id";
			getRevengeCountUrl = mainPartUrl + "/gs_api/pvp/get_revenge_count";
			deleteMatchUrl = mainPartUrl + "/gs_api/pvp/close_revenge_match";
			instance = new PVP();
		}

		/// <summary>
		/// Clears only the singleton. The endpoint URLs keep their values, and Instance throws
		/// until Init is called again.
		/// </summary>
		public static void Reset()
		{
			instance = null;
		}

		/// <summary>
		/// Throws ApplicationException before Init and after Reset instead of returning null.
		/// </summary>
		public static PVP Instance
		{
			get
			{ 
				if (instance == null)
				{
					throw new ApplicationException("Not initialized!");
				}
				return instance;
			}
		}

		/// <summary>
		/// Attack player for pvp
		/// </summary>
		/// <param name="attackedAccountID">player id in social network</param>
		/// <param name="armyXmlData">army</param>
		public void Attack(string attackedAccountID, string armyXmlData, float cur_army_strength, float enemy_army_strength, bool is_free_pvp)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			// Every exception in this block, including the argument checks, becomes a
			// GSErrorDescription instead of propagating, so callers learn of failures only through
			// OnAttackResponse.
			try
			{
				if (string.IsNullOrEmpty(attackedAccountID))
				{
					throw new ArgumentNullException("attackedAccountID");
				}
				// Both strengths must be strictly positive; 0.0f or any negative value is rejected
				// before a request is built.
				if (cur_army_strength <= 0.0f)
				{
					throw new ArgumentException("cur_army_strength = " + cur_army_strength + ". Should be > 0");
				}
				if (enemy_army_strength <= 0.0f)
				{
					throw new ArgumentException("enemy_army_strength = " + enemy_army_strength + ". Should be > 0");
				}

				GSRequest request = GSRequest.CreateGSRequest(attackUrl);
				// The flag is posted as "1" or "0" rather than as a bool string.
				int intFreePVP = is_free_pvp ? 1 : 0;
				request.AddPostData("account_id", attackedAccountID);
				// The invariant culture keeps '.' as the decimal separator, so 12.5f is posted as
				// "12.5" on every locale, never "12,5".
				request.AddPostData("army_strength", cur_army_strength.ToString(CultureInfo.InvariantCulture));
				request.AddPostData("enemy_army_strength", enemy_army_strength.ToString(CultureInfo.InvariantCulture));
				request.AddPostData("is_free_pvp", intFreePVP.ToString(CultureInfo.InvariantCulture));

				// The army XML is optional. If the compression helper returns null, the field is
				// left out and the request is still sent without it.
				if (armyXmlData != null)
				{
					Byte[] 	   inData      = System.Text.Encoding.ASCII.GetBytes(armyXmlData);
					armyXmlData = Tools.DataToBase64CompressedData(inData);
					if (armyXmlData != null) {
						request.AddPostData("attack_army_xml_gzip_b64", armyXmlData);						
					}
				}

				// On success OnAttackResponseCallback reports the result later. An immediate error
				// returned by SendRequestAsync is handled below in the same way as a validation
				// failure.
				GSErrorDescription requestError = request.SendRequestAsync(OnAttackResponseCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			// Only failures are reported here; on success nothing is invoked until the response
			// handler runs.
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _attackResponseInvoker)
				{
					// The placeholders are null data and -1 wins, the same values the response
					// handler reports when the response cannot be read.
					_attackResponseInvoker(errorDescription, null, -1);
				}
			}
		}

		// Response step 2
		private void OnAttackResponseCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] resultXmlData = null;
			// -1 stands for "no wins value"; a real wins of -1 from the server is also treated as
			// missing.
			int wins = -1;
			// Response step 2 declarations end

			try
			{
				PList.PListContainer.PListDict result;
				// The helper receives the transport error and returns the effective one. result is
				// used only when that error is NoError.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// A -1 result is treated as a missing wins value and turned into an error by
					// the throw below.
					wins = Tools.GetPListInt(result, "wins", -1);
					if (wins == -1)
					{
						throw new ApplicationException("no wins is present in response");
					}

					// The match data is required as well. If it is missing after wins was read,
					// the error is reported together with the wins value already parsed and null
					// data.
					resultXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "match_b64_gzip_xml_data"));
					if (resultXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
				
			// Invoking callback method
			if (null != _attackResponseInvoker)
			{
				// Runs on every path, success or error, whenever there is a subscriber, so
				// subscribers must check the error before using the data.
				_attackResponseInvoker(errorDescription, resultXmlData, wins);
			}
		}
		// Response step 2 end
		
		public void Finish(string matchID, bool isWin, int stake = -1, bool is_draw = false, bool calc_rating = true, bool calc_tournament = true)
		{
			// Follows the same pattern as Attack: build the request, send it to
			// OnFinishResponseCallback, and report early failures directly.
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				if (matchID == null)
				{
					throw new ArgumentNullException("matchID");
				}

				GSRequest request = GSRequest.CreateGSRequest(finishUrl);
				request.AddPostData("match_id", matchID);
				request.AddPostData("is_win", isWin ? "1" : "0");
				// -1 is the "no stake" sentinel and is not posted; any other value, including
				// other negatives, is posted.
				if (stake != -1)
				{
					request.AddPostData("stake", stake.ToString(CultureInfo.InvariantCulture));
				}
				// is_draw is posted only when true, and false leaves the field out, whereas
				// calc_rating and calc_tournament below are always posted as "1" or "0".
				if (is_draw)
				{
					int intIsDraw = 1;
					request.AddPostData("is_draw", intIsDraw.ToString(CultureInfo.InvariantCulture));
				}
				int intCalcRating = (calc_rating) ? 1 : 0;
				int intCalcTournament = (calc_tournament) ? 1 : 0;
				request.AddPostData("calc_rating", intCalcRating.ToString(CultureInfo.InvariantCulture));
				request.AddPostData("calc_tournament", intCalcTournament.ToString(CultureInfo.InvariantCulture));

				GSErrorDescription requestError = request.SendRequestAsync(OnFinishResponseCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _finishResponseInvoker)
				{
					// On an early failure the caller's matchID is echoed back, with null data,
					// false, 0 rewards, null rewards and -1 wins.
					_finishResponseInvoker(errorDescription, matchID, null, false, 0, null, -1);
				}
			}
		}

		/// <summary>
		/// Reads match id, wins count, friend flag, the required defence data and optional rewards.
		/// The reported values are made consistent before invoking.
		/// </summary>
		private void OnFinishResponseCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] resultXmlData = null;
			bool canAddToFriend = false;
			string matchID = "-1";
			int rewardsCount = 0;
			Byte[] rewardsXmlData = null;
			int winsCount = -1;

			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					matchID = Tools.GetPListString(result, "match_id");
					winsCount = Tools.GetPListInt(result, "wins_count");
					// Only an exact 1 counts as true; a missing key or any other number gives
					// false.
					canAddToFriend = Tools.GetPListInt(result, "can_add_to_friend") == 1;
					resultXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "defence_social_b64_gzip_xml_data"));
					if (resultXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
					// The rewards payload is unpacked only for a positive count. A count of 0 or
					// less skips it, and rewardsXmlData stays null.
					rewardsCount = Tools.GetPListInt(result, "rewards_count");
					if (rewardsCount > 0)
					{
						rewardsXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "rewards_b64_gzip_xml_data"));
						if (rewardsXmlData == null)
						{
							throw new ApplicationException("No rewards data found, but it must be present.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Cleared on any error so that a partly read rewards count is never reported
				// together with an error.
				rewardsCount = 0;
				errorDescription = new GSErrorDescription(ex);
			}
			// Response step 2 declarations end

			// Invoking callback method
			if (null != _finishResponseInvoker)
			{
				// Keeps the invariant that rewards data is passed only with a positive count. For
				// example, rewards_count 2 with an unreadable payload throws, rewardsCount becomes
				// 0 and the data is passed as null.
				if (rewardsCount == 0)
				{
					rewardsXmlData = null;
				}
				_finishResponseInvoker(errorDescription, matchID, resultXmlData, canAddToFriend, rewardsCount, rewardsXmlData, winsCount);
			}
		}
		// Response step 2 end

		public void GetMatchesLog(GetMatchesLogParams param)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			// param is required. The optional fields below are each checked and posted on their
			// own.
			try
			{
				if (param == null)
				{
					throw new ArgumentNullException("param");
				}

				GSRequest request = GSRequest.CreateGSRequest(getMatchesLogUrl);
				// Limit is posted only when above 0, so 0 or -5 leave the field out.
				if (param.Limit.HasValue && param.Limit.Value > 0)
				{
					request.AddPostData("limit", param.Limit.Value.ToString(CultureInfo.InvariantCulture));
				}
				// SecondsLeft accepts 0, unlike Limit, so 0 is posted and -1 is left out.
				if (param.SecondsLeft.HasValue && param.SecondsLeft.Value >= 0)
				{
					request.AddPostData("seconds_left", param.SecondsLeft.Value.ToString(CultureInfo.InvariantCulture));
				}
				if (param.LogMatchType.HasValue)
				{
					// Only Attack and Defence map to a match_type string; any other enum value
					// posts no match_type at all.
					switch (param.LogMatchType.Value)
					{
						case PvPMatchType.Attack:
							request.AddPostData("match_type", "attack");
							break;
						case PvPMatchType.Defence:
							request.AddPostData("match_type", "defence");
							break;
					}
				}
				// to_timestamp is posted for any value that is set, with no range check.
				if (param.ToTimetamp.HasValue)
				{
					request.AddPostData("to_timestamp", param.ToTimetamp.Value.ToString(CultureInfo.InvariantCulture));
				}
				if (param.CheckUnfinishedMatch.HasValue)
				{
					request.AddPostData("check_match_unfinished", param.CheckUnfinishedMatch.Value.ToString(CultureInfo.InvariantCulture));
				}
				GSErrorDescription requestError = request.SendRequestAsync(GetMatchesLogCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}

			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _getMatchesLogResponseInvoker)
				{
					// The early failure reports a count of 0 and null data.
					_getMatchesLogResponseInvoker(errorDescription, 0, null);
				}
			}
		}

		// Response step 2
		private void GetMatchesLogCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{

			// Response step 2 declarations
			int matchesCount = 0;
			Byte[] matcheslData = null;

			// Response step 2 declarations end

			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// A missing count gives 0, and any count of 0 or less means no payload is
					// unpacked.
					matchesCount = Tools.GetPListInt(result, "count", 0);
					if (matchesCount > 0) 
					{
						matcheslData = Tools.UnpackNetworkData(Tools.GetPListString(result, "matches_b64_gzip_xml_data"));
						if (matcheslData == null)
						{
							throw new ApplicationException("No xml data found, but it must be present.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}

			// Invoking callback method
			if (null != _getMatchesLogResponseInvoker)
			{
				// After this step a positive count always comes with non-null data. Both the error
				// path and a count of 0 or less report 0 with null.
				if (matcheslData == null)
				{
					matchesCount = 0;
				}
				_getMatchesLogResponseInvoker(errorDescription, matchesCount, matcheslData);
			}
		}
		// Response step 2 end

		/// <summary>
		///  Revenge help function (attacker after defending of opponent)
		/// </summary>
		/// <param name="matchID">ID or match to revenge</param>
		/// <param name="armyXmlData">Current attacker's army</param>
		public void Revenge(string matchID, string armyXmlData, float cur_army_strength, float enemy_army_strength)
		{
			// Mirrors Attack but is keyed by match_id and sends no is_free_pvp. Here only null is
			// rejected, so an empty matchID is posted, unlike Attack's empty-string check.
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				if (matchID == null)
				{
					throw new ArgumentNullException("matchID");
				}
				if (cur_army_strength <= 0.0f)
				{
					throw new ArgumentException("cur_army_strength = " + cur_army_strength + ". Should be > 0");
				}
				if (enemy_army_strength <= 0.0f)
				{
					throw new ArgumentException("enemy_army_strength = " + enemy_army_strength + ". Should be > 0");
				}

				GSRequest request = GSRequest.CreateGSRequest(revengeUrl);
				request.AddPostData("match_id", matchID);
				request.AddPostData("army_strength", cur_army_strength.ToString(CultureInfo.InvariantCulture));
				request.AddPostData("enemy_army_strength", enemy_army_strength.ToString(CultureInfo.InvariantCulture));

				if (armyXmlData != null)
				{
					Byte[] 	   inData = System.Text.Encoding.ASCII.GetBytes(armyXmlData);
					armyXmlData = Tools.DataToBase64CompressedData(inData);
					if (armyXmlData != null) {
						request.AddPostData("attack_army_xml_gzip_b64", armyXmlData);						
					}
				}

				// This refers to the private method OnRevengeCallback below, not to the delegate
				// type of the same name that OnRevengeResponse uses.
				GSErrorDescription requestError = request.SendRequestAsync(OnRevengeCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _revengeResponseInvoker)
				{
					// The placeholders match Attack: null data and -1 wins.
					_revengeResponseInvoker(errorDescription, null, -1);
				}
			}
		}

		// Response step 2
		private void OnRevengePreviewCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] resultXmlData = null;

			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// The players payload is required; without it the call is reported as an error
					// with null data.
					resultXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "players_b64_gzip_xml_data"));
					if (resultXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			// Response step 2 declarations end

			// Invoking callback method
			if (null != _revengePreviewResponseInvoker)
			{
					_revengePreviewResponseInvoker(errorDescription, resultXmlData);
			}
		}
		
		/// <summary>
		/// Parses the same wins and match_b64_gzip_xml_data keys as OnAttackResponseCallback and
		/// follows the same rules, but reports through OnRevengeResponse.
		/// </summary>
		private void OnRevengeCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] resultXmlData = null;
			int wins = -1;
			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					wins = Tools.GetPListInt(result, "wins", -1);
					if (wins == -1)
					{
						throw new ApplicationException("no wins is present in response");
					}

					resultXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "match_b64_gzip_xml_data"));
					if (resultXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			// Response step 2 declarations end

			// Invoking callback method
			if (null != _revengeResponseInvoker)
			{
				_revengeResponseInvoker(errorDescription, resultXmlData, wins);
			}
		}
		// Response step 2 end
		
		/// <summary>
		/// Function for get revenge preview. Can be applied several times.
		/// </summary>
		public void RevengePreview(string matchID)
		{
			// Posts only match_id. Results arrive through OnRevengePreviewResponse, which an early
			// failure also triggers, with null data.
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				if (matchID == null)
				{
					throw new ArgumentNullException("matchID");
				}

				GSRequest request = GSRequest.CreateGSRequest(revengePreviewUrl);
				request.AddPostData("match_id", matchID);

				GSErrorDescription requestError = request.SendRequestAsync(OnRevengePreviewCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _revengePreviewResponseInvoker)
				{
					_revengePreviewResponseInvoker(errorDescription, null);
				}
			}
		}

		/// <summary>
		/// Function for gettin opponents for pvp step of attack
		/// </summary>
		/// <param name="army_strength">your army strength</param>
		/// <param name="opponents_amount">sent only when between 1 and 3</param>
		public void GetOpponents(float army_strength, int opponents_amount)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			// army_strength is posted without the positivity check that Attack and Revenge apply.
			try
			{
				GSRequest request = GSRequest.CreateGSRequest(getOpponentsUrl);
				request.AddPostData("army_strength", army_strength.ToString(CultureInfo.InvariantCulture));
				// For example, 2 is posted while 0 or 5 are left out.
				if (opponents_amount >= 1 && opponents_amount <= 3)
				{
					request.AddPostData("opponents_amount", opponents_amount.ToString(CultureInfo.InvariantCulture));
				}

				GSErrorDescription requestError = request.SendRequestAsync(GetOpponentsCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _getOpponentsResponseInvoker)
				{
					// The placeholders are a count of 0, null data, zero strike values and false.
					_getOpponentsResponseInvoker(errorDescription, 0, null, 0.0f, 0.0f, 0.0f, false);
				}
			}
		}

		// Response step 2
		private void GetOpponentsCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{

			// Response step 2 declarations
			int opponentsCount = 0;
			Byte[] opponentsData = null;
			float strike_prob_current = 0.0f;
			float strike_prob_start = 0.0f;
			float strike_prob_end = 0.0f;
			bool strike_client = false;

			// Response step 2 declarations end

			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// Unlike GetMatchesLogCallback, the count is not reset when the payload is
					// missing, so on an error a positive count can come with null data.
					// Subscribers should check the error first.
					opponentsCount = Tools.GetPListInt(result, "total", 0);
					if (opponentsCount > 0) 
					{
						opponentsData = Tools.UnpackNetworkData(Tools.GetPListString(result, "players_b64_gzip_xml_data"));
						if (opponentsData == null)
						{
							throw new ApplicationException("No xml data found, but it must be present.");
						}
					}
					// The strike values are read even when the count is 0, so they arrive even
					// when there are no opponents.
					strike_prob_current = Tools.GetPListFloat(result, "strike_current");
					strike_prob_start = Tools.GetPListFloat(result, "strike_interval_start");
					strike_prob_end = Tools.GetPListFloat(result, "strike_interval_end");
					strike_client = Tools.GetPListBool(result, "strike_client_set");
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}

			// Invoking callback method
			if (null != _getOpponentsResponseInvoker)
			{
				_getOpponentsResponseInvoker(errorDescription, opponentsCount, opponentsData, strike_prob_current,strike_prob_start,strike_prob_end, strike_client);
			}
		}
		// Response step 2 end
		public void SkipPvPMatch(string account_id)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// Only null is rejected; the account id is posted unchanged.
				if (account_id == null)
				{
					throw new ArgumentNullException("account_id");
				}
			
				GSRequest request = GSRequest.CreateGSRequest(skipPvPEventUrl);
				request.AddPostData("account_id", account_id);
				
				GSErrorDescription requestError = request.SendRequestAsync(OnSkipPvPMatchCallBack);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (_skipPvpMatchResponseInvoker != null)
				{
					// An early failure reports null player data.
					_skipPvpMatchResponseInvoker(errorDescription, null);
				}
			}
		}
		
		// Response step 2
		private void OnSkipPvPMatchCallBack(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] playerXmlData = null;
			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// The single player payload is required, and its absence becomes an error.
					playerXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "player_b64_gzip_xml_data"));
					if (playerXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
				}
				
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			// Response step 2 declarations end
			
			// Invoking callback method
			if (_skipPvpMatchResponseInvoker != null)
			{
				_skipPvpMatchResponseInvoker(errorDescription, playerXmlData);
			}
		}
		// Response step 2 end
		
		/// <summary>
		/// Function for getting players by ids for SkipMatch
		/// </summary>
		/// <param name="account_ids">account_ids</param>
		public void GetPlayersByIds(string account_ids)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// The ids are posted as one string, exactly as given.
				if (account_ids == null)
				{
					throw new ArgumentNullException("account_ids");
				}
				
				GSRequest request = GSRequest.CreateGSRequest(getPlayerByIdUrl);
				request.AddPostData("account_ids", account_ids);
				
				GSErrorDescription requestError = request.SendRequestAsync(OnGetPlayerByIdCallBack);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _getPlayerByIdResponseInvoker)
				{
					_getPlayerByIdResponseInvoker(errorDescription, null);
				}
			}
		}
		
		// Response step 2
		private void OnGetPlayerByIdCallBack(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			// Response step 2 declarations
			Byte[] playerXmlData = null;
			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// Reads the plain "players" key but unpacks it the same way as the other
					// payloads.
					playerXmlData = Tools.UnpackNetworkData(Tools.GetPListString(result, "players"));
					if (playerXmlData == null)
					{
						throw new ApplicationException("No xml data found, but it must be present.");
					}
				}
				
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			// Response step 2 declarations end
			
			// Invoking callback method
			if (_getPlayerByIdResponseInvoker != null)
			{
				_getPlayerByIdResponseInvoker(errorDescription, playerXmlData);
			}
		}
		// Response step 2 end

		public void GetRevengeCount(GetMatchesLogParams param)
		{
			// Response step 1 (result)
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			// Reuses GetMatchesLogParams with the same Limit and SecondsLeft filters as
			// GetMatchesLog. LogMatchType and CheckUnfinishedMatch are ignored here.
			try
			{
				GSRequest request = GSRequest.CreateGSRequest(getRevengeCountUrl);
				if (param == null)
				{
					throw new ArgumentNullException("param");
				}
				if (param.Limit.HasValue && param.Limit.Value > 0)
				{
					request.AddPostData("limit", param.Limit.Value.ToString(CultureInfo.InvariantCulture));
				}
				if (param.SecondsLeft.HasValue && param.SecondsLeft.Value >= 0)
				{
					request.AddPostData("seconds_left", param.SecondsLeft.Value.ToString(CultureInfo.InvariantCulture));
				}
				if (param.ToTimetamp.HasValue)
				{
					request.AddPostData("to_timestamp", param.ToTimetamp.Value.ToString(CultureInfo.InvariantCulture));
				}

				// The private method OnGetRevengeCountCallback is meant here, not the delegate
				// type of the same name used by OnGetRevengeCountResponse.
				GSErrorDescription requestError = request.SendRequestAsync(OnGetRevengeCountCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}

			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _getRevengeCountInvoker)
				{
					// The early failure reports -1.
					_getRevengeCountInvoker(errorDescription, -1);
				}
			}
		}
		
		// Response step 2
		private void OnGetRevengeCountCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			
			// Response step 2 declarations
			int revengeCount = 0;
			
			// Response step 2 declarations end
			
			try
			{
				PList.PListContainer.PListDict result;
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
				if (errorDescription.ErrorCode == ErrorCodes.NoError)
				{
					// -1 is passed as the fallback for a missing key. When reading fails,
					// revengeCount stays 0, unlike the -1 of an early failure, so subscribers
					// should check the error rather than the count.
					revengeCount = Tools.GetPListInt(result, "revenge_count", -1);
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			// Invoking callback method
			if (null != _getRevengeCountInvoker)
			{	
				_getRevengeCountInvoker(errorDescription, revengeCount);
			}
		}
		// Response step 2 end
		
		public void DeleteMatch(string matchId)
		{
			GSErrorDescription errorDescription = GSErrorDescription.NoErrorDescription;
			try
			{
				// Only match_id is posted, and matchId is passed through without a null check.
				GSRequest request = GSRequest.CreateGSRequest(deleteMatchUrl);
				request.AddPostData("match_id", matchId);
				
				// The private method OnDeleteMatchCallback is meant here, not the delegate type of
				// the same name used by OnDeleteMatchResponse.
				GSErrorDescription requestError = request.SendRequestAsync(OnDeleteMatchCallback);
				if (requestError.ErrorCode != ErrorCodes.NoError)
				{
					errorDescription = requestError;
				}
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
			{
				if (null != _deleteMatchInvoker)
				{
					// Only the error description is reported; this endpoint returns no data to
					// subscribers.
					_deleteMatchInvoker(errorDescription);
				}
			}
		}

		private void OnDeleteMatchCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
		{
			
			try
			{
				PList.PListContainer.PListDict result;
				// The response dictionary is read only to get the error status, and its contents
				// are not used.
				errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PList.PListContainer.PListDict>(errorDescription, data, out result);
			}
			catch (Exception ex)
			{
				errorDescription = new GSErrorDescription(ex);
			}
			
			if (null != _deleteMatchInvoker)
			{	
				// Invoked on success and on error alike, so a NoError description is the only sign
				// that the match was closed.
				_deleteMatchInvoker(errorDescription);
			}
		}
	}
}

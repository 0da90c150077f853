/*
 * Keeps one process-wide game account that sends profile commits, profile loads, migrations and
 * reset requests to URLs set by Init, and reports each outcome through an event. Init must run
 * before Instance is read; it stores the URLs and data format, creates the instance and switches
 * it to the guest login. Each public request method builds a GSRequest under the instance lock and
 * sends it asynchronously. If sending fails at once, that method raises the matching event itself;
 * otherwise the matching On… handler parses the reply and raises it. Revision and HiddenRevision
 * live in static fields, so they survive Reset and a later Init.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using static PList.PListContainer;
using UnityEngine;
using Object = System.Object;

public partial class JalviRo {

	public class Account {
		
		public delegate String SerializeDataDelegate(System.Object gameData);

		public delegate System.Object DeserializeDataDelegate(String gameData);

		/// <summary>
		/// ID that SetGuestAccount assigns when the account switches to the guest login.
		/// </summary>
		private const String GuestID = "guest";

		/// <summary>
		/// Set only by Init; Reset clears it, and Instance then throws until Init runs again.
		/// </summary>
		private static Account instance;
		/// <summary>
		/// Appended to ID before hashing in HashedID.
		/// </summary>
		private static string hashSalt;
		private static string profileLoadUrl;
		private static string profileCloneUrl;
		private static string profileMigrateUrl;
		private static string requestResetUrl;
		/// <summary>
		/// Selects how Commit encodes the profile body (raw JSON or compressed Base64) and which
		/// load format Update asks for.
		/// </summary>
		private static DataFormat accountDataFormat;

		/// <summary>
		/// Cached result of HashedID; SetGuestAccount sets it to null so the next call recomputes
		/// it.
		/// </summary>
		private string _hashedID;

		/// <summary>
		/// Static, so every Account instance shares this one commit handler.
		/// </summary>
		private static NetworkOperationWithDictCallback _accountCommitedInvoker;
		private AccountUpdatedCallback _accountUpdatedInvoker;
		private NetworkOperationCallback _accountMigrateInvoker;
		private NetworkOperationCallback _requestResetInvoker;
		private NetworkOperationWithDictCallback _accountCloneInvoker;

		/// <summary>
		/// Guards the instance's request methods and event handler lists; Monitor locks are
		/// re-entrant, so nested calls on one thread such as LinkWithDevice into Update do not
		/// deadlock.
		/// </summary>
		private readonly Object _lock = new Object();
		private static readonly Object static_lock = new Object();

		private Account() {
		}
		
		public static string profileCommitUrl {get; private set;}		
		
	    public String ID {
	        get;
	        private set;
	    }		
		
	    public LoginType loginType {
	        get;
	        private set;
	    }

        /// <summary>
        /// Makes the revision test in OnProfileLoaded always true, so the non-JSON load path always
        /// takes the server's data whatever the local Revision is.
        /// </summary>
        private const Boolean USE_ONLY_SERVER_REVISION = true;

        private static Int32 static_Revision;
        private static int static_hidden_Revision;
        /// <summary>
        /// Instance property backed by a static field, so all instances and later Inits see the
        /// same counter.
        /// </summary>
        public int Revision {
            get { return static_Revision; }
            private set { Account.static_Revision = value; }
        }

        public int HiddenRevision {
            get { return static_hidden_Revision; }
            set { Account.static_hidden_Revision = value; }
        }
		
        /// <summary>
        /// Unlike Achievements.Init this does not throw when already initialized; it overwrites the
        /// settings and replaces the instance. The new instance has no listeners yet, so the guest
        /// notification in SetGuestAccount reaches no one.
        /// </summary>
        public static void Init(String salt, DataFormat dataFormat, string profileDataLoadUrl, string profileDataCommitUrl,string profileDataCloneUrl,string profileDataMigrateUrl, string profileRequestResetUrl) {
            hashSalt = salt;
			accountDataFormat = dataFormat;
		    profileCommitUrl = profileDataCommitUrl;			
			profileLoadUrl = profileDataLoadUrl;
			profileCloneUrl = profileDataCloneUrl;
            profileMigrateUrl = profileDataMigrateUrl;
            requestResetUrl = profileRequestResetUrl;
			instance = new Account(); // Make sure we have an account			
            instance.SetGuestAccount();
        }

        /// <summary>
        /// True only when url equals the profile load URL by ordinal string comparison.
        /// </summary>
        public static bool UrlForSoftHandleError(string url) {
            bool res = url == profileLoadUrl;
            return res;
        }

		/// <summary>
		/// Clears only the instance; URLs, data format and revision counters stay as they were.
		/// </summary>
		public static void Reset() {
			instance = null;
		}

		/// <summary>
		/// Raised when Account Commited to the server.
		/// this invoker is STATIC
		/// </summary>
		public static event NetworkOperationWithDictCallback AccountCommited {
			add {lock(static_lock){_accountCommitedInvoker = value;}}
			remove {lock(static_lock){_accountCommitedInvoker=null;}}
		}
			
		/// <summary>
		/// Raised when Account Updated from the server.
		/// </summary>
		public event AccountUpdatedCallback AccountUpdated {
			// Handlers are combined, so several listeners can be attached; the lock keeps
			// concurrent add and remove consistent.
			add {lock(_lock){_accountUpdatedInvoker += value;}}
			remove {lock(_lock){_accountUpdatedInvoker -= value;}}
		}		
				
		/// <summary>
		/// Raised when account migration ended. 
		/// </summary>
		public event NetworkOperationCallback AccountMigrate {
			add {lock(_lock){_accountMigrateInvoker += value;}}
			remove {lock(_lock){_accountMigrateInvoker -= value;}}
		}

        public event NetworkOperationCallback OnRequestReset {
            add { lock (_lock) { _requestResetInvoker += value; } }
            remove { lock (_lock) { _requestResetInvoker -= value; } }
        }
		
		public event NetworkOperationWithDictCallback AccountCloned {
			add {lock(_lock){_accountCloneInvoker += value;}}
			remove {lock(_lock){_accountCloneInvoker -= value;}}
		}
				
		/// <summary>
		/// Account - singleton on game server, shared between all game account usages.
		/// </summary>
		public static Account Instance{
			get{
				if(instance==null){throw new ApplicationException("Not initialized!");}
				return instance;
			}
		}

		public bool IsGuest() {
            return false;
		}
		
		/// <summary>
		/// Lazily computes the MD5 of ID followed by the salt under the lock and returns the cached
		/// value on later calls.
		/// </summary>
		public string HashedID(){
			lock(_lock){
			    return _hashedID ?? (_hashedID = Tools.GetMD5(ID+hashSalt));
			}
		}

        /// <summary>
        /// Throws for a negative argument, then sets ID to the device UID and starts a profile
        /// load; the result arrives through AccountUpdated.
        /// </summary>
        public void LinkWithDevice(int profileRevision) {
            if (profileRevision < 0){ throw new ArgumentException("profileRevision must be >= 0"); }

            lock (_lock) {
                this.ID = ClientParams.GetParams().DeviceUid;
                this.loginType = LoginType.Facebook;
                this.Update();
            }
        }

		/// <summary>
		/// Returns early when already a guest, so listeners are not notified twice. Otherwise it
		/// resets ID and the hash cache and raises AccountUpdated with no error, null user data and
		/// an Int32.MinValue timestamp.
		/// </summary>
		private void SetGuestAccount() {
			if(loginType == LoginType.Guest) { return; }

			loginType = LoginType.Guest;
            ID = GuestID;
            _hashedID = null;

			// Notify listeners
			var updatedDelegate = _accountUpdatedInvoker;
			if(updatedDelegate != null) {
				updatedDelegate(GSErrorDescription.NoErrorDescription, null, Int32.MinValue, 0, 0, 0, 0, DataFormat.Xml, null);
			}
		}

        /// <summary>
        /// Sends the full profile; the empty partial string means no "partial" field is posted.
        /// </summary>
        public void CommitAll(String data_string, Boolean can_decrease_monsters_num, Boolean king_midas, String king_midas_str, Boolean paying, Int32 dollars_spent, Int64 gems, Int64 coins, Int64 exp, Int32 player_rank, Boolean afterSummon, String change_reasons) {
            Commit(data_string, can_decrease_monsters_num, king_midas, king_midas_str, paying, dollars_spent, gems, coins, exp, player_rank, afterSummon, String.Empty, change_reasons);
        }
        public void CommitPartial(String data_string, Boolean can_decrease_monsters_num, Boolean king_midas, String king_midas_str, Boolean paying, Int32 dollars_spent, Int64 gems, Int64 coins, Int64 exp, Int32 player_rank, Boolean afterSummon, String partial, String change_reasons) {
            // Rejects an empty string as well as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(partial)) { throw new ArgumentNullException("partial", "CommitPartial. partial can not be empty or null"); }
            Commit(data_string, can_decrease_monsters_num, king_midas, king_midas_str, paying, dollars_spent, gems, coins, exp, player_rank, afterSummon, partial, change_reasons);
        }
        /// <summary>
        /// Throws for null or empty data before locking. Revision is incremented before the request
        /// is built, so with Revision 41 the posted "revision" is 42; the server reply later
        /// overwrites it. Any exception while building or sending becomes an error description.
        /// Only an immediate failure raises AccountCommited here, with a null dictionary; a
        /// successful send is answered through OnProfileCommited.
        /// </summary>
        private void Commit(String data_string, Boolean can_decrease_monsters_num, Boolean king_midas, String king_midas_str, Boolean paying, Int32 dollars_spent, Int64 gems, Int64 coins, Int64 exp, Int32 player_rank,Boolean afterSummon, String partial="", String change_reasons=""){
            if (String.IsNullOrEmpty(data_string)) { throw new ArgumentNullException("data_string"); }
			lock(_lock) {
				GSErrorDescription errorDescription;
                if (IsGuest()) {
					errorDescription = GSErrorDescription.FailForGuestDescription;
                } else {
					try {
						Revision++;

						var request = GSRequest.CreateGSRequest(profileCommitUrl, String.Empty);
						// JSON is sent as given; any other format is turned into bytes and sent as
						// compressed Base64 text.
						Boolean jsonForm = (Account.accountDataFormat == DataFormat.Json);
						String data_string_to_send = String.Empty;
	                    if (jsonForm){
	                        data_string_to_send = data_string;
	                    } else {
	                        var data_bytes = MyUtil.GetBytes(data_string);
	                        data_string_to_send = Tools.DataToBase64CompressedData(data_bytes);
	                    }
                        // The reason field is posted only when a reason is supplied.
                        if (!String.IsNullOrEmpty(change_reasons)) {
                            request.AddPostData("gems_incr_reason", change_reasons);
                        }
						request.AddPostData("data", data_string_to_send);
						request.AddPostData("revision", Revision.ToString(CultureInfo.InvariantCulture));
						request.AddPostData("data_format", Tools.GSDataFormatName(Account.accountDataFormat));
						// Boolean.ToString yields "True" or "False", while paying below is sent as
						// "1" or "0".
						request.AddPostData("can_decrease_monsters_num", can_decrease_monsters_num.ToString(CultureInfo.InvariantCulture));
						Int32 paying_int = paying ? (Int32)1 : (Int32)0; 
						request.AddPostData("paying", paying_int.ToString(CultureInfo.InvariantCulture));
	                    request.AddPostData("dollars_spent", dollars_spent.ToString(CultureInfo.InvariantCulture));
	                    request.AddPostData("player_rank", player_rank.ToString(CultureInfo.InvariantCulture));
	                    if(afterSummon){
							request.AddPostData("summon_commit", "1");
	                    }
                        if (!String.IsNullOrEmpty(partial)) {
                            request.AddPostData("partial", partial.ToString(CultureInfo.InvariantCulture));
                        }

						// Only gems, coins and exp vary; the last three slots start at zero and
						// are shifted in the loop below.
						Int64[] vals = new Int64[] {
							    gems, // gems
							    coins, // coins
								exp, // exp
								0, // rank
							    0, // contribution 0
							    0, // test 0
						};

                        {
                            // The field name is the MD5 of "cheater:+" plus the decimal sum of
                            // vals, e.g. gems 100, coins 50, exp 7 gives MD5 of "cheater:+157".
                            // Its value is a random odd number when king_midas is set and a random
                            // even one otherwise.
                            String string_hash_to_send = Tools.GetMD5("cheater:+" + GetObscuredKeyStringByValues(vals));
                            Int32 randomOddEvenKey = king_midas ? Common.GetRandomOddInt() : Common.GetRandomEvenInt();
                            request.AddPostData(string_hash_to_send, randomOddEvenKey.ToString(CultureInfo.InvariantCulture));
                        }

                        // Adds 14 more fields, for i from 1 to 14, whose names hash shifted sums
                        // and whose values are random. The shifts add (i+1)+(2i+1)+(3i+7) = 6i+9
                        // to the total, so a total of 157 yields sums from 172 (i=1) to 250
                        // (i=14).
                        for (Int32 i = 1; i < 15; i++) {
                            var moved_vals = new Int64[] {
                                vals[0], // gems
                                vals[1], // coins
                                vals[2], // exp
                                vals[3] + (Int64)i+1, // rank
                                vals[4] + (Int64)(2*i+1), // contribution
                                vals[5] + (Int64)(3*i+7), // test
                            };
                            {
                                String string_hash_to_send = Tools.GetMD5("cheater:+" + GetObscuredKeyStringByValues(moved_vals));
                                var rndKey = Common.GetRandomInt();
                                request.AddPostData(string_hash_to_send, rndKey.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        // The extra field name uses the "cheater_violation:+" prefix with the same
                        // sum as the first field; its value is king_midas_str passed twice through
                        // MyUtil.EncodeTo64.
                        if (king_midas){
                            String md5_othercheat_name = Tools.GetMD5("cheater_violation:+"+GetObscuredKeyStringByValues(vals));
                            String violation_string = MyUtil.EncodeTo64(king_midas_str);
                            violation_string = MyUtil.EncodeTo64(violation_string);
                            request.AddPostData(md5_othercheat_name, violation_string.ToString(CultureInfo.InvariantCulture));
                        }
						
                        // Returns without sending and without raising AccountCommited; Revision
                        // has already been incremented, and leaving the lock block releases the
                        // lock.
                        if (JalviRo.FAKE_ACCOUNT) {
                            Debug.LogError("Fake account test not commit");
                            return;
                        }else{
    						errorDescription = request.SendRequestAsync(OnProfileCommited);
                        }
			        } catch(Exception e) {
				        errorDescription = new GSErrorDescription(e);
			        }
		        }
		
		        // Only failures found before the reply are reported here; replies are reported by
		        // OnProfileCommited.
		        if(errorDescription.ErrorCode != ErrorCodes.NoError) {
			        var commitDelegate = _accountCommitedInvoker;
			        if(commitDelegate != null) {
				        commitDelegate(errorDescription, null);
			        }
		        }
			}
        }

        /// <summary>
        /// Handles the commit reply. Null or empty data leaves the incoming error description as it
        /// is and the dictionary null. On a parsed success, "revision" and "new_revision" overwrite
        /// the shared counters, a "gems_incr_check_violations" entry is sent to support and logged,
        /// and cleanWhyListHistory gets the updated Revision. AccountCommited is raised at the end
        /// in every case when a handler is attached.
        /// </summary>
        void OnProfileCommited(String requesturl, GSErrorDescription errordescription, Byte[] data) {
            Dictionary<String, System.Object> answerDict = null;
		
            try {
				if(data!=null && data.Length>0){
					PListDict dict;
					errordescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errordescription, data, out dict);

                    if(errordescription.ErrorCode == ErrorCodes.NoError) {
                        answerDict = Tools.PListDictToDictionary(dict);

                        {
                            Object answerObjRevision = null;
                            if (answerDict.TryGetValue("revision", out answerObjRevision)) {
                                // A value that Int32.Parse rejects throws into the catch below;
                                // answerDict is already set, so the handler then gets both the
                                // error and the dictionary.
                                Int32 static_revisionFromServer = Int32.Parse(answerObjRevision.ToString());
                                Revision = static_revisionFromServer;
                            }
                        }
                        {
                            Object hiden_revObj = null;
                            if (answerDict.TryGetValue("new_revision", out hiden_revObj)) {
                                Int32 static_hidden_revFromServer = Int32.Parse(hiden_revObj.ToString());
                                HiddenRevision = static_hidden_revFromServer;
                            }
                        }

                        {
                            Object gems_incr_check_violations_obj = null;
                            if (answerDict.TryGetValue("gems_incr_check_violations", out gems_incr_check_violations_obj)) {
                                String ViolationStr = gems_incr_check_violations_obj.ToString();
                                JalviRo.MessegToSupportSend("Error!!","server error! "+ViolationStr, "auto", 0, LoginHelper.GetLoginId(LoginHelper.LoginUtils.LoginType.Local), true);
                                Debug.LogError("Error! "+ViolationStr);
                            }
                        }

                        JalviRo.cleanWhyListHistory(Revision);
                    }
				}
            } catch (Exception e) {
                errordescription = new GSErrorDescription(e);
            }
		
            var commitDelegate = _accountCommitedInvoker;
            if(commitDelegate != null) {
                commitDelegate(errordescription, answerDict);
            }
        }

        /// <summary>
        /// Posts the old account ID and force_rewrite as "1" or "0". An immediate failure raises
        /// AccountMigrate here; otherwise OnMigrationEnded reports the result.
        /// </summary>
        public void Migrate(String fromId, Boolean force=false) {
			lock(_lock) {
				GSErrorDescription errorDesc;
		        try {
                    GSRequest request = GSRequest.CreateGSRequest(profileMigrateUrl, String.Empty);
			        {
				        request.AddPostData("old_account_id", fromId);
						request.AddPostData("force_rewrite", force ? "1" : "0");
			        }
				    errorDesc = request.SendRequestAsync(OnMigrationEnded);
		        } catch (Exception e) {
			        errorDesc = new GSErrorDescription(e);
		        }

            	if(errorDesc.ErrorCode != ErrorCodes.NoError) {
    	        	NetworkOperationCallback operationDelegate = _accountMigrateInvoker;
	            	if(operationDelegate != null) {
                		Debug.Log("errorDesc.Message:'"+errorDesc.Message+"'");
		               operationDelegate(errorDesc);
	        	    }
				}
			}
        }

        /// <summary>
        /// Parses the reply under the lock, then starts a fresh profile load through Update unless
        /// parsing threw. AccountMigrate is raised after the lock is released, carrying the parse
        /// result or the exception's description.
        /// </summary>
        void OnMigrationEnded(String requestUrl, GSErrorDescription errorDescription, byte[] data){
			Debug.LogWarning(requestUrl+" errorDescription.Message:'"+errorDescription.Message+"' "+errorDescription.ErrorCode+" "+errorDescription.NativeCode);
			lock(_lock) {
				try {
					PListDict dict;
		    	    errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out dict);

    				if(errorDescription.ErrorCode == ErrorCodes.NoError) {
			        	Dictionary<String, System.Object> answerDict = Tools.PListDictToDictionary(dict);
	        		}
					Update();

				} catch (Exception e) {
		        	errorDescription = new GSErrorDescription(e);
				}
        	}
            NetworkOperationCallback operationDelegate = _accountMigrateInvoker;
            if(operationDelegate != null) {
				Debug.Log("errorDescription.Message:'"+errorDescription.Message+"'");
				operationDelegate(errorDescription);
            }

		}
		
        /// <summary>
        /// Posts hash_id as "reset_id"; an immediate failure raises OnRequestReset here, a reply is
        /// reported by OnRequestResetCallback.
        /// </summary>
        public void RequestReset(String hash_id) {
			lock(_lock) {
				GSErrorDescription errorDesc;
		        try {
                    GSRequest request = GSRequest.CreateGSRequest(requestResetUrl, String.Empty);
			        {
				        request.AddPostData("reset_id", hash_id);
			        }
                    errorDesc = request.SendRequestAsync(OnRequestResetCallback);
		        } catch (Exception e) {
			        errorDesc = new GSErrorDescription(e);
		        }

				if(errorDesc.ErrorCode != ErrorCodes.NoError) {
	    	    	NetworkOperationCallback operationDelegate = _requestResetInvoker;
		    	    if(operationDelegate != null) {
	    	        	Debug.Log("errorDesc.Message:'"+errorDesc.Message+"'");
	    	           operationDelegate(errorDesc);
		    	    }
				}
			
			}
        }

        /// <summary>
        /// Only the reply's error status is forwarded; the parsed dictionary is not passed on.
        /// </summary>
        void OnRequestResetCallback(String requestUrl, GSErrorDescription errorDescription, Byte[] data){
			try {
				PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out dict);
			} catch (Exception e) {
				errorDescription = new GSErrorDescription(e);
			}
			NetworkOperationCallback operationDelegate = _requestResetInvoker;
            if (operationDelegate != null) {
                operationDelegate(errorDescription);
            }
        }
		
        /// <summary>
        /// Update profile from the server. 
        /// </summary>
        public void Update() {
			lock(_lock) {
				GSErrorDescription errorDesc;
			
				try {
					DataFormat loadDataFormat = DataFormat.PlistELREVAN;
					if(accountDataFormat == DataFormat.Json){
						loadDataFormat = DataFormat.Json;
					}
					var loadDataFormatString = Tools.GSDataFormatName(loadDataFormat);
					var request = GSRequest.CreateGSRequest(profileLoadUrl, loadDataFormatString);
					request.AddPostData("data_format", Tools.GSDataFormatName(accountDataFormat));
					errorDesc = request.SendRequestAsync(OnProfileLoaded);
				} catch(Exception e) {
					errorDesc = new GSErrorDescription(e);
				}
			
				if(errorDesc.ErrorCode != ErrorCodes.NoError) {
					var updateDelegate = _accountUpdatedInvoker;
					if(updateDelegate != null) {
							updateDelegate(errorDesc, null, Int32.MinValue, 0, 0, 0, 0, DataFormat.Xml, null);
					}				
				}
			}
        }

        /// <summary>
        /// These defaults are what listeners receive when the load fails: Int32.MinValue timestamp,
        /// zero counters, an empty friends map and the Xml format.
        /// </summary>
        void OnProfileLoaded(String requesturl, GSErrorDescription errordescription, Byte[] data, Dictionary<String, String> headers) {
			var friends = new Dictionary<String, System.Object>();
			Int32 accTimestamp = Int32.MinValue;
			Int32 revision = -1;
			Int32 king_midas = 0;
			Int32 paying = 0;
			Int32 gems = 0;
			Int32 contribution = 0;
			String[] friendsChannels = new String[0];
			String[] invitesChannels = new String[0];
			DataFormat dateFormat = DataFormat.Xml;
			String dataString = String.Empty;
			UserData userData = null;
			String GsContent = String.Empty;
            // Parsing happens under the lock, but AccountUpdated is raised after the lock is
            // released.
            lock (_lock) {
                try {
                    if (errordescription.ErrorCode == ErrorCodes.NoError) { 
                        // Tries "GS-Content-Type", then its upper-case form, then "Content-Type"
                        // and its upper-case form; "application/" is stripped before mapping. The
                        // format taken from the headers is then replaced by the body test below.
                        String key = "GS-Content-Type";
                        Boolean check = headers.TryGetValue(key, out GsContent);
                        if (!check) {
                            check = headers.TryGetValue(key.ToUpper(), out GsContent);
                        }
                        if (!check) {
                            key = "Content-Type";
                            check = headers.TryGetValue(key, out GsContent);
                        }
                        if (!check) {
                            check = headers.TryGetValue(key.ToUpper(), out GsContent);
                        }
                        if (check) {
                            GsContent = GsContent.Replace("application/", String.Empty);
                            dateFormat = Tools.GSDataFormat(GsContent);
                            check = (dateFormat == DataFormat.Json);
                        }
                        // The body is checked by plain text search, so the exact spacing matters.
                        // Both markers must appear after position 0, which a body starting with
                        // "{" satisfies.
                        String s = MyUtil.GetString(data);
                        Boolean isFirtsJson = false;
                        isFirtsJson = (s.IndexOf("data\": {\"") > 0);

                        Boolean isJson = (s.IndexOf("data_format\": \"json") > 0);
                        {
                                 dateFormat = (isJson) ? DataFormat.Json : DataFormat.PlistELREVAN;
                        }
                    
                        // The JSON path is taken only when the body reports a JSON data format and
                        // carries "data" as an object; it also sets HiddenRevision.
                        if (isJson && isFirtsJson) {
                            LoadProfileAnswerWrapper_Json wrap = MyUtil.JsonStringToObject<LoadProfileAnswerWrapper_Json>(s);
                            errordescription = wrap.error.GetGSErrorDescription();

                            if (errordescription.ErrorCode == ErrorCodes.NoError) {
                                accTimestamp = wrap.time;
                                revision = wrap.result.revision;
                                HiddenRevision = wrap.result.new_revision;
                                king_midas = wrap.result.king_midas;
                                paying = wrap.result.paying;
                                gems = wrap.result.gems;
                                contribution = wrap.result.contribution;
                                friendsChannels = wrap.result.friends;
                                invitesChannels = wrap.result.invites;
                                if (wrap.result.data != null) {
                                    userData = UserData.FromSerializeData(wrap.result.data);
                                } else {
                                    // A reply with no data object yields ProfileNotUpdated and
                                    // null user data, yet Revision is still taken from the server.
                                    errordescription = new GSErrorDescription(-1, ErrorCodes.ProfileNotUpdated, "Client have most recent data");
                                }
                                Revision = revision;
                            } 
                        } else {
                            // Used for every other body, parsed as JSON text into the Xml wrapper.
                            // dateFormat can still be Json here when the data format is JSON but
                            // "data" is not an object.
                            LoadProfileAnswerWrapper_Xml wrap = MyUtil.JsonStringToObject<LoadProfileAnswerWrapper_Xml>(s);
                            errordescription = wrap.error.GetGSErrorDescription();

                            if (errordescription.ErrorCode == ErrorCodes.NoError) {
                                accTimestamp = wrap.time;
                                revision = wrap.result.revision;
                                king_midas = wrap.result.king_midas;
                                paying = wrap.result.paying;
                                gems = wrap.result.gems;
                                contribution = wrap.result.contribution;
                                friendsChannels = wrap.result.friends;
                                invitesChannels = wrap.result.invites;
                                if (revision > Revision || USE_ONLY_SERVER_REVISION) {
                                    // An absent or empty field unzips from an empty string; user
                                    // data is built only when the unzipped text is not empty.
                                    String serverData = String.IsNullOrEmpty(wrap.result.data) ? String.Empty : wrap.result.data;

                                    dataString = MyUtil.GetUnzippedFromBase64(serverData);
                                    if (!String.IsNullOrEmpty(dataString)) {
                                        userData = UserData.StringToUserData(dataString, dateFormat);
                                    }
                                } else {
                                    errordescription = new GSErrorDescription(-1, ErrorCodes.ProfileNotUpdated, "Client have most recent data");
                                }
                                Revision = revision;
                            }
                        }
                        
                        // Pairs friends[i] with invites[i]; arrays of different lengths are logged
                        // and leave the map empty. A repeated friend key makes Add throw, which
                        // turns into an error description, while the user data already parsed is
                        // still passed on.
                        if (friendsChannels != null && invitesChannels != null) {
                            if (friendsChannels.Length == invitesChannels.Length) {
                                for (int i = 0; i < friendsChannels.Length; i++) {
                                    friends.Add(friendsChannels[i],invitesChannels[i]);
                                } 
                            }else {
                                Debug.LogError("friends_ch.Length != invites_ch.Length. friends_ch: " + friendsChannels.Length + ", invites_ch: " + invitesChannels.Length);
                            }
                        }
                    }
                } catch (Exception e) {
                    errordescription = new GSErrorDescription(e);
                }
            }

            AccountUpdatedCallback updateDelegate = _accountUpdatedInvoker;
            if (updateDelegate != null) {
                updateDelegate(errordescription, userData, accTimestamp, king_midas, paying, gems, contribution, dateFormat, friends);
            }
        }
		
		public void Clone(String account_id) {
		}

		void OnProfileClonned(String requesturl, GSErrorDescription errordescription, Byte[] data) {
		}

        /// <summary>
        /// Each element is widened to Int64 before adding, so the result matches the Int64 overload
        /// for the same values. The array needs at least six elements or indexing throws; later
        /// elements are ignored.
        /// </summary>
        public static String GetObscuredKeyStringByValues(Int32[] vals) {
            Int64 keyValue = (Int64)vals[0] + (Int64)vals[1] + (System.Int64)vals[2] + (System.Int64)vals[3] + (System.Int64)vals[4] + (System.Int64)vals[5];
            String s = keyValue.ToString();
            return s;
        }
        public static String GetObscuredKeyStringByValues(Int64[] vals) {
            Int64 keyValue = vals[0] + vals[1] + vals[2] + vals[3] + vals[4] + vals[5];
            String s = keyValue.ToString();
            return s;
        }
        /// <summary>
        /// Adds in Int32, so in the default unchecked context a sum above Int32.MaxValue wraps to a
        /// negative number and differs from the widening overload.
        /// </summary>
        public static String GetObscuredKeyStringByValues_Old(Int32[] vals) {
            Int32 keyValue = vals[0] + vals[1] + vals[2] + vals[3] + vals[4] + vals[5];
            String s = keyValue.ToString();
            return s;
        }

        /// <summary>
        /// Gives the same name as the first hashed field posted by Commit for the same six values,
        /// because the Int32 overload widens before adding.
        /// </summary>
        public static String GetMd5SaltHash(Int32[] ch_vals) {
            String r = Tools.GetMD5("cheater:+" + GetObscuredKeyStringByValues(ch_vals)); 
            return r;
        }
        /// <summary>
        /// Differs from GetMd5SaltHash only when the Int32 sum wraps.
        /// </summary>
        public static String GetMd5SaltHash_Old(Int32[] ch_vals) {
            String r = Tools.GetMD5("cheater:+" + GetObscuredKeyStringByValues_Old(ch_vals)); 
            return r;
        }
    }
}

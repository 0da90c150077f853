/*
 * Wraps the guild server API as a single shared object. Static Init builds every endpoint address
 * from one base address and creates the only Guilds object, which Instance then returns. Each
 * public request method checks its arguments where it has any, adds form fields to a GSRequest and
 * starts it with SendRequestAsync, naming a private reply handler. If a check throws or the send
 * reports an error at once, the method calls the matching event's delegate itself with that error
 * and empty results. Otherwise the reply handler later parses the answer as a PList dictionary,
 * extracts bytes, counts or flags, and calls the same delegate. Subscribe before issuing a
 * request, because results are not stored for later subscribers.
 */
using PList;
using System;
using System.Collections.Generic;
using System.Globalization;
public partial class JalviRo
{

    /// <summary>
    /// Keeps one delegate field per kind of reply. Each field is both the target of a public event
    /// and the thing the request methods and reply handlers invoke, so the same subscribers hear
    /// about immediate failures and about parsed replies.
    /// </summary>
    public class Guilds
    {
        /// <summary>
        /// Backing store for OnSearchGuildsReceived. Add and remove replace this field with a new
        /// delegate under _lock. Invocation reads it without the lock, which is consistent because
        /// delegate instances are immutable and a reader sees either the old list or the new one.
        /// </summary>
        private SearchGuildsCallback _onSearchGuildsReceivedInvoker;
        private GetGuildsAssortmentCallback _onGetGuildsAssortmentReceivedInvoker;
        private GetGuildsRatingCallback _onGetGuildsRatingReceivedInvoker;
        /// <summary>
        /// Unlike the other fields, this uses the raw response delegate shape (address, error,
        /// bytes). SendBuy and OnSendBuyCallback both pass sendBuyUrl as the address.
        /// </summary>
        private GSResponceDelegate _onSendBuy;
        private CreateGuildCallback _onCreateGuildReceivedInvoker;
        private EditGuildCallback _onEditGuildReceivedInvoker;
        private UpgradeGuildCallback _onUpgradeGuildReceivedInvoker;
        private CheckGuildNameCallback _onCheckGuildNameCallbackReceivedInvoker;
        private GetPlayerGuildInfoCallback _onGetPlayerGuildInfoReceivedInvoker;
        private StartGuildCastleUpgradeCallback _onStartGuildCastleUpgradeReceivedInvoker;
        private SpendContributionCallback _onSpendContributionReceivedInvoker;
        private EndGuildCastleUpgradeCallback _onEndGuildCastleUpgradeReceivedInvoker;
        private GetPlayerGuildCastleCallback _onGetPlayerGuildCastleReceivedInvoker;
        private GuildEntryCallback _onGuildEntryReceivedInvoker;
        private GetMemberRequestListCallback _onGetMemberRequestListReceivedInvoker;
        private GetRequestListCallback _onGetRequestListReceivedInvoker;
        /// <summary>
        /// Written and read only under this spelling by OnGetRecruitsListReceived, GetRecruits and
        /// OnGetRecruitListReceivedCallback. Keep the name in step across all three places if it is
        /// touched.
        /// </summary>
        private GetRecruitsListCallback _onGetRecruitsListtReceivedInvoker;
        private AcceptMemberRequestCallback _onAcceptMemberRequestReceivedInvoker;
        private DropGuildCallback _onDropGuildReceivedInvoker;
        private SetShieldToUserCallback _onSetShieldToUserReceivedInvoker;
        /// <summary>
        /// Shares its delegate type with the enemy-members field below, but GetGuildMembers and
        /// GetEnemyGuildMembers each write to their own field. A listener on one event therefore
        /// never receives the other's results.
        /// </summary>
        private GetGuildMembersCallback _onGetGuildMembersReceivedInvoker;
        private GetGuildMembersCallback _onGetEnemyGuildMembersReceivedInvoker;
        private GetGuildSummaryCallback _onGetGuildSummaryReceivedInvoker;
        private LeaveGuildCallback _onLeaveGuildReceivedInvoker;
        private ChangeMemberRankCallback _onChangeMemberRankReceivedInvoker;
        private SwapGuildMasterCallback _onSwapGuildMasterReceivedInvoker;
        private ExcludeFromGuildCallback _onExcludeFromGuildReceivedInvoker;
        /// <summary>
        /// Backs the DonateCallback event. Both Donate and DonateReceivedCallback report only an
        /// error description through it.
        /// </summary>
        private NetworkOperationCallback _donateCallback;
        private AttackGuildCallback _onAttackGuildReceivedInvoker;
        private AttackGuildMemberCallback _onAttackGuildMemberReceivedInvoker;
        private AttackGuildMemberCallback _onAttackGuildMemberFreeReceivedInvoker;
        private FinishGuildPvPMatchCallback _onFinishGuildPvPMatchReceivedInvoker;
        /// <summary>
        /// Written by plain assignment rather than Delegate.Combine, through
        /// OnGetGuildWarsReceived. It holds at most one handler at a time.
        /// </summary>
        private GetGuildWarsCallback _onGetGuildWarsReceivedInvoker;
        private GetOtherGuildWarsCallback _onGetOtherGuildWarsReceivedInvoker;
        private AddGuildPostCallback _onAddGuildPostReceivedInvoker;
        private GetGuildPostsCallback _onGetGuildPostsReceivedInvoker;
        private SendGuildLevelCompletedCallback _onSendGuildLevelCompletedReceivedInvoker;
        private GetGuildLevelsCompletedCallback _onGetGuildLevelsCompletedReceivedInvoker;
        /// <summary>
        /// Carries only an error description. OnCheckInGuildback reads nothing else from the reply.
        /// </summary>
        private NetworkOperationCallback _onCheckInGuildReceivedInvoker;
        /// <summary>
        /// The five raid fields share the GetBossRaidCallback type but belong to different requests
        /// (start, active, last completed, damage, rating). Each request method and its handler
        /// touch only their own field.
        /// </summary>
        private GetBossRaidCallback _onStartRaidRecievedInvoker;
        private GetBossRaidCallback _onGetActiveRaidRecievedInvoker;
        private GetBossRaidCallback _onGetLastCompletedRaidRecievedInvoker;
        private GetBossRaidCallback _onSendRaidBossDamageRecievedInvoker;
        private GetBossRaidCallback _onGetRaidRatingRecievedInvoker;

        /// <summary>
        /// Guards only the add and remove accessors below. Request methods and reply handlers read
        /// the delegate fields without taking it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Set by Init and cleared by Reset. Instance throws while it is null.
        /// </summary>
        private static Guilds instance;
        /// <summary>
        /// All endpoint addresses are static and stay null until Init runs. A request method called
        /// before that passes null to GSRequest.CreateGSRequest, and whatever that call then does
        /// decides the outcome.
        /// </summary>
        private static string getGuildsAssortmentUrl;
        private static string getGuildsRatingUrl;
        private static string searchGuildsUrl;
        private static string getPlayerGuildInfoUrl;
        private static string getPlayerGuildCastleUrl;
        private static string startGuildCastleBuildingUpgradeUrl;
        private static string setGuildCastleBuildingUpgradedUrl;
        private static string SpendContributionUrl;
        private static string getGuildMembersUrl;
        private static string getGuildSummaryUrl;
        private static string setShieldUrl;
        private static string createGuildUrl;
        private static string editGuildUrl;
        private static string upgradeGuildUrl;
        private static string guildEntryUrl;
        private static string getMemberRequestListUrl;
        private static string getRequestListUrl;
        private static string getRecruitListUrl;
        private static string checkUniqueGuildNameUrl;
        private static string acceptMemberRequestUrl;
        private static string leaveGuildUrl;
        private static string changeMemberRankUrl;
        private static string swapGuildMasterUrl;
        private static string excludeFromGuildUrl;
        private static string attackGuildUrl;
        /// <summary>
        /// These three addresses are public, so code outside the class can read them, for example
        /// to compare against a failing request address.
        /// </summary>
        public static string attackGuildMemberUrl;
        public static string attackGuildMemberFreeUrl;
        public static string finishGuildPvPMatchUrl;
        private static string getGuildWarsUrl;
        private static string sendBuyUrl;
        private static string donateUrl;
        private static string dropGuildUrl;
        private static string addGuildPostUrl;
        private static string getGuildPostsUrl;
        private static string sendGuildLevelCompletedUrl;
        private static string getGuildLevelsCompletedUrl;
        private static string checkInGuildUrl;
        private static string startRaidUrl;
        private static string getActiveRaidUrl;
        private static string getLastCompletedRaidUrl;
        private static string sendRaidBossDamageUrl;
        private static string getRaidRatingUrl;
        /// <summary>
        /// Raised with (error, total, guilds_total, bytes). SearchGuilds raises it on an immediate
        /// failure with 0, -1 and null. OnSearchGuildsReceivedCallback raises it with the parsed
        /// counts and the unpacked guild bytes.
        /// </summary>
        public event SearchGuildsCallback OnSearchGuildsReceived
        {
            add
            {
                // Taking _lock means two threads subscribing at once cannot both read the old list
                // and lose one handler. Delegate.Combine with a null field simply returns value.
                lock (this._lock)
                {
                    this._onSearchGuildsReceivedInvoker = (SearchGuildsCallback) Delegate.Combine(this._onSearchGuildsReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    // Delegate.Remove drops the last matching entry. Removing a handler that was
                    // never added leaves the list unchanged. Removing the only handler sets the
                    // field back to null, so later results go nowhere.
                    this._onSearchGuildsReceivedInvoker = (SearchGuildsCallback) Delegate.Remove(this._onSearchGuildsReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Subscribers get the error and the unpacked "member" bytes. The bytes are null whenever
        /// the request failed to start or the reply could not be read.
        /// </summary>
        public event AcceptMemberRequestCallback OnAcceptMemberRequestReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onAcceptMemberRequestReceivedInvoker = (AcceptMemberRequestCallback) Delegate.Combine(this._onAcceptMemberRequestReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onAcceptMemberRequestReceivedInvoker = (AcceptMemberRequestCallback) Delegate.Remove(this._onAcceptMemberRequestReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Carries only an error description, so success is recognised solely by an ErrorCode of
        /// NoError.
        /// </summary>
        public event AddGuildPostCallback OnAddGuildPostReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onAddGuildPostReceivedInvoker = (AddGuildPostCallback) Delegate.Combine(this._onAddGuildPostReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onAddGuildPostReceivedInvoker = (AddGuildPostCallback) Delegate.Remove(this._onAddGuildPostReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// The flag is true only when the reply's "created" field equals 1. An immediate failure in
        /// AttackGuild passes false.
        /// </summary>
        public event AttackGuildCallback OnAttackGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onAttackGuildReceivedInvoker = (AttackGuildCallback) Delegate.Combine(this._onAttackGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onAttackGuildReceivedInvoker = (AttackGuildCallback) Delegate.Remove(this._onAttackGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Same callback type as OnAttackGuildMemberReceived but a separate field.
        /// AttackGuildMemberFree results reach only these subscribers.
        /// </summary>
        public event AttackGuildMemberCallback OnAttackGuildMemberFreeReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onAttackGuildMemberFreeReceivedInvoker = (AttackGuildMemberCallback) Delegate.Combine(this._onAttackGuildMemberFreeReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onAttackGuildMemberFreeReceivedInvoker = (AttackGuildMemberCallback) Delegate.Remove(this._onAttackGuildMemberFreeReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Delivers the unpacked "match" bytes from AttackGuildMember. On any failure the bytes are
        /// null and the error explains why.
        /// </summary>
        public event AttackGuildMemberCallback OnAttackGuildMemberReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onAttackGuildMemberReceivedInvoker = (AttackGuildMemberCallback) Delegate.Combine(this._onAttackGuildMemberReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onAttackGuildMemberReceivedInvoker = (AttackGuildMemberCallback) Delegate.Remove(this._onAttackGuildMemberReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// The flag is true only when the reply's "exists" value is 1. Failures also pass false, so
        /// check the error code before reading false as meaning the name is free.
        /// </summary>
        public event CheckGuildNameCallback OnCheckGuildNameCallbackReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onCheckGuildNameCallbackReceivedInvoker = (CheckGuildNameCallback) Delegate.Combine(this._onCheckGuildNameCallbackReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onCheckGuildNameCallbackReceivedInvoker = (CheckGuildNameCallback) Delegate.Remove(this._onCheckGuildNameCallbackReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Subscribers learn the outcome only from the error description. The handler parses the
        /// reply but reads no field from it.
        /// </summary>
        public event NetworkOperationCallback OnCheckInGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onCheckInGuildReceivedInvoker = (NetworkOperationCallback) Delegate.Combine(this._onCheckInGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onCheckInGuildReceivedInvoker = (NetworkOperationCallback) Delegate.Remove(this._onCheckInGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Raised with just an error description: at once when Donate fails to start, and later
        /// after DonateReceivedCallback has parsed the reply.
        /// </summary>
        public event NetworkOperationCallback DonateCallback
        {
            add
            {
                lock (this._lock)
                {
                    this._donateCallback = (NetworkOperationCallback) Delegate.Combine(this._donateCallback, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._donateCallback = (NetworkOperationCallback) Delegate.Remove(this._donateCallback, value);
                }
            }
        }

        /// <summary>
        /// DropGuild results. Only the error is passed, and reply fields are not read.
        /// </summary>
        public event DropGuildCallback OnDropGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onDropGuildReceivedInvoker = (DropGuildCallback) Delegate.Combine(this._onDropGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onDropGuildReceivedInvoker = (DropGuildCallback) Delegate.Remove(this._onDropGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// ExcludeFromGuild results, reported as an error description only.
        /// </summary>
        public event ExcludeFromGuildCallback OnExcludeFromGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onExcludeFromGuildReceivedInvoker = (ExcludeFromGuildCallback) Delegate.Combine(this._onExcludeFromGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onExcludeFromGuildReceivedInvoker = (ExcludeFromGuildCallback) Delegate.Remove(this._onExcludeFromGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// The flag is true only when the reply's "finished" value is 1. FinishGuildPvPMatch passes
        /// false on an immediate failure.
        /// </summary>
        public event FinishGuildPvPMatchCallback OnFinishGuildPvPMatchReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onFinishGuildPvPMatchReceivedInvoker = (FinishGuildPvPMatchCallback) Delegate.Combine(this._onFinishGuildPvPMatchReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onFinishGuildPvPMatchReceivedInvoker = (FinishGuildPvPMatchCallback) Delegate.Remove(this._onFinishGuildPvPMatchReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// CreateGuild results as (error, guild bytes). A success reply without "guild" data is
        /// turned into an error by the handler, so NoError comes with non-null bytes.
        /// </summary>
        public event CreateGuildCallback OnCreateGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onCreateGuildReceivedInvoker = (CreateGuildCallback) Delegate.Combine(this._onCreateGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onCreateGuildReceivedInvoker = (CreateGuildCallback) Delegate.Remove(this._onCreateGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// EditGuild results, following the same rule as creation: NoError arrives together with
        /// non-null "guild" bytes.
        /// </summary>
        public event EditGuildCallback OnEditGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onEditGuildReceivedInvoker = (EditGuildCallback) Delegate.Combine(this._onEditGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onEditGuildReceivedInvoker = (EditGuildCallback) Delegate.Remove(this._onEditGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Raised for SetEndGuildCastleUpgrade, with an error description only.
        /// </summary>
        public event EndGuildCastleUpgradeCallback OnEndGuildCastleUpgradeReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onEndGuildCastleUpgradeReceivedInvoker = (EndGuildCastleUpgradeCallback) Delegate.Combine(this._onEndGuildCastleUpgradeReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onEndGuildCastleUpgradeReceivedInvoker = (EndGuildCastleUpgradeCallback) Delegate.Remove(this._onEndGuildCastleUpgradeReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Fed by GetEnemyGuildMembers. That method posts to the same endpoint as GetGuildMembers
        /// but adds a guild_id, and its replies are routed here instead of to
        /// OnGetGuildMembersReceived.
        /// </summary>
        public event GetGuildMembersCallback OnGetEnemyGuildMembersReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetEnemyGuildMembersReceivedInvoker = (GetGuildMembersCallback) Delegate.Combine(this._onGetEnemyGuildMembersReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetEnemyGuildMembersReceivedInvoker = (GetGuildMembersCallback) Delegate.Remove(this._onGetEnemyGuildMembersReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) from GetGuildLevelsCompleted. The total is reset to 0
        /// whenever the bytes are null.
        /// </summary>
        public event GetGuildLevelsCompletedCallback OnGetGuildLevelsCompletedReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildLevelsCompletedReceivedInvoker = (GetGuildLevelsCompletedCallback) Delegate.Combine(this._onGetGuildLevelsCompletedReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildLevelsCompletedReceivedInvoker = (GetGuildLevelsCompletedCallback) Delegate.Remove(this._onGetGuildLevelsCompletedReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for the member list requested without a guild_id.
        /// </summary>
        public event GetGuildMembersCallback OnGetGuildMembersReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildMembersReceivedInvoker = (GetGuildMembersCallback) Delegate.Combine(this._onGetGuildMembersReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildMembersReceivedInvoker = (GetGuildMembersCallback) Delegate.Remove(this._onGetGuildMembersReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for GetGuildPosts. The count is 0 whenever no post data
        /// came back.
        /// </summary>
        public event GetGuildPostsCallback OnGetGuildPostsReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildPostsReceivedInvoker = (GetGuildPostsCallback) Delegate.Combine(this._onGetGuildPostsReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildPostsReceivedInvoker = (GetGuildPostsCallback) Delegate.Remove(this._onGetGuildPostsReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// GetGuildSummary results. The handler does not turn a missing "guild" payload into an
        /// error, so null bytes can arrive together with NoError.
        /// </summary>
        public event GetGuildSummaryCallback OnGetGuildSummaryReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildSummaryReceivedInvoker = (GetGuildSummaryCallback) Delegate.Combine(this._onGetGuildSummaryReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildSummaryReceivedInvoker = (GetGuildSummaryCallback) Delegate.Remove(this._onGetGuildSummaryReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for GetGuildsAssortment.
        /// </summary>
        public event GetGuildsAssortmentCallback OnGetGuildsAssortmentReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildsAssortmentReceivedInvoker = (GetGuildsAssortmentCallback) Delegate.Combine(this._onGetGuildsAssortmentReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildsAssortmentReceivedInvoker = (GetGuildsAssortmentCallback) Delegate.Remove(this._onGetGuildsAssortmentReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for GetGuildsRating.
        /// </summary>
        public event GetGuildsRatingCallback OnGetGuildsRatingReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildsRatingReceivedInvoker = (GetGuildsRatingCallback) Delegate.Combine(this._onGetGuildsRatingReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetGuildsRatingReceivedInvoker = (GetGuildsRatingCallback) Delegate.Remove(this._onGetGuildsRatingReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Unlike most events here, adding does not combine. Each add replaces the stored handler,
        /// so only the most recent subscriber receives guild-war results.
        /// </summary>
        public event GetGuildWarsCallback OnGetGuildWarsReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetGuildWarsReceivedInvoker = value;
                }
            }
            remove
            {
                lock (this._lock)
                {
                    // Removing ignores which handler is passed and installs a handler that only
                    // logs an error. After any removal the field is non-null, so later
                    // GetGuildWars results end up in that log line until a new handler is added.
                    this._onGetGuildWarsReceivedInvoker = delegate (GSErrorDescription operationResult, byte[] result_data) {
                        UnityEngine.Debug.LogError("OnGetGuildWarsReceived Handler is Empty");
                    };
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for GetMemberRequestList.
        /// </summary>
        public event GetMemberRequestListCallback OnGetMemberRequestListReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetMemberRequestListReceivedInvoker = (GetMemberRequestListCallback) Delegate.Combine(this._onGetMemberRequestListReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetMemberRequestListReceivedInvoker = (GetMemberRequestListCallback) Delegate.Remove(this._onGetMemberRequestListReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Uses the same replace-on-add scheme as OnGetGuildWarsReceived, so only the latest
        /// subscriber gets another guild's wars.
        /// </summary>
        public event GetOtherGuildWarsCallback OnGetOtherGuildWarsReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetOtherGuildWarsReceivedInvoker = value;
                }
            }
            remove
            {
                lock (this._lock)
                {
                    // After any removal, results from GetOtherGuildWars are only logged until a
                    // handler is added again.
                    this._onGetOtherGuildWarsReceivedInvoker = delegate (GSErrorDescription operationResult, byte[] result_data) {
                        UnityEngine.Debug.LogError("GetOtherGuildWarsCallback Handler is Empty");
                    };
                }
            }
        }

        /// <summary>
        /// Delivers the unpacked "guild_castle" bytes. A success reply without them becomes an
        /// error in the handler.
        /// </summary>
        public event GetPlayerGuildCastleCallback OnGetPlayerGuildCastleReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetPlayerGuildCastleReceivedInvoker = (GetPlayerGuildCastleCallback) Delegate.Combine(this._onGetPlayerGuildCastleReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetPlayerGuildCastleReceivedInvoker = (GetPlayerGuildCastleCallback) Delegate.Remove(this._onGetPlayerGuildCastleReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Delivers the unpacked "player_guild_info" bytes, with the same rule that NoError comes
        /// with data.
        /// </summary>
        public event GetPlayerGuildInfoCallback OnGetPlayerGuildInfoReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetPlayerGuildInfoReceivedInvoker = (GetPlayerGuildInfoCallback) Delegate.Combine(this._onGetPlayerGuildInfoReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetPlayerGuildInfoReceivedInvoker = (GetPlayerGuildInfoCallback) Delegate.Remove(this._onGetPlayerGuildInfoReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, count, bytes) for GetRecruits. The handler reads the count from the
        /// reply's "count" key, not "total".
        /// </summary>
        public event GetRecruitsListCallback OnGetRecruitsListReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetRecruitsListtReceivedInvoker = (GetRecruitsListCallback) Delegate.Combine(this._onGetRecruitsListtReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetRecruitsListtReceivedInvoker = (GetRecruitsListCallback) Delegate.Remove(this._onGetRecruitsListtReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives (error, total, bytes) for GetRequestList.
        /// </summary>
        public event GetRequestListCallback OnGetRequestListReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetRequestListReceivedInvoker = (GetRequestListCallback) Delegate.Combine(this._onGetRequestListReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetRequestListReceivedInvoker = (GetRequestListCallback) Delegate.Remove(this._onGetRequestListReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Receives four values: the error, then whether the player entered the guild, whether a
        /// member request was created, and whether auto accept applies. Each flag is true only when
        /// the reply's integer is 1. GuildEntry and GuildEntryWithSocialId both report here.
        /// </summary>
        public event GuildEntryCallback OnGuildEntryReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onGuildEntryReceivedInvoker = (GuildEntryCallback) Delegate.Combine(this._onGuildEntryReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGuildEntryReceivedInvoker = (GuildEntryCallback) Delegate.Remove(this._onGuildEntryReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// LeaveGuild results, reported as an error description only.
        /// </summary>
        public event LeaveGuildCallback OnLeaveGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onLeaveGuildReceivedInvoker = (LeaveGuildCallback) Delegate.Combine(this._onLeaveGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onLeaveGuildReceivedInvoker = (LeaveGuildCallback) Delegate.Remove(this._onLeaveGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Handlers receive an address, an error and bytes. Both SendBuy and OnSendBuyCallback pass
        /// sendBuyUrl as the address and a null byte array.
        /// </summary>
        public event GSResponceDelegate onSendBuy
        {
            add
            {
                lock (this._lock)
                {
                    this._onSendBuy = (GSResponceDelegate) Delegate.Combine(this._onSendBuy, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSendBuy = (GSResponceDelegate) Delegate.Remove(this._onSendBuy, value);
                }
            }
        }

        /// <summary>
        /// SendGuildLevelCompleted results, reported as an error description only.
        /// </summary>
        public event SendGuildLevelCompletedCallback OnSendGuildLevelCompletedReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onSendGuildLevelCompletedReceivedInvoker = (SendGuildLevelCompletedCallback) Delegate.Combine(this._onSendGuildLevelCompletedReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSendGuildLevelCompletedReceivedInvoker = (SendGuildLevelCompletedCallback) Delegate.Remove(this._onSendGuildLevelCompletedReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// SetShieldOnUser results. Both the immediate-failure path and the reply handler pass null
        /// for the byte argument.
        /// </summary>
        public event SetShieldToUserCallback OnSetShieldToUserReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onSetShieldToUserReceivedInvoker = (SetShieldToUserCallback) Delegate.Combine(this._onSetShieldToUserReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSetShieldToUserReceivedInvoker = (SetShieldToUserCallback) Delegate.Remove(this._onSetShieldToUserReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// SetSpendContribution results, reported as an error description only.
        /// </summary>
        public event SpendContributionCallback OnSpendContributionReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onSpendContributionReceivedInvoker = (SpendContributionCallback) Delegate.Combine(this._onSpendContributionReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSpendContributionReceivedInvoker = (SpendContributionCallback) Delegate.Remove(this._onSpendContributionReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// SetStartGuildCastleUpgrade results, reported as an error description only.
        /// </summary>
        public event StartGuildCastleUpgradeCallback OnStartGuildCastleUpgradeReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onStartGuildCastleUpgradeReceivedInvoker = (StartGuildCastleUpgradeCallback) Delegate.Combine(this._onStartGuildCastleUpgradeReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onStartGuildCastleUpgradeReceivedInvoker = (StartGuildCastleUpgradeCallback) Delegate.Remove(this._onStartGuildCastleUpgradeReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// SwapGuildMaster results. A success reply without "member" data is turned into an error
        /// before subscribers are called.
        /// </summary>
        public event SwapGuildMasterCallback OnSwapGuildMasterReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onSwapGuildMasterReceivedInvoker = (SwapGuildMasterCallback) Delegate.Combine(this._onSwapGuildMasterReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSwapGuildMasterReceivedInvoker = (SwapGuildMasterCallback) Delegate.Remove(this._onSwapGuildMasterReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// ChangeMemberRank results as (error, member bytes), with the same rule that a success
        /// must carry "member" data.
        /// </summary>
        public event ChangeMemberRankCallback OnChangeMemberRankReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onChangeMemberRankReceivedInvoker = (ChangeMemberRankCallback) Delegate.Combine(this._onChangeMemberRankReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onChangeMemberRankReceivedInvoker = (ChangeMemberRankCallback) Delegate.Remove(this._onChangeMemberRankReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// UpgradeGuild results as (error, guild bytes). A missing "guild" payload on success
        /// becomes an error.
        /// </summary>
        public event UpgradeGuildCallback OnUpgradeGuildReceived
        {
            add
            {
                lock (this._lock)
                {
                    this._onUpgradeGuildReceivedInvoker = (UpgradeGuildCallback) Delegate.Combine(this._onUpgradeGuildReceivedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onUpgradeGuildReceivedInvoker = (UpgradeGuildCallback) Delegate.Remove(this._onUpgradeGuildReceivedInvoker, value);
                }
            }
        }

        /// <summary>
        /// GetActiveBossRaid results. The handler does not check the unpacked "guild_raid" bytes,
        /// so null data can arrive with NoError.
        /// </summary>
        public event GetBossRaidCallback OnGetActiveRaidRecieved
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetActiveRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Combine(this._onGetActiveRaidRecievedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetActiveRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Remove(this._onGetActiveRaidRecievedInvoker, value);
                }
            }
        }

        /// <summary>
        /// GetLastCompletedGuildBossRaid results, read from the same "guild_raid" key as the active
        /// raid.
        /// </summary>
        public event GetBossRaidCallback OnGetLastCompletedRaidRecieved
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetLastCompletedRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Combine(this._onGetLastCompletedRaidRecievedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetLastCompletedRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Remove(this._onGetLastCompletedRaidRecievedInvoker, value);
                }
            }
        }

        /// <summary>
        /// GetBossRaidRating results, unpacked from the reply's "rating" field.
        /// </summary>
        public event GetBossRaidCallback OnGetRaidRatingRecieved
        {
            add
            {
                lock (this._lock)
                {
                    this._onGetRaidRatingRecievedInvoker = (GetBossRaidCallback) Delegate.Combine(this._onGetRaidRatingRecievedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onGetRaidRatingRecievedInvoker = (GetBossRaidCallback) Delegate.Remove(this._onGetRaidRatingRecievedInvoker, value);
                }
            }
        }

        /// <summary>
        /// SendRaidBossDamage results, which carry "guild_raid" bytes like the other raid replies.
        /// </summary>
        public event GetBossRaidCallback OnSendRaidBossDamageRecieved
        {
            add
            {
                lock (this._lock)
                {
                    this._onSendRaidBossDamageRecievedInvoker = (GetBossRaidCallback) Delegate.Combine(this._onSendRaidBossDamageRecievedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onSendRaidBossDamageRecievedInvoker = (GetBossRaidCallback) Delegate.Remove(this._onSendRaidBossDamageRecievedInvoker, value);
                }
            }
        }

        /// <summary>
        /// StartBossRaid results, taken from the reply's "guild_raid" field.
        /// </summary>
        public event GetBossRaidCallback OnStartRaidRecieved
        {
            add
            {
                lock (this._lock)
                {
                    this._onStartRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Combine(this._onStartRaidRecievedInvoker, value);
                }
            }
            remove
            {
                lock (this._lock)
                {
                    this._onStartRaidRecievedInvoker = (GetBossRaidCallback) Delegate.Remove(this._onStartRaidRecievedInvoker, value);
                }
            }
        }

        /// <summary>
        /// Private so that only Init can create the object. This keeps the single-instance rule
        /// that Instance relies on.
        /// </summary>
        private Guilds()
        {
        }

        /// <summary>
        /// Answers a pending membership request by its id. accept is sent as "1" or "0", and the
        /// outcome reaches OnAcceptMemberRequestReceived.
        /// </summary>
        public void AcceptMemberRequest(int member_request_id, bool accept)
        {
            // Starts as the no-error value and is replaced only if the send reports an error or
            // something throws. Its code decides whether subscribers are called from this method.
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                // The request object is created before the argument check. A failing check throws
                // inside the try, so that request is never sent.
                GSRequest request = GSRequest.CreateGSRequest(acceptMemberRequestUrl, string.Empty);
                // Ids of 0 or below are rejected before any network traffic. The ArgumentException
                // becomes a GSErrorDescription in the catch and reaches subscribers just like a
                // server error.
                if (member_request_id <= 0)
                {
                    throw new ArgumentException("member_request_id = " + member_request_id + ". must be > 0!");
                }
                request.AddPostData("member_request_id", member_request_id.ToString(CultureInfo.InvariantCulture));
                string str = accept ? "1" : "0";
                request.AddPostData("accept", str.ToString(CultureInfo.InvariantCulture));
                // SendRequestAsync returns at once. A non-NoError return means the request did not
                // go out. Otherwise the reply arrives later at
                // OnAcceptMemberRequestReceivedCallback.
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnAcceptMemberRequestReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            // Subscribers are called from here only on failure. After a successful start, the
            // reply handler is the one that calls them.
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                // The delegate is copied to a local before the null check, so an unsubscribe on
                // another thread between the check and the call cannot leave a null to invoke.
                AcceptMemberRequestCallback callback = this._onAcceptMemberRequestReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Posts a message to the guild board. Only a null or empty message is rejected; a message
        /// of spaces passes the check and is sent.
        /// </summary>
        public void AddGuildPost(string message)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(addGuildPostUrl, string.Empty);
                if (string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException("message is null or empty");
                }
                // String.ToString(IFormatProvider) returns the same string, so the message is
                // posted unchanged.
                request.AddPostData("message", message.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnAddGuildPostRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                // An immediate failure is reported with just the error, the same shape the reply
                // handler uses.
                AddGuildPostCallback callback = this._onAddGuildPostReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Starts an attack on another guild. guild_id must be above 0 and attack_price must not be
        /// negative; either violation is reported through OnAttackGuildReceived with false.
        /// </summary>
        public void AttackGuild(int guild_id, int attack_price)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(attackGuildUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("guild_id = " + guild_id + ". must be > 0!");
                }
                if (attack_price < 0)
                {
                    throw new ArgumentException("attack_price = " + attack_price + ". must be >= 0!");
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                // The reply goes to OnAttackGuildRecievedCallback, which turns the "created" field
                // into the boolean.
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnAttackGuildRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                AttackGuildCallback callback = this._onAttackGuildReceivedInvoker;
                if (callback != null)
                {
                    // False is passed for the created flag whenever the attack could not be
                    // started.
                    callback(none, false);
                }
            }
        }

        /// <summary>
        /// Requests a PvP match against a member during a guild war. profile_id must be non-empty
        /// and guild_war_id above 0, and both are posted.
        /// </summary>
        public void AttackGuildMember(string profile_id, int guild_war_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(attackGuildMemberUrl, string.Empty);
                if (string.IsNullOrEmpty(profile_id))
                {
                    throw new ArgumentException("player_id is null or empty");
                }
                if (guild_war_id <= 0)
                {
                    throw new ArgumentException("Wrong guild_war_id: " + guild_war_id);
                }
                request.AddPostData("profile_id", profile_id.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("guild_war_id", guild_war_id.ToString(CultureInfo.InvariantCulture));
                // The reply must carry "match" data. Otherwise OnAttackGuildMemberRecievedCallback
                // reports an error.
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnAttackGuildMemberRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                AttackGuildMemberCallback callback = this._onAttackGuildMemberReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Requests a match against a member through the free endpoint. Only the profile id is
        /// posted, and results go to OnAttackGuildMemberFreeReceived rather than the regular attack
        /// event.
        /// </summary>
        public void AttackGuildMemberFree(string profile_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(attackGuildMemberFreeUrl, string.Empty);
                if (string.IsNullOrEmpty(profile_id))
                {
                    throw new ArgumentException("player_id is null or empty");
                }
                request.AddPostData("profile_id", profile_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnAttackGuildMemberFreeRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                AttackGuildMemberCallback callback = this._onAttackGuildMemberFreeReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Changes a member's rank. member_id must be above 0. The rank is not range-checked:
        /// whatever integer the enum value holds is sent.
        /// </summary>
        public void ChangeMemberRank(int member_id, PlayerGuildRank rank)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(changeMemberRankUrl, string.Empty);
                if (member_id <= 0)
                {
                    throw new ArgumentException("member_id = " + member_id + ". must be > 0!");
                }
                request.AddPostData("member_id", member_id.ToString(CultureInfo.InvariantCulture));
                // The server receives the numeric enum value; for example, a member declared as 2
                // is posted as "2". Renumbering PlayerGuildRank therefore changes what is sent.
                int rankValue = (int) rank;
                request.AddPostData("rank", rankValue.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnChangeMemberRankReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                ChangeMemberRankCallback callback = this._onChangeMemberRankReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Asks whether a guild name is already taken. A null or empty name is rejected locally,
        /// and subscribers then get false along with the error.
        /// </summary>
        public void CheckGuildName(string guild_name)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(checkUniqueGuildNameUrl, string.Empty);
                if (string.IsNullOrEmpty(guild_name))
                {
                    throw new ArgumentException("guild_name is Null or Empty");
                }
                // Posted under the key "name", the same key CreateGuild and EditGuild use for the
                // guild name.
                request.AddPostData("name", guild_name.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.CheckGuildNameReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                CheckGuildNameCallback callback = this._onCheckGuildNameCallbackReceivedInvoker;
                if (callback != null)
                {
                    callback(none, false);
                }
            }
        }

        /// <summary>
        /// Takes no arguments and posts no fields. Subscribers of OnCheckInGuildReceived learn the
        /// result only from the error description.
        /// </summary>
        public void CheckInGuild()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(checkInGuildUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnCheckInGuildback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                NetworkOperationCallback callback = this._onCheckInGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Creates a guild. guild_name and badge must be non-empty, while slogan only has to be
        /// non-null, so an empty slogan is sent.
        /// </summary>
        public void CreateGuild(string guild_name, string slogan, string badge, bool auto_accept)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(createGuildUrl, string.Empty);
                if (string.IsNullOrEmpty(guild_name))
                {
                    throw new ArgumentException("guild_name Is Null Or Empty");
                }
                // Checks for null only, unlike the name and badge checks above, so an empty slogan
                // string is allowed.
                if (slogan == null)
                {
                    throw new ArgumentException("slogan Is Null");
                }
                if (string.IsNullOrEmpty(badge))
                {
                    throw new ArgumentException("badge Is Null Or Empty");
                }
                request.AddPostData("name", guild_name.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("slogan", slogan.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("badge", badge.ToString(CultureInfo.InvariantCulture));
                // This endpoint receives "1"/"0" for auto_accept, while EditGuild sends "y"/"n"
                // under the same key. Keep each encoding as it is.
                string str = auto_accept ? "1" : "0";
                request.AddPostData("auto_accept", str.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnCreateGuildReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                CreateGuildCallback callback = this._onCreateGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Handles the reply to CheckGuildName. It turns the reply's "exists" integer into the flag
        /// passed to subscribers.
        /// </summary>
        private void CheckGuildNameReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            // Stays false on every error path, so subscribers see false whenever the check failed.
            bool doesExist = false;
            try
            {
                PListContainer.PListDict dict;
                // Combines the transport error with parsing of the raw bytes into a PList
                // dictionary. The dictionary is read only when the returned code is NoError.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    // Only the value 1 counts as existing; 0 or any other integer yields false.
                    int exists = Tools.GetPListInt(dict, "exists");
                    doesExist = exists == 1;
                }
            }
            catch (Exception exception)
            {
                // Parsing exceptions become error descriptions, so subscribers are still called
                // once the handler is reached.
                errorDescription = new GSErrorDescription(exception);
            }
            CheckGuildNameCallback callback = this._onCheckGuildNameCallbackReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, doesExist);
            }
        }

        /// <summary>
        /// Sends a donation amount under the key "ruby". count is not range-checked, so 0 or
        /// negative values are posted as given.
        /// </summary>
        public void Donate(int count)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(donateUrl, string.Empty);
                // Concatenating count with an empty string yields its decimal text; for example,
                // 25 becomes "25".
                request.AddPostData("ruby", string.Concat(new object[] { count, string.Empty }));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.DonateReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                NetworkOperationCallback callback = this._donateCallback;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Parses the donate reply only to obtain the final error description. No field of the
        /// reply is read.
        /// </summary>
        private void DonateReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            NetworkOperationCallback callback = this._donateCallback;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Drops the guild identified by a string id. Unlike the integer ids elsewhere, guild_id is
        /// posted without any check.
        /// </summary>
        public void DropGuild(string guild_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(dropGuildUrl, string.Empty);
                request.AddPostData("guild_id", guild_id);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnDropGuildRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                DropGuildCallback callback = this._onDropGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Sends only the guild settings that are set. Text fields are posted when non-empty and
        /// nullable fields when HasValue, so passing an empty string leaves that field out of the
        /// request.
        /// </summary>
        public void EditGuild(EditGuildParams edit_params)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(editGuildUrl, string.Empty);
                if (!string.IsNullOrEmpty(edit_params.guild_name))
                {
                    request.AddPostData("name", edit_params.guild_name.ToString(CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(edit_params.slogan))
                {
                    request.AddPostData("slogan", edit_params.slogan.ToString(CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(edit_params.gm_message))
                {
                    request.AddPostData("gm_message", edit_params.gm_message.ToString(CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(edit_params.badge))
                {
                    request.AddPostData("badge", edit_params.badge.ToString(CultureInfo.InvariantCulture));
                }
                if (edit_params.auto_accept.HasValue)
                {
                    // This endpoint receives "y"/"n" for auto_accept, unlike the "1"/"0" used by
                    // CreateGuild.
                    string str = edit_params.auto_accept.Value ? "y" : "n";
                    request.AddPostData("auto_accept", str.ToString(CultureInfo.InvariantCulture));
                }
                if (edit_params.min_army_strength.HasValue)
                {
                    // A nullable's ToString formats the inner value when one is present; for
                    // example, 1500 becomes "1500".
                    request.AddPostData("min_army_strength", edit_params.min_army_strength.ToString());
                }
                if (edit_params.min_member_rank.HasValue)
                {
                    request.AddPostData("min_member_rank", edit_params.min_member_rank.ToString());
                }
                // Sent even when no field was set; the request then carries no form data. The
                // reply goes to OnEditGuildReceivedCallback.
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnEditGuildReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                EditGuildCallback callback = this._onEditGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Removes a member from the guild. member_id must be above 0, and the result is an error
        /// description only.
        /// </summary>
        public void ExcludeFromGuild(int member_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(excludeFromGuildUrl, string.Empty);
                if (member_id <= 0)
                {
                    throw new ArgumentException("member_id = " + member_id + ". must be > 0!");
                }
                request.AddPostData("member_id", member_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnExcludeFromGuildReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                ExcludeFromGuildCallback callback = this._onExcludeFromGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Reports the outcome of a guild PvP match. match_id and guild_war_id must both be above
        /// 0, and each check throws with the offending value in its message.
        /// </summary>
        public void FinishGuildPvPMatch(int match_id, bool is_win, int guild_war_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(finishGuildPvPMatchUrl, string.Empty);
                if (match_id <= 0)
                {
                    throw new ArgumentException("Wrong match_id: " + match_id);
                }
                if (guild_war_id <= 0)
                {
                    throw new ArgumentException("Wrong guild_war_id: " + guild_war_id);
                }
                request.AddPostData("match_id", match_id.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("guild_war_id", guild_war_id.ToString(CultureInfo.InvariantCulture));
                // The win flag becomes an integer; for example, is_win true posts "1" and false
                // posts "0".
                int winFlag = is_win ? 1 : 0;
                request.AddPostData("is_win", winFlag.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnFinishGuildPvPMatchRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                FinishGuildPvPMatchCallback callback = this._onFinishGuildPvPMatchReceivedInvoker;
                if (callback != null)
                {
                    callback(none, false);
                }
            }
        }

        /// <summary>
        /// Fetches the current raid; it posts no fields. An immediate failure reaches
        /// OnGetActiveRaidRecieved with null data.
        /// </summary>
        public void GetActiveBossRaid()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getActiveRaidUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.GetActiveRaidReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if ((none.ErrorCode != ErrorCodes.NoError) && (this._onGetActiveRaidRecievedInvoker != null))
            {
                this._onGetActiveRaidRecievedInvoker(none, null);
            }
        }

        /// <summary>
        /// Reads the "guild_raid" string and unpacks it with Tools.UnpackNetworkData. It does not
        /// check the result for null, unlike the handlers that throw when their payload is missing.
        /// </summary>
        private void GetActiveRaidReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild_raid");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            if (this._onGetActiveRaidRecievedInvoker != null)
            {
                this._onGetActiveRaidRecievedInvoker(errorDescription, result);
            }
        }

        /// <summary>
        /// Fetches raid rating. raidId is posted only when above 0, so the default -1 (or 0) sends
        /// no raid_id field at all.
        /// </summary>
        public void GetBossRaidRating(long raidId = -1L)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getRaidRatingUrl, string.Empty);
                if (raidId > 0L)
                {
                    request.AddPostData("raid_id", raidId.ToString());
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.GetBossRaidRatingReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if ((none.ErrorCode != ErrorCodes.NoError) && (this._onGetRaidRatingRecievedInvoker != null))
            {
                this._onGetRaidRatingRecievedInvoker(none, null);
            }
        }

        /// <summary>
        /// Unpacks the reply's "rating" string into bytes. The result is passed on without a null
        /// check.
        /// </summary>
        private void GetBossRaidRatingReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "rating");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            if (this._onGetRaidRatingRecievedInvoker != null)
            {
                this._onGetRaidRatingRecievedInvoker(errorDescription, result);
            }
        }

        /// <summary>
        /// Fetches the members of the guild identified by guild_id. It uses the endpoint of
        /// GetGuildMembers, but its own handler and event, so the two member lists never go to the
        /// same subscribers.
        /// </summary>
        public void GetEnemyGuildMembers(int guild_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildMembersUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("wrong guild_id = " + guild_id);
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetEnemyGuildMembersReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildMembersCallback callback = this._onGetEnemyGuildMembersReceivedInvoker;
                if (callback != null)
                {
                    // An immediate failure reports a count of 0 and null data.
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Posts no fields. The list of completed guild levels arrives through
        /// OnGetGuildLevelsCompletedReceived.
        /// </summary>
        public void GetGuildLevelsCompleted()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildLevelsCompletedUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildLevelsCompletedRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildLevelsCompletedCallback callback = this._onGetGuildLevelsCompletedReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Requests the member list without a guild_id. GetEnemyGuildMembers adds one to the same
        /// endpoint.
        /// </summary>
        public void GetGuildMembers()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildMembersUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildMembersReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildMembersCallback callback = this._onGetGuildMembersReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Requests a guild summary with no form fields. Results arrive through
        /// GetGuildSummaryReceivedCallback.
        /// </summary>
        public void GetGuildSummary()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildSummaryUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.GetGuildSummaryReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildSummaryCallback callback = this._onGetGuildSummaryReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Unpacks the "guild" string. Unlike CreateGuild's handler, it does not turn a null result
        /// into an error.
        /// </summary>
        private void GetGuildSummaryReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildSummaryCallback callback = this._onGetGuildSummaryReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, result);
            }
        }

        /// <summary>
        /// Both filters are optional and are posted only when above 0. For example,
        /// GetGuildsAssortment(20) posts count=20 and no invited_seconds_ago.
        /// </summary>
        public void GetGuildsAssortment(int count = -1, int invited_seconds_ago = -1)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildsAssortmentUrl, string.Empty);
                if (count > 0)
                {
                    request.AddPostData("count", count.ToString(CultureInfo.InvariantCulture));
                }
                if (invited_seconds_ago > 0)
                {
                    request.AddPostData("invited_seconds_ago", invited_seconds_ago.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildsAssortmentReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildsAssortmentCallback callback = this._onGetGuildsAssortmentReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// limit is posted only when above 0, so the default -1 leaves the size to the server.
        /// </summary>
        public void GetGuildsRating(int limit = -1)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildsRatingUrl, string.Empty);
                if (limit > 0)
                {
                    request.AddPostData("limit", limit.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildsRatingReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildsRatingCallback callback = this._onGetGuildsRatingReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Posts no fields; GetOtherGuildWars uses the same endpoint with a guild_id. Failures go
        /// to the single stored handler, or to the logging handler after a removal.
        /// </summary>
        public void GetGuildWars()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildWarsUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildWarsRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildWarsCallback callback = this._onGetGuildWarsReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// page is posted when 0 or more, so page 0 is sent. The other three are posted only when
        /// above 0. For example, GetGuildPosts(0, 10) posts page=0 and count=10 with no timestamps.
        /// </summary>
        public void GetGuildPosts(int page = -1, int count = -1, int timestamp_from = -1, int timestamp_to = -1)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildPostsUrl, string.Empty);
                if (page >= 0)
                {
                    request.AddPostData("page", page.ToString(CultureInfo.InvariantCulture));
                }
                if (count > 0)
                {
                    request.AddPostData("count", count.ToString(CultureInfo.InvariantCulture));
                }
                if (timestamp_from > 0)
                {
                    request.AddPostData("timestamp_from", timestamp_from.ToString(CultureInfo.InvariantCulture));
                }
                if (timestamp_to > 0)
                {
                    request.AddPostData("timestamp_to", timestamp_to.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetGuildPostsRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetGuildPostsCallback callback = this._onGetGuildPostsReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Requests the last finished raid. It posts no fields and reports immediate failures with
        /// null data.
        /// </summary>
        public void GetLastCompletedGuildBossRaid()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getLastCompletedRaidUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.GetLastCompletedRaidReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if ((none.ErrorCode != ErrorCodes.NoError) && (this._onGetLastCompletedRaidRecievedInvoker != null))
            {
                this._onGetLastCompletedRaidRecievedInvoker(none, null);
            }
        }

        /// <summary>
        /// Reads the same "guild_raid" key as the active-raid handler and passes the unpacked bytes
        /// on without a null check.
        /// </summary>
        private void GetLastCompletedRaidReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild_raid");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            if (this._onGetLastCompletedRaidRecievedInvoker != null)
            {
                this._onGetLastCompletedRaidRecievedInvoker(errorDescription, result);
            }
        }

        /// <summary>
        /// Every filter is optional. States go as the string from GetIntStatesString, review as
        /// "1"/"0", and the timestamp and count only when above 0. Any exception raised while
        /// reading request_params is caught and reported like a send failure.
        /// </summary>
        public void GetMemberRequestList(GuildRequestsParams request_params)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getMemberRequestListUrl, string.Empty);
                if (request_params.HasStatesParam())
                {
                    request.AddPostData("states", request_params.GetIntStatesString().ToString(CultureInfo.InvariantCulture));
                }
                if (request_params.review.HasValue)
                {
                    string str = request_params.review.Value ? "1" : "0";
                    request.AddPostData("review", str.ToString(CultureInfo.InvariantCulture));
                }
                // The float timestamp is formatted with the invariant culture, so the decimal
                // separator is '.' whatever the device locale.
                if (request_params.min_create_timestamp.HasValue && (request_params.min_create_timestamp.Value > 0f))
                {
                    request.AddPostData("min_create_timestamp", request_params.min_create_timestamp.Value.ToString(CultureInfo.InvariantCulture));
                }
                if (request_params.count.HasValue && (request_params.count.Value > 0))
                {
                    request.AddPostData("count", request_params.count.Value.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetMemberRequestListReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetMemberRequestListCallback callback = this._onGetMemberRequestListReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Fetches the wars of another guild. guild_id must be above 0. The reply goes to
        /// OnGetEnemyGuildWarsRecievedCallback and then to OnGetOtherGuildWarsReceived.
        /// </summary>
        public void GetOtherGuildWars(int guild_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getGuildWarsUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("GetEnemyGuildWars. Wrong guild_id: " + guild_id);
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetEnemyGuildWarsRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetOtherGuildWarsCallback callback = this._onGetOtherGuildWarsReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Requests the player's guild castle with no form fields. A success must carry
        /// "guild_castle" data, or the handler reports an error.
        /// </summary>
        public void GetPlayerGuildCastle()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getPlayerGuildCastleUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetPlayerGuildCastleReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetPlayerGuildCastleCallback callback = this._onGetPlayerGuildCastleReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Requests the player's guild information with no form fields. The handler requires
        /// "player_guild_info" data on success.
        /// </summary>
        public void GetPlayerGuildInfo()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getPlayerGuildInfoUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetPlayerGuildInfoReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetPlayerGuildInfoCallback callback = this._onGetPlayerGuildInfoReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Both filters are posted only when above 0; the defaults of -1 send neither field.
        /// </summary>
        public void GetRecruits(int count = -1, int min_update_timestamp = -1)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getRecruitListUrl, string.Empty);
                if (count > 0)
                {
                    request.AddPostData("count", count.ToString(CultureInfo.InvariantCulture));
                }
                if (min_update_timestamp > 0)
                {
                    request.AddPostData("min_update_timestamp", min_update_timestamp.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetRecruitListReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetRecruitsListCallback callback = this._onGetRecruitsListtReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// count is a required parameter but is still left out when 0 or below. timestamp is posted
        /// under the key "min_create_timestamp" only when above 0.
        /// </summary>
        public void GetRequestList(int count, float timestamp = -1)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(getRequestListUrl, string.Empty);
                if (count > 0)
                {
                    request.AddPostData("count", count.ToString(CultureInfo.InvariantCulture));
                }
                if (timestamp > 0f)
                {
                    request.AddPostData("min_create_timestamp", timestamp.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGetRequestListReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GetRequestListCallback callback = this._onGetRequestListReceivedInvoker;
                if (callback != null)
                {
                    callback(none, 0, null);
                }
            }
        }

        /// <summary>
        /// Joins, or applies to join, the guild identified by guild_id, which must be above 0. An
        /// inviting profile id is added as "invite_profile_id" only when it is non-empty.
        /// </summary>
        public void GuildEntry(int guild_id, string profile_invite_id = "")
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(guildEntryUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("guild_id = " + guild_id + ". must be > 0!");
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(profile_invite_id))
                {
                    request.AddPostData("invite_profile_id", profile_invite_id.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGuildEntryReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GuildEntryCallback callback = this._onGuildEntryReceivedInvoker;
                if (callback != null)
                {
                    callback(none, false, false, false);
                }
            }
        }

        /// <summary>
        /// Same endpoint and handler as GuildEntry, but the inviter is identified by "social_id",
        /// which is required. Replies to both methods reach the same OnGuildEntryReceived
        /// subscribers, who cannot tell which method produced them.
        /// </summary>
        public void GuildEntryWithSocialId(int guild_id, string invite_social_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(guildEntryUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("guild_id = " + guild_id + ". must be > 0!");
                }
                if (string.IsNullOrEmpty(invite_social_id))
                {
                    throw new ArgumentException("invite_social_id is null or empty");
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("social_id", invite_social_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnGuildEntryReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GuildEntryCallback callback = this._onGuildEntryReceivedInvoker;
                if (callback != null)
                {
                    callback(none, false, false, false);
                }
            }
        }

        /// <summary>
        /// Must be called once before Instance is used. It builds every endpoint address and then
        /// creates the single object.
        /// </summary>
        public static void Init(string mainPartUrl)
        {
            // Only the instance is checked, not the addresses, so after Reset a new Init
            // overwrites every address with the new base.
            if (instance != null)
            {
                throw new ApplicationException("Already initialized!");
            }
            if (mainPartUrl == null)
            {
                throw new ArgumentNullException("mainPartUrl");
            }
            // mainPartUrl is used exactly as given, and each fixed path starts with a slash. A
            // base ending in a slash therefore yields a doubled slash in every address.
            SpendContributionUrl = mainPartUrl + "/gs_api/guilds/spend_contribution";
            startGuildCastleBuildingUpgradeUrl = mainPartUrl + "/gs_api/guilds/start_building_upgrade";
            setGuildCastleBuildingUpgradedUrl = mainPartUrl + "/gs_api/guilds/upgrade_building";
            getPlayerGuildCastleUrl = mainPartUrl + "/gs_api/guilds/get_guild_castle";
            getGuildsAssortmentUrl = mainPartUrl + "/gs_api/guilds/guilds_assortment";
            getGuildsRatingUrl = mainPartUrl + "/gs_api/guilds/guilds_rating";
            searchGuildsUrl = mainPartUrl + "/gs_api/guilds/search_guilds";
            getPlayerGuildInfoUrl = mainPartUrl + "/gs_api/guilds/get_player_guild_info";
            getGuildMembersUrl = mainPartUrl + "/gs_api/guilds/get_guild_members";
            getGuildSummaryUrl = mainPartUrl + "/gs_api/guilds/get_guild_summary";
            setShieldUrl = mainPartUrl + "/gs_api/guilds/set_shield";
            createGuildUrl = mainPartUrl + "/gs_api/guilds/create_guild";
            editGuildUrl = mainPartUrl + "/gs_api/guilds/edit_guild";
            upgradeGuildUrl = mainPartUrl + "/gs_api/guilds/upgrade_guild";
            guildEntryUrl = mainPartUrl + "/gs_api/guilds/guild_entry";
            getMemberRequestListUrl = mainPartUrl + "/gs_api/guilds/get_member_request_list";
            getRequestListUrl = mainPartUrl + "/gs_api/guilds/get_requests";
            getRecruitListUrl = mainPartUrl + "/gs_api/guilds/get_recruits";
            acceptMemberRequestUrl = mainPartUrl + "/gs_api/guilds/accept_member_request";
            leaveGuildUrl = mainPartUrl + "/gs_api/guilds/leave_guild";
            changeMemberRankUrl = mainPartUrl + "/gs_api/guilds/change_guild_rank";
            swapGuildMasterUrl = mainPartUrl + "/gs_api/guilds/swap_guild_master";
            excludeFromGuildUrl = mainPartUrl + "/gs_api/guilds/exclude";
            checkUniqueGuildNameUrl = mainPartUrl + "/gs_api/guilds/check_unique";
            donateUrl = mainPartUrl + "/gs_api/guilds/donate";
            dropGuildUrl = mainPartUrl + "/gs_api/guilds/drop_guild";
            attackGuildUrl = mainPartUrl + "/gs_api/guilds/attack_guild";
            attackGuildMemberUrl = mainPartUrl + "/gs_api/guilds/create_pvp_match";
            attackGuildMemberFreeUrl = mainPartUrl + "/gs_api/guilds/create_pvp_match_free";
            finishGuildPvPMatchUrl = mainPartUrl + "/gs_api/guilds/finish_pvp_match";
            getGuildWarsUrl = mainPartUrl + "/gs_api/guilds/get_guild_wars";
            sendBuyUrl = mainPartUrl + "/gs_api/guilds/buy_guild_shop_item";
            addGuildPostUrl = mainPartUrl + "/gs_api/guilds/add_guild_post";
            getGuildPostsUrl = mainPartUrl + "/gs_api/guilds/get_guild_posts";
            sendGuildLevelCompletedUrl = mainPartUrl + "/gs_api/guilds/send_guild_level_completed";
            getGuildLevelsCompletedUrl = mainPartUrl + "/gs_api/guilds/get_guild_levels_completed";
            checkInGuildUrl = mainPartUrl + "/gs_api/guilds/check_player_in_guild";
            startRaidUrl = mainPartUrl + "/gs_api/guilds/start_raid";
            getActiveRaidUrl = mainPartUrl + "/gs_api/guilds/get_active_raid";
            getLastCompletedRaidUrl = mainPartUrl + "/gs_api/guilds/get_last_completed_raid";
            sendRaidBossDamageUrl = mainPartUrl + "/gs_api/guilds/send_raid_boss_damage";
            getRaidRatingUrl = mainPartUrl + "/gs_api/guilds/get_raid_rating";
            // Created only after all addresses are set, so Instance cannot return an object whose
            // endpoints are still null.
            instance = new Guilds();
        }

        /// <summary>
        /// Leaves the current guild with no form fields. The result is an error description only.
        /// </summary>
        public void LeaveGuild()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(leaveGuildUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.LeaveGuildReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                LeaveGuildCallback callback = this._onLeaveGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// Parses the reply only to obtain the final error description for OnLeaveGuildReceived.
        /// </summary>
        private void LeaveGuildReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            LeaveGuildCallback callback = this._onLeaveGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Unpacks the "member" string without a null check, so an accepted request can reach
        /// subscribers with NoError and null member data.
        /// </summary>
        private void OnAcceptMemberRequestReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] member = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    member = Tools.UnpackNetworkData(Tools.GetPListString(dict, "member"));
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            AcceptMemberRequestCallback callback = this._onAcceptMemberRequestReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, member);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description passed to OnAddGuildPostReceived.
        /// </summary>
        private void OnAddGuildPostRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            AddGuildPostCallback callback = this._onAddGuildPostReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Requires "match" data when the reply reports no error.
        /// </summary>
        private void OnAttackGuildMemberFreeRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    result = Tools.UnpackNetworkData(Tools.GetPListString(dict, "match"));
                    if (result == null)
                    {
                        // Thrown inside the try, so the catch below turns it into the error
                        // description subscribers get, while result is still null.
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            AttackGuildMemberCallback callback = this._onAttackGuildMemberFreeReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, result);
            }
        }

        /// <summary>
        /// Same handling as the free variant, but it reports to OnAttackGuildMemberReceived.
        /// </summary>
        private void OnAttackGuildMemberRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    result = Tools.UnpackNetworkData(Tools.GetPListString(dict, "match"));
                    if (result == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            AttackGuildMemberCallback callback = this._onAttackGuildMemberReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, result);
            }
        }

        /// <summary>
        /// Reads "created" whenever a dictionary was produced, rather than checking the error code
        /// as the other handlers do. A missing field defaults to -1 and gives false; a value of 1
        /// gives true.
        /// </summary>
        private void OnAttackGuildRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            bool isCreated = false;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (dict != null)
                {
                    int created = Tools.GetPListInt(dict, "created", -1);
                    isCreated = created == 1;
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            AttackGuildCallback callback = this._onAttackGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, isCreated);
            }
        }

        /// <summary>
        /// Requires "member" data on success. If it is missing, the thrown exception becomes the
        /// error passed with null member data.
        /// </summary>
        private void OnChangeMemberRankReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] member = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    member = Tools.UnpackNetworkData(Tools.GetPListString(dict, "member"));
                    if (member == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            ChangeMemberRankCallback callback = this._onChangeMemberRankReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, member);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for OnCheckInGuildReceived.
        /// </summary>
        private void OnCheckInGuildback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            NetworkOperationCallback callback = this._onCheckInGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Requires "guild" data on success, so CreateGuild subscribers see either NoError with
        /// bytes or an error with null.
        /// </summary>
        private void OnCreateGuildReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] guild = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    guild = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guild"));
                    if (guild == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            CreateGuildCallback callback = this._onCreateGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, guild);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for OnDropGuildReceived.
        /// </summary>
        private void OnDropGuildRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            DropGuildCallback callback = this._onDropGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Same rule as creation: a success without "guild" data is reported as an error.
        /// </summary>
        private void OnEditGuildReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] guild = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    guild = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guild"));
                    if (guild == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            EditGuildCallback callback = this._onEditGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, guild);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for
        /// OnEndGuildCastleUpgradeReceived.
        /// </summary>
        private void OnEndGuildCastleUpgradeReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            EndGuildCastleUpgradeCallback callback = this._onEndGuildCastleUpgradeReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for OnExcludeFromGuildReceived.
        /// </summary>
        private void OnExcludeFromGuildReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            ExcludeFromGuildCallback callback = this._onExcludeFromGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// The flag is true only when "finished" equals 1; any other value, or an error, gives
        /// false.
        /// </summary>
        private void OnFinishGuildPvPMatchRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            bool isFinished = false;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    int finished = Tools.GetPListInt(dict, "finished");
                    isFinished = finished == 1;
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            FinishGuildPvPMatchCallback callback = this._onFinishGuildPvPMatchReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, isFinished);
            }
        }

        /// <summary>
        /// Reads "total" with a default of 0 and unpacks "results" only when the total is above 0.
        /// A positive total with no data raises an error.
        /// </summary>
        private void OnGetEnemyGuildMembersReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] membersData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        membersData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "results"));
                        if (membersData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildMembersCallback callback = this._onGetEnemyGuildMembersReceivedInvoker;
            if (callback != null)
            {
                // Resets the count whenever no bytes exist, so subscribers never see a positive
                // count with null data. For example, total 7 with unreadable results becomes
                // (error, 0, null).
                if (membersData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, membersData);
            }
        }

        /// <summary>
        /// Unpacks "guild_wars" without a null check and hands it to the replace-on-add
        /// OnGetOtherGuildWarsReceived handler.
        /// </summary>
        private void OnGetEnemyGuildWarsRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    result = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guild_wars"));
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetOtherGuildWarsCallback callback = this._onGetOtherGuildWarsReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, result);
            }
        }

        /// <summary>
        /// Same total-then-results parsing as the member lists, with the same reset of the count to
        /// 0 when there is no data.
        /// </summary>
        private void OnGetGuildLevelsCompletedRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] resultsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        resultsData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "results"));
                        if (resultsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildLevelsCompletedCallback callback = this._onGetGuildLevelsCompletedReceivedInvoker;
            if (callback != null)
            {
                if (resultsData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, resultsData);
            }
        }

        /// <summary>
        /// Handles replies to GetGuildMembers only; GetEnemyGuildMembers replies arrive in the
        /// enemy handler above. A total of 0 skips unpacking and gives (NoError, 0, null).
        /// </summary>
        private void OnGetGuildMembersReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] membersData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        membersData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "results"));
                        if (membersData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildMembersCallback callback = this._onGetGuildMembersReceivedInvoker;
            if (callback != null)
            {
                if (membersData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, membersData);
            }
        }

        /// <summary>
        /// Parses the post list with the "total" and "results" keys, resetting the count when no
        /// post bytes were produced.
        /// </summary>
        private void OnGetGuildPostsRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] postsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        postsData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "results"));
                        if (postsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildPostsCallback callback = this._onGetGuildPostsReceivedInvoker;
            if (callback != null)
            {
                if (postsData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, postsData);
            }
        }

        /// <summary>
        /// Guild data comes from the "guilds" key rather than "results". The count is forced to 0
        /// whenever that data is null.
        /// </summary>
        private void OnGetGuildsAssortmentReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] guildsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        string encryptedData = Tools.GetPListString(dict, "guilds");
                        guildsData = Tools.UnpackNetworkData(encryptedData);
                        if (guildsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildsAssortmentCallback callback = this._onGetGuildsAssortmentReceivedInvoker;
            if (callback != null)
            {
                if (guildsData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, guildsData);
            }
        }

        /// <summary>
        /// Uses the same "total" and "guilds" keys as the assortment handler but reports to
        /// OnGetGuildsRatingReceived.
        /// </summary>
        private void OnGetGuildsRatingReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] guildsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        string encryptedData = Tools.GetPListString(dict, "guilds");
                        guildsData = Tools.UnpackNetworkData(encryptedData);
                        if (guildsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildsRatingCallback callback = this._onGetGuildsRatingReceivedInvoker;
            if (callback != null)
            {
                if (guildsData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, guildsData);
            }
        }

        /// <summary>
        /// Unpacks "guild_wars" without a null check and hands it to the single stored
        /// OnGetGuildWarsReceived handler.
        /// </summary>
        private void OnGetGuildWarsRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    result = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guild_wars"));
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetGuildWarsCallback callback = this._onGetGuildWarsReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, result);
            }
        }

        /// <summary>
        /// Data is read from the singular "result" key, unlike the "results" key used by the other
        /// list handlers.
        /// </summary>
        private void OnGetMemberRequestListReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] requestsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    if (totalCount > 0)
                    {
                        requestsData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "result"));
                        if (requestsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetMemberRequestListCallback callback = this._onGetMemberRequestListReceivedInvoker;
            if (callback != null)
            {
                if (requestsData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, requestsData);
            }
        }

        /// <summary>
        /// Requires "guild_castle" data on success; if it is missing, the thrown exception becomes
        /// the reported error.
        /// </summary>
        private void OnGetPlayerGuildCastleReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] castle = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    castle = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guild_castle"));
                    if (castle == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetPlayerGuildCastleCallback callback = this._onGetPlayerGuildCastleReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, castle);
            }
        }

        /// <summary>
        /// Requires "player_guild_info" data on success, turning its absence into an error with
        /// null bytes.
        /// </summary>
        private void OnGetPlayerGuildInfoReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] guildInfo = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    guildInfo = Tools.UnpackNetworkData(Tools.GetPListString(dict, "player_guild_info"));
                    if (guildInfo == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetPlayerGuildInfoCallback callback = this._onGetPlayerGuildInfoReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, guildInfo);
            }
        }

        /// <summary>
        /// The count comes from the reply's "count" key and the data from "profiles". As in the
        /// other list handlers, the count becomes 0 when there is no data.
        /// </summary>
        private void OnGetRecruitListReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            byte[] profilesData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "count", 0);
                    if (totalCount > 0)
                    {
                        profilesData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "profiles"));
                        if (profilesData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetRecruitsListCallback callback = this._onGetRecruitsListtReceivedInvoker;
            if (callback != null)
            {
                if (profilesData == null)
                {
                    totalCount = 0;
                }
                callback(errorDescription, totalCount, profilesData);
            }
        }

        /// <summary>
        /// Same total-and-results parsing as the other list handlers, delivered to
        /// OnGetRequestListReceived.
        /// </summary>
        private void OnGetRequestListReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCountNum = 0;
            byte[] requestsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCountNum = Tools.GetPListInt(dict, "total", 0);
                    if (totalCountNum > 0)
                    {
                        requestsData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "results"));
                        if (requestsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GetRequestListCallback callback = this._onGetRequestListReceivedInvoker;
            if (callback != null)
            {
                if (requestsData == null)
                {
                    totalCountNum = 0;
                }
                callback(errorDescription, totalCountNum, requestsData);
            }
        }

        /// <summary>
        /// All three flags default to false, so any failure reports not entered, no request created
        /// and no auto accept.
        /// </summary>
        private void OnGuildEntryReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            bool entered = false;
            bool memberReq = false;
            bool acceptStatus = false;
            try
            {
                string str = MyUtil.GetString(data);
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    // Each integer counts as true only when it equals 1; for example,
                    // entered_guild 1 with member_request_created 0 means the player joined
                    // directly.
                    int enteredGuild = Tools.GetPListInt(dict, "entered_guild");
                    int memberRequestCreated = Tools.GetPListInt(dict, "member_request_created");
                    int autoAccept = Tools.GetPListInt(dict, "auto_accept");
                    entered = enteredGuild == 1;
                    memberReq = memberRequestCreated == 1;
                    acceptStatus = autoAccept == 1;
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GuildEntryCallback callback = this._onGuildEntryReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, entered, memberReq, acceptStatus);
            }
        }

        /// <summary>
        /// Reads two counts: "total" decides whether guild data is unpacked, and "guilds_total" is
        /// passed on beside it.
        /// </summary>
        private void OnSearchGuildsReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            int totalCount = 0;
            int guildsTotal = 0;
            byte[] guildsData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    totalCount = Tools.GetPListInt(dict, "total", 0);
                    guildsTotal = Tools.GetPListInt(dict, "guilds_total", 0);
                    if (totalCount > 0)
                    {
                        guildsData = Tools.UnpackNetworkData(Tools.GetPListString(dict, "guilds"));
                        if (guildsData == null)
                        {
                            throw new ApplicationException("No xml data found, but it must be present.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            SearchGuildsCallback callback = this._onSearchGuildsReceivedInvoker;
            if (callback != null)
            {
                // Whenever no guild bytes exist, guilds_total is replaced by -1. For example, a
                // success with total 0 and guilds_total 12 reaches subscribers as (NoError, 0, -1,
                // null).
                if (guildsData == null)
                {
                    totalCount = 0;
                    guildsTotal = -1;
                }
                callback(errorDescription, totalCount, guildsTotal, guildsData);
            }
        }

        /// <summary>
        /// Passes sendBuyUrl as the address instead of the requesturl it receives, and the byte
        /// argument stays null.
        /// </summary>
        private void OnSendBuyCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] optionalData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            GSResponceDelegate onSendBuy = this._onSendBuy;
            if (onSendBuy != null)
            {
                onSendBuy(sendBuyUrl, errorDescription, optionalData);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for
        /// OnSendGuildLevelCompletedReceived.
        /// </summary>
        private void OnSendGuildLevelCompletedRecievedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            SendGuildLevelCompletedCallback callback = this._onSendGuildLevelCompletedReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Parses the reply to get the error description and passes a null byte array alongside it.
        /// </summary>
        private void OnSetShieldOnUserReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] optionalData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            SetShieldToUserCallback callback = this._onSetShieldToUserReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, optionalData);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for OnSpendContributionReceived.
        /// </summary>
        private void OnSpendContributionReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            SpendContributionCallback callback = this._onSpendContributionReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Parses the reply only to produce the error description for
        /// OnStartGuildCastleUpgradeReceived.
        /// </summary>
        private void OnStartGuildCastleUpgradeReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            StartGuildCastleUpgradeCallback callback = this._onStartGuildCastleUpgradeReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription);
            }
        }

        /// <summary>
        /// Requires "member" data on success; if it is missing, subscribers get an error with null
        /// bytes.
        /// </summary>
        private void OnSwapGuildMasterReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] member = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    member = Tools.UnpackNetworkData(Tools.GetPListString(dict, "member"));
                    if (member == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            SwapGuildMasterCallback callback = this._onSwapGuildMasterReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, member);
            }
        }

        /// <summary>
        /// Clears the instance so Init can run again, after which Instance throws until it does.
        /// Endpoint addresses keep their old values until the next Init. Subscriptions stay
        /// attached to the old object, and a new instance starts with none.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        /// <summary>
        /// Each search filter is optional. Name is posted when non-empty, id and count only when
        /// above 0, and have_free_spaces as "y"/"n" when set.
        /// </summary>
        public void SearchGuilds(SearchGuildsParams search_params)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(searchGuildsUrl, string.Empty);
                if (!string.IsNullOrEmpty(search_params.guild_name))
                {
                    request.AddPostData("name", search_params.guild_name.ToString(CultureInfo.InvariantCulture));
                }
                if (search_params.guild_id.HasValue && (search_params.guild_id.Value > 0))
                {
                    request.AddPostData("id", search_params.guild_id.Value.ToString(CultureInfo.InvariantCulture));
                }
                if (search_params.count.HasValue && (search_params.count.Value > 0))
                {
                    request.AddPostData("count", search_params.count.Value.ToString(CultureInfo.InvariantCulture));
                }
                if (search_params.have_free_spaces.HasValue)
                {
                    string str = search_params.have_free_spaces.Value ? "y" : "n";
                    request.AddPostData("have_free_spaces", str.ToString(CultureInfo.InvariantCulture));
                }
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSearchGuildsReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                SearchGuildsCallback callback = this._onSearchGuildsReceivedInvoker;
                if (callback != null)
                {
                    // An immediate failure reports a total of 0 and -1 for guilds_total, matching
                    // what the reply handler sends when no guild data exists.
                    callback(none, 0, -1, null);
                }
            }
        }

        /// <summary>
        /// Buys a guild shop lot. id, type and the rank's integer value are posted with plain
        /// ToString. A null type makes type.ToString() throw, which the catch reports through
        /// onSendBuy.
        /// </summary>
        public void SendBuy(int id, string type, PlayerGuildRank player_guild_rank)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(sendBuyUrl, string.Empty);
                int rankValue = (int) player_guild_rank;
                request.AddPostData("lot_id", id.ToString());
                request.AddPostData("lot_type", type.ToString());
                request.AddPostData("player_rank", rankValue.ToString());
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSendBuyCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                GSResponceDelegate onSendBuy = this._onSendBuy;
                if (onSendBuy != null)
                {
                    onSendBuy(sendBuyUrl, none, null);
                }
            }
        }

        /// <summary>
        /// guild_level must be non-empty and is posted as given. The outcome is an error
        /// description only.
        /// </summary>
        public void SendGuildLevelCompleted(string guild_level)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(sendGuildLevelCompletedUrl, string.Empty);
                if (string.IsNullOrEmpty(guild_level))
                {
                    throw new ArgumentException("guild_level is null or empty");
                }
                request.AddPostData("guild_level", guild_level);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSendGuildLevelCompletedRecievedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                SendGuildLevelCompletedCallback callback = this._onSendGuildLevelCompletedReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// damage is posted without any range check, so 0 or negative values are sent as given.
        /// </summary>
        public void SendRaidBossDamage(int damage)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(sendRaidBossDamageUrl, string.Empty);
                request.AddPostData("damage", damage.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.SendRaidBossDamageReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if ((none.ErrorCode != ErrorCodes.NoError) && (this._onSendRaidBossDamageRecievedInvoker != null))
            {
                this._onSendRaidBossDamageRecievedInvoker(none, null);
            }
        }

        /// <summary>
        /// Unpacks "guild_raid" from the reply and passes it on without a null check.
        /// </summary>
        private void SendRaidBossDamageReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild_raid");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            if (this._onSendRaidBossDamageRecievedInvoker != null)
            {
                this._onSendRaidBossDamageRecievedInvoker(errorDescription, result);
            }
        }

        /// <summary>
        /// Posts no fields. The result reaches OnEndGuildCastleUpgradeReceived as an error
        /// description only.
        /// </summary>
        public void SetEndGuildCastleUpgrade()
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(setGuildCastleBuildingUpgradedUrl, string.Empty);
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnEndGuildCastleUpgradeReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                EndGuildCastleUpgradeCallback callback = this._onEndGuildCastleUpgradeReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// duration and toSpend are posted as decimal text under "duration" and
        /// "contribution_amount"; for example, 3600 and 50 become "3600" and "50".
        /// </summary>
        public void SetShieldOnUser(int duration, int toSpend)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(setShieldUrl, string.Empty);
                request.AddPostData("duration", string.Concat(new object[] { duration, string.Empty }));
                request.AddPostData("contribution_amount", string.Concat(new object[] { toSpend, string.Empty }));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSetShieldOnUserReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                SetShieldToUserCallback callback = this._onSetShieldToUserReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// count is posted without a range check. The result is an error description only.
        /// </summary>
        public void SetSpendContribution(int count)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(SpendContributionUrl, string.Empty);
                request.AddPostData("count", count.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSpendContributionReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                SpendContributionCallback callback = this._onSpendContributionReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// guild_type is posted under the key "level". Neither value is checked before sending.
        /// </summary>
        public void SetStartGuildCastleUpgrade(int guild_id, int guild_type)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(startGuildCastleBuildingUpgradeUrl, string.Empty);
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                request.AddPostData("level", guild_type.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnStartGuildCastleUpgradeReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                StartGuildCastleUpgradeCallback callback = this._onStartGuildCastleUpgradeReceivedInvoker;
                if (callback != null)
                {
                    callback(none);
                }
            }
        }

        /// <summary>
        /// raidId is posted under the key "raid_data_id" without a range check.
        /// </summary>
        public void StartBossRaid(int raidId)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(startRaidUrl, string.Empty);
                request.AddPostData("raid_data_id", raidId.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.StartBossRaidReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if ((none.ErrorCode != ErrorCodes.NoError) && (this._onStartRaidRecievedInvoker != null))
            {
                this._onStartRaidRecievedInvoker(none, null);
            }
        }

        /// <summary>
        /// Reads the same "guild_raid" key as the other raid handlers and reports to
        /// OnStartRaidRecieved.
        /// </summary>
        private void StartBossRaidReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] result = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild_raid");
                    result = Tools.UnpackNetworkData(encryptedData);
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            if (this._onStartRaidRecievedInvoker != null)
            {
                this._onStartRaidRecievedInvoker(errorDescription, result);
            }
        }

        /// <summary>
        /// member_id must be above 0. The new master's "member" data must be present in a
        /// successful reply.
        /// </summary>
        public void SwapGuildMaster(int member_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(swapGuildMasterUrl, string.Empty);
                if (member_id <= 0)
                {
                    throw new ArgumentException("member_id = " + member_id + ". must be > 0!");
                }
                request.AddPostData("member_id", member_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.OnSwapGuildMasterReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                SwapGuildMasterCallback callback = this._onSwapGuildMasterReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// guild_id must be above 0. The handler requires "guild" data on success.
        /// </summary>
        public void UpgradeGuild(int guild_id)
        {
            GSErrorDescription none = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(upgradeGuildUrl, string.Empty);
                if (guild_id <= 0)
                {
                    throw new ArgumentException("guild_id = " + guild_id + ". must be > 0!");
                }
                request.AddPostData("guild_id", guild_id.ToString(CultureInfo.InvariantCulture));
                GSErrorDescription error = request.SendRequestAsync(new GSResponceDelegate(this.UpgradeGuildReceivedCallback));
                if (error.ErrorCode != ErrorCodes.NoError)
                {
                    none = error;
                }
            }
            catch (Exception exception)
            {
                none = new GSErrorDescription(exception);
            }
            if (none.ErrorCode != ErrorCodes.NoError)
            {
                UpgradeGuildCallback callback = this._onUpgradeGuildReceivedInvoker;
                if (callback != null)
                {
                    callback(none, null);
                }
            }
        }

        /// <summary>
        /// Unpacks "guild" and throws when it is missing, so UpgradeGuild subscribers see either
        /// NoError with bytes or an error with null.
        /// </summary>
        private void UpgradeGuildReceivedCallback(string requesturl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] guildData = null;
            try
            {
                PListContainer.PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListContainer.PListDict>(errorDescription, data, out dict);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    string encryptedData = Tools.GetPListString(dict, "guild");
                    guildData = Tools.UnpackNetworkData(encryptedData);
                    if (guildData == null)
                    {
                        throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }
            }
            catch (Exception exception)
            {
                errorDescription = new GSErrorDescription(exception);
            }
            UpgradeGuildCallback callback = this._onUpgradeGuildReceivedInvoker;
            if (callback != null)
            {
                callback(errorDescription, guildData);
            }
        }

        /// <summary>
        /// Returns true when url equals one of 13 endpoint addresses, using ordinal string
        /// equality. GetEnemyGuildMembers and GetOtherGuildWars reuse listed addresses, so they
        /// match as well. Before Init every address is null, so a null url matches.
        /// </summary>
        public static bool UrlForSoftHandleError(string url)
        {
            return ((((((((url == getGuildWarsUrl) || (url == getGuildSummaryUrl)) || ((url == getPlayerGuildInfoUrl) || (url == getGuildPostsUrl))) || (((url == finishGuildPvPMatchUrl) || (url == attackGuildMemberUrl)) || (url == attackGuildMemberFreeUrl))) || ((url == getPlayerGuildCastleUrl) || (url == startGuildCastleBuildingUpgradeUrl))) || ((url == SpendContributionUrl) || (url == setGuildCastleBuildingUpgradedUrl))) || (url == sendGuildLevelCompletedUrl)) || (url == getGuildMembersUrl));
        }

        /// <summary>
        /// Throws until Init has run, and again after Reset.
        /// </summary>
        public static Guilds Instance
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
    }
}

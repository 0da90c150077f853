/*
 * Wraps the game server's payment and account endpoints (Kongregate sync, Xsolla, Facebook item
 * lists, Steam checkout) behind a singleton that must be set up with Init before Instance can be
 * read. Init builds every endpoint URL from one base URL. Each Send method posts a request whose
 * response is handled by the matching On method. Failures from building or sending a request are
 * reported straight away through the matching event, and parsed responses are reported later from
 * the On handler. The Kong sync and Facebook login update only log errors and raise no event.
 */
using System;
using UnityEngine;

public partial class JalviRo
{
    /// <summary>
    /// Nested singleton; the URL fields are static and shared by all instances, while event
    /// subscriptions live on the current instance.
    /// </summary>
    public class WebPayments
    {
        /// <summary>
        /// Set only by Init and cleared by Reset; the Instance getter throws while it is null.
        /// </summary>
        private static WebPayments _instance;
        /// <summary>
        /// Endpoint URLs stay null until Init assigns them, and Reset does not clear them.
        /// </summary>
        private static string _sendSyncKongPaymentsUrl;
        private static string _sendUpdateFacebookLogInUrl;
        private static string _getXsollaToken;
        private static string _getXsollaPayments;
        private static string _getFbPayments;
        private static string _getFbPaymentsAndroidFor;
        private static string _getSteamCheckOut;
        private static string _getSteamBoughtItems;
        private static string _getSteamFinalize;

        /// <summary>
        /// Subscription changes are serialized through _lock; the Send and On methods read the
        /// backing delegate fields directly.
        /// </summary>
        public event GetSteamCheckOutCallback GetSteamCheckOutResponse
        {
            add { lock (_lock) _getSteamCheckOutInvoker += value; }
            remove { lock (_lock) _getSteamCheckOutInvoker -= value; }
        }

        public event GetSteamBoughtItemsCallback GetSteamBoughtItemsResponse
        {
            add { lock (_lock) _getSteamBoughtItemsInvoker += value; }
            remove { lock (_lock) _getSteamBoughtItemsInvoker -= value; }
        }

        public event GetSteamFinalizeCallback GetSteamFinalizeResponse
        {
            add { lock (_lock) _getSteamFinalizeInvoker += value; }
            remove { lock (_lock) _getSteamFinalizeInvoker -= value; }
        }

        public event GetFbPaymentsAndroidForCallback GetFbPaymentsAndroidForResponse
        {
            add { lock (_lock) _getFbPaymentsAndroidForInvoker += value; }
            remove { lock (_lock) _getFbPaymentsAndroidForInvoker -= value; }
        }

        public event GetXsollaTokenCallback GetXsollaTokenResponse
        {
            add { lock (_lock) _getXsollaTokenInvoker += value; }
            remove { lock (_lock) _getXsollaTokenInvoker -= value; }
        }

        public event GetXsollaPaymentsCallback GetXsollaPaymentsResponse
        {
            add { lock (_lock) _getXsollaPaymentsInvoker += value; }
            remove { lock (_lock) _getXsollaPaymentsInvoker -= value; }
        }

        public event GetFbPaymentsCallback GetFbPaymentsResponse
        {
            add { lock (_lock) _getFbPaymentsInvoker += value; }
            remove { lock (_lock) _getFbPaymentsInvoker -= value; }
        }

        /// <summary>
        /// Backing delegates for the public events; each stays null while it has no subscribers,
        /// which is why every raise is guarded by a null check.
        /// </summary>
        private GetSteamCheckOutCallback _getSteamCheckOutInvoker;
        private GetSteamBoughtItemsCallback _getSteamBoughtItemsInvoker;
        private GetSteamFinalizeCallback _getSteamFinalizeInvoker;

        private GetFbPaymentsAndroidForCallback _getFbPaymentsAndroidForInvoker;
        private GetXsollaTokenCallback _getXsollaTokenInvoker;
        private GetXsollaPaymentsCallback _getXsollaPaymentsInvoker;
        private GetFbPaymentsCallback _getFbPaymentsInvoker;

        /// <summary>
        /// Per-instance lock that guards only adding and removing event handlers.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Private, so Init is the only way an instance is created.
        /// </summary>
        private WebPayments()
        {

        }

        /// <summary>
        /// Reset instance singleton
        /// </summary>
        public static void Reset()
        {
            // Only the instance is dropped, together with its event subscribers; the URL fields
            // keep their old values until the next Init overwrites them, and Init may be called
            // again after this.
            _instance = null;
        }

        public static bool UrlForSoftHandleError(string url)
        {
            // Plain string equality against the stored Xsolla payments and Kong sync URLs. Before
            // Init both fields are null, so a null url also returns true.
            return url == _getXsollaPayments || url == _sendSyncKongPaymentsUrl;
        }

        public static void Init(string url)
        {
            // A second Init throws until Reset has cleared the instance.
            if (_instance != null)
                throw new ApplicationException("Already initialized!");
            // Checked before the concatenations below, which would otherwise turn a null base into
            // URLs made of the suffix alone.
            if (url == null)
                throw new ArgumentNullException("url");
            // Each URL is the base plus a fixed path with no separator added, so a base of "X"
            // gives "X/gs_api/payments/sync_kong_transaction", and a base of "X/" would give a
            // double slash.
            _sendSyncKongPaymentsUrl = url + "/gs_api/payments/sync_kong_transaction";
            _sendUpdateFacebookLogInUrl = url + "/gs_api/profile/update_facebook_account";
            _getXsollaToken = url + "/gs_api/payments/get_xsolla_token";
            _getXsollaPayments = url + "/gs_api/payments/list_all_xsolla_payments_by_user";
            _getFbPayments = url + "/gs_api/payments/get_fb_buy_items";
            _getFbPaymentsAndroidFor = url + "/gs_api/payments/get_android_ios_buy_items";
            _getSteamCheckOut = url + "/gs_api/payments/steam_buy";
            _getSteamBoughtItems = url + "/gs_api/payments/steam_get_buy_items";
            _getSteamFinalize = url + "/gs_api/payments/steam_finalize";
            // Assigned last, after every URL field has been set.
            _instance = new WebPayments();
        }

        public static WebPayments Instance
        {
            get
            {
                // Callers must run Init first; there is no lazy creation.
                if (_instance == null)
                    throw new ApplicationException("Not initialized!");
                return _instance;
            }
        }

        public void SendSyncKongPaymentsData(string userId, string playInterface)
        {
            // Starts as success and is replaced by the send error or a wrapped exception. Unlike
            // the Xsolla, Facebook and Steam senders, this one raises no event.
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest GSRequest = GSRequest.CreateGSRequest(_sendSyncKongPaymentsUrl, string.Empty);
                GSRequest.AddPostData("user_id", userId);
                GSRequest.AddPostData("interface", playInterface);
                // The returned description covers only starting the request; the server's answer
                // arrives later in OnSyncKongPaymentsResponce.
                GSErrorDescription error = GSRequest.SendRequestAsync(OnSyncKongPaymentsResponce);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
        }

        public void OnSyncKongPaymentsResponce(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] answer = null;
            try
            {
                PList.PListContainer.PListDict result;
                // The incoming error and raw bytes are combined into one status, and the parsed
                // dictionary is returned through result.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    // A failure is only logged; nothing else is notified for the Kong sync.
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception ex)
            {
                // The exception is turned into an error description, but no event is raised
                // afterwards.
                errorDescription = new GSErrorDescription(ex);
            }
        }

        /// <summary>
        /// Subscribers to GetXsollaTokenResponse hear back once per call: here if starting the
        /// request fails, otherwise from OnGetXsollaTokken.
        /// </summary>
        public void SendGetXsollaTokken(string userId, string projectId, int lotId, int isBundle)
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getXsollaToken, string.Empty);
                gsRequest.AddPostData("user_id", userId);
                gsRequest.AddPostData("project_id", projectId);
                // The ints are sent as decimal text, e.g. lotId 42 becomes "42" and isBundle 1
                // becomes "1".
                gsRequest.AddPostData("lot_id", "" + lotId);
                gsRequest.AddPostData("is_bundle", "" + isBundle);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetXsollaTokken);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            // On a send-side failure the payload is null, while response-side failures in
            // OnGetXsollaTokken deliver an empty string; subscribers can tell the two apart this
            // way.
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_getXsollaTokenInvoker != null)
                    _getXsollaTokenInvoker(result, null);
            }
        }

        public void OnGetXsollaTokken(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            // Starts empty so that any error path passes "" rather than null.
            string token = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
                {
                    // Falls back to an empty string when the "token" key is absent, so a
                    // successful status can still come with an empty token.
                    token = Tools.GetPListString(result, "token", string.Empty);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Raised whenever there is a subscriber, whether parsing succeeded or not; subscribers
            // must check the error code before using the token.
            if (_getXsollaTokenInvoker != null)
                _getXsollaTokenInvoker(errorDescription, token);
        }

        /// <summary>
        /// Same send-then-handle pattern as the token request. Its URL is one of the two that
        /// UrlForSoftHandleError matches.
        /// </summary>
        public void SendGetXsollaPayments(string userId, string projectId)
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getXsollaPayments, string.Empty);
                gsRequest.AddPostData("user_id", userId);
                gsRequest.AddPostData("project_id", projectId);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetXsollaPayments);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_getXsollaPaymentsInvoker != null)
                    _getXsollaPaymentsInvoker(result, null);
            }
        }

        public void OnGetXsollaPayments(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            // Empty unless the response parses without error.
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
                {
                    // The "items" value is passed on as a single string; it is not parsed here.
                    items = Tools.GetPListString(result, "items", string.Empty);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Raised on success and failure alike, carrying the final error description.
            if (_getXsollaPaymentsInvoker != null)
                _getXsollaPaymentsInvoker(errorDescription, items);
        }

        /// <summary>
        /// Sends no post fields; the request carries only its URL.
        /// </summary>
        public void SendGetFbPaymentsAndroidFor()
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getFbPaymentsAndroidFor, string.Empty);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetFbPaymentsAndroidFor);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                // Send-side failures deliver a null items string.
                if (_getFbPaymentsAndroidForInvoker != null)
                    _getFbPaymentsAndroidForInvoker(result, null);
            }
        }

        /// <summary>
        /// Mirrors OnGetXsollaPayments but reports to GetFbPaymentsAndroidForResponse.
        /// </summary>
        public void OnGetFbPaymentsAndroidFor(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
                {
                    // A missing "items" key gives an empty string.
                    items = Tools.GetPListString(result, "items", string.Empty);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Raised with the status from parsing or from a caught exception.
            if (_getFbPaymentsAndroidForInvoker != null)
                _getFbPaymentsAndroidForInvoker(errorDescription, items);
        }

        /// <summary>
        /// Like SendGetFbPaymentsAndroidFor, it posts no fields and differs only in the endpoint
        /// and the event it reports to.
        /// </summary>
        public void SendGetFbPayments()
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getFbPayments, string.Empty);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetFbPayments);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_getFbPaymentsInvoker != null)
                    _getFbPaymentsInvoker(result, null);
            }
        }

        /// <summary>
        /// Response handler for SendGetFbPayments; an empty items string is delivered on any error.
        /// </summary>
        public void OnGetFbPayments(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
                {
                    items = Tools.GetPListString(result, "items", string.Empty);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Subscribers get the error description together with the items string, which may be
            // empty.
            if (_getFbPaymentsInvoker != null)
                _getFbPaymentsInvoker(errorDescription, items);
        }

        /// <summary>
        /// Fire-and-forget like the Kong sync: no event reports the outcome.
        /// </summary>
        public void SendUpdateFacebookLogInData(string fb_id)
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest GSRequest = GSRequest.CreateGSRequest(_sendUpdateFacebookLogInUrl, string.Empty);
                GSRequest.AddPostData("fb_id", fb_id);
                GSErrorDescription error = GSRequest.SendRequestAsync(OnUpdateFacebookLogInResponce);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
        }

        /// <summary>
        /// Outcome is visible only in the log; exceptions are converted to an error description
        /// that is not passed on.
        /// </summary>
        public void OnUpdateFacebookLogInResponce(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            byte[] answer = null;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }
        }

        /// <summary>
        /// Parameters map to differently named fields: userId is sent as steam_id, item_id as
        /// lot_id and item_descr as lot_descr.
        /// </summary>
        public void SendGetSteamCheckOut(string userId, string item_descr, string item_id)
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getSteamCheckOut, string.Empty);
                gsRequest.AddPostData("steam_id", userId);
                gsRequest.AddPostData("lot_id", item_id);
                gsRequest.AddPostData("lot_descr", item_descr);


                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetSteamCheckOut);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            // The Steam checkout callback takes only the error description, so a failure carries
            // no payload.
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_getSteamCheckOutInvoker != null)
                    _getSteamCheckOutInvoker(result);
            }
        }

        /// <summary>
        /// Reports only whether the checkout call succeeded; nothing is read from the parsed
        /// dictionary.
        /// </summary>
        public void OnGetSteamCheckOut(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Raised once per response with the final status.
            if (_getSteamCheckOutInvoker != null)
                _getSteamCheckOutInvoker(errorDescription);
        }

        /// <summary>
        /// Posts no user or item fields, only the request to the bought-items endpoint.
        /// </summary>
        public void SendSteamBoughtItems()
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getSteamBoughtItems, string.Empty);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnSteamBoughtItems);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                // Send-side failure: a null items string, as with the other list requests.
                if (_getSteamBoughtItemsInvoker != null)
                    _getSteamBoughtItemsInvoker(result, null);
            }
        }

        /// <summary>
        /// Delivers the "items" string on success and an empty string on any error.
        /// </summary>
        public void OnSteamBoughtItems(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
                {
                    items = Tools.GetPListString(result, "items", string.Empty);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            if (_getSteamBoughtItemsInvoker != null)
                _getSteamBoughtItemsInvoker(errorDescription, items);
        }

        /// <summary>
        /// Sends the same steam_id and lot_id fields as checkout, plus the orderid.
        /// </summary>
        public void SendGetSteamFinalize(string userId, string item_id, string orderid)
        {

            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest gsRequest = GSRequest.CreateGSRequest(_getSteamFinalize, string.Empty);
                gsRequest.AddPostData("steam_id", userId);
                gsRequest.AddPostData("lot_id", item_id);
                gsRequest.AddPostData("orderid", orderid);

                GSErrorDescription error = gsRequest.SendRequestAsync(OnGetSteamFinalize);
                if (error.ErrorCode != ErrorCodes.NoError)
                    result = error;

            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                // Single-argument callback like checkout; only the status is reported.
                if (_getSteamFinalizeInvoker != null)
                    _getSteamFinalizeInvoker(result);
            }
        }

        /// <summary>
        /// As with checkout, only the status matters; nothing is read from the parsed dictionary.
        /// </summary>
        public void OnGetSteamFinalize(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string items = string.Empty;
            try
            {
                PList.PListContainer.PListDict result;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out result);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception ex)
            {
                errorDescription = new GSErrorDescription(ex);
            }

            // Raised for every response handled here, with the status after parsing or after a
            // caught exception.
            if (_getSteamFinalizeInvoker != null)
                _getSteamFinalizeInvoker(errorDescription);
        }
    }
}

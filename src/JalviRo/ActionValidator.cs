/*
 * Posts player actions to a base URL plus the action name and routes each asynchronous reply to
 * the callback stored for its request. Init sets the static base URL and creates the one instance,
 * and throws if called again before Reset. ValidateAction builds and sends the request and
 * registers the callback. OnResponse runs from the request's completion lambda, parses the reply
 * into a dictionary, then removes and invokes that callback. GetActionTypeFromUrl turns the last
 * URL segment into an ActionType, both for replies and for UrlForSoftHandleError.
 */
using PList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class JalviRo
{
    /// <summary>
    /// Singleton that posts player actions to the server and routes each reply to the callback
    /// stored under its request. Init must run before Instance is read.
    /// </summary>
    public class ActionValidator
    {
        static ActionValidator instance;
        /// <summary>
        /// True only for URLs that contain the base part given to Init and whose last segment is
        /// not Summon; a last segment that does not parse becomes No_Action and so also gives true.
        /// </summary>
        public static bool UrlForSoftHandleError(string url)
        {
            bool res = url.Contains(urlMainPart);
            if (res)
            {
                ActionType action = GetActionTypeFromUrl(url);
                res = action != ActionType.Summon;
            }
            return res;
        }

        /// <summary>
        /// Maps each pending request to the callback that gets its reply; an entry lives from a
        /// successful send until OnResponse routes that reply.
        /// </summary>
        readonly Dictionary<GSRequest, ValidateActionCallback> _callbacks;
        static string urlMainPart { get; set; }
        public static ActionValidator Instance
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

        private ActionValidator()
        {
            _callbacks = new Dictionary<GSRequest, ValidateActionCallback>();
        }        

        public static void Init(string validationMainPartUrl) {
            if (instance != null)
            {
                throw new ApplicationException("Already initialized!");
            }
            urlMainPart = validationMainPartUrl;
            instance = new ActionValidator();
        }

        /// <summary>
        /// Clears only the instance, so urlMainPart keeps its value until the next Init. Replies to
        /// requests sent earlier still reach the old instance, which their completion lambdas
        /// capture.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        public void ValidateAction(string action, string user_data_string, Dictionary<string,object> additionalParams, ValidateActionCallback resultCallback)
        {
            string url = urlMainPart + action;
            if (action == null)
                throw new ArgumentNullException("action");
            if (additionalParams == null)
                throw new ArgumentNullException("additionalParams");
            if (resultCallback == null)
                throw new ArgumentNullException("resultCallback");

            // The lock covers the send and the callback registration, so OnResponse, which takes
            // the same lock, cannot look up this request before its callback is stored.
            lock (_callbacks)
            {
                try
                {

                    GSRequest request = GSRequest.CreateGSRequest(url, string.Empty);
                    if (user_data_string != null)
                    {

                        // Both flags depend only on the format. For Json both are 0 and the raw
                        // string goes out under profile_data_b64; for any other format both are 1
                        // and the bytes are compressed and base64 encoded.
                        bool optCompress = JalviRo.GetDataFormat() != DataFormat.Json;
                        bool optIdsEncode = JalviRo.GetDataFormat() != DataFormat.Json;
                        string formatName = Tools.GSDataFormatName(JalviRo.GetDataFormat());

                        int iOptCompress = optCompress?1:0;
                        int iOptEncode = optIdsEncode ? 1 : 0;

                        string user_data_string_send_ = string.Empty;
                        if (optCompress && optIdsEncode)
                        {
                            user_data_string_send_ =  Tools.DataToBase64CompressedData(GSRequest.Encoding.GetBytes(user_data_string));
                        }
                        else
                        {
                            user_data_string_send_ = user_data_string;
                        }
                        request.AddPostData("profile_data_b64", user_data_string_send_);
                        request.AddPostData("profile_data_compress", iOptCompress.ToString());
                        request.AddPostData("profile_data_b64_encode", iOptEncode.ToString());
                        request.AddPostData("profile_data_format", formatName);
                    }

                    foreach(KeyValuePair<string,object> ap in additionalParams)
                    {
                        // A null value throws here; the catch below reports it through
                        // resultCallback, and the request is not sent.
                        request.AddPostData(ap.Key, ap.Value.ToString());
                    }


                    GSErrorDescription res = request.SendRequestAsync((requesturl, errordescription, data) => OnResponse(request, requesturl, errordescription, data));
                    if (res.ErrorCode != ErrorCodes.NoError)
                    {
                        // A failed send calls back at once with no data and No_Action, and no
                        // entry is stored.
                        resultCallback(res, null, ActionType.No_Action);
                    }
                    else
                    {
                        // Keyed by request, so a second call with the same action before the reply
                        // keeps its own callback, and each caller gets only its own reply.
                        _callbacks[request] = resultCallback;


                    }
                }
                catch (Exception e)
                {
                    // Any exception while building or sending ends the same way, and the callback
                    // runs while the lock is still held.
                    resultCallback(new GSErrorDescription(e), null, ActionType.No_Action);
                }
            }
        }

        private void OnResponse(GSRequest request, string requesturl, GSErrorDescription errordescription, byte[] data)
        {
            Dictionary<string, object> dictionary = null;

            ActionType actionType = GetActionTypeFromUrl(requesturl);
            
            try
            {
                PList.PListContainer.PListDict pListNode;
                // May replace the transport error with a read error. dictionary stays null unless
                // the result is NoError, so callbacks get null data on every failure.
                errordescription = Tools.ReadPListTypeResultFromNetworkBytes(errordescription, data, out pListNode);

                if (errordescription.ErrorCode == ErrorCodes.NoError)
                {
                    dictionary = Tools.PListDictToDictionary(pListNode);
                }
            }
            catch (Exception ex)
            {
                errordescription = new GSErrorDescription(ex);
            }

            lock (_callbacks)
            {
                ValidateActionCallback callback;
                // The entry is removed once its one reply is routed.
                if (_callbacks.TryGetValue(request, out callback)) {
                    _callbacks.Remove(request);
                    callback(errordescription, dictionary, actionType);
                }
                else
                {
                    // A reply whose request has no stored entry is logged and dropped.
                    UnityEngine.Debug.LogError("OnResponse _callbacks null: " + requesturl);
                }
            }
        }

        public static ActionType GetActionTypeFromUrl(string url)
        {
            // Takes the text after the last slash, so .../actions/Summon gives Summon; with no
            // slash, LastIndexOf is -1 and the whole string is used. Enum.Parse is case sensitive,
            // so summon fails, is logged and yields No_Action.
            int lastIndOf2 = url.LastIndexOf('/');
            string actionString = url.Substring(lastIndOf2 + 1);
            ActionType action = ActionType.No_Action;
            try
            {
                action = (ActionType)Enum.Parse(typeof(ActionType), actionString);
            }
            catch
            {
                UnityEngine.Debug.LogError("Cant parse " + actionString + " to ActionType. url: " + url);
            }

            return action;
        }
    }
}

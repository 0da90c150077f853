/*
 * Talks to three payment endpoints on the server. One starts a purchase and returns a transaction
 * id, one fetches items as a single string, and one records a name/value statistic. Init builds
 * all three URLs from one base and creates the only instance; Reset clears only the instance. Buy
 * and info send failures reach their events right away with a null string. Their response handlers
 * pass the parsed string, which stays empty on any error. The statistics call has no event, and
 * only an error description returned while reading its reply is written to the Unity log.
 */
using UnityEngine;
using System;
using PList;

public partial class JalviRo
{
    public class RbkBuy
    {
        public event RbkBuyResponseCallback RbkBuySendResponse
        {
            add
            {
                lock (_lock)
                {
                    this._rbkBuyResponseInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    this._rbkBuyResponseInvoker -= value;
                }
            }
        }

        public event RbkInfoResponseCallback RbkInfoSendResponse
        {
            add
            {
                lock (_lock)
                {
                    this._rbkInfoResponseInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    this._rbkInfoResponseInvoker -= value;
                }
            }
        }

        private RbkBuy()
        {
        }
        private readonly object _lock = new object();
        /// <summary>
        /// Created only by Init; Instance throws while it is null.
        /// </summary>
        private static RbkBuy _instance;
        private static string _sendRbkBuyUrl;
        private static string _sendRbkGetInfoUrl;
        private static string _sendRbkStatUrl;
        private RbkBuyResponseCallback _rbkBuyResponseInvoker;
        private RbkInfoResponseCallback _rbkInfoResponseInvoker;

        public static void Reset()
        {
            _instance = null;
        }

        public static void Init(string url)
        {
            if (_instance != null)
            {
                throw new ApplicationException("Already initialized!");
            }
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            _sendRbkBuyUrl = url + "/gs_api/payments/rbk_buy";
            _sendRbkGetInfoUrl = url + "/gs_api/payments/get_rbk_buy_items";
            _sendRbkStatUrl = url + "/gs_api/payments/rbk_statistics_set";
            _instance = new RbkBuy();
        }

        public static RbkBuy Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new ApplicationException("Not initialized!");
                }
                return _instance;
            }
        }

        public void SendRbkBuyData(string projectId, string lotId, string userId, string lotIsBundle)
        {
            GSErrorDescription result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(_sendRbkBuyUrl, string.Empty);

                request.AddPostData("project_id", projectId);
                request.AddPostData("lot_id", lotId);
                request.AddPostData("user_rbk_id", userId);
                request.AddPostData("is_bundle", lotIsBundle);

                GSErrorDescription errorDesc = request.SendRequestAsync(OnRbkBuyResponce);
                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                // The delegate is copied to a local before the null check, so an unsubscribe
                // between the check and the call cannot leave a null to invoke.
                RbkBuyResponseCallback rbkBuy = _rbkBuyResponseInvoker;
                if (rbkBuy != null)
                {
                    // A null string here marks a send-time failure, while the response handler
                    // passes an empty string when the reply is bad.
                    rbkBuy.Invoke(result, null);
                }
            }
        }

        /// <summary>
        /// Public so it can be passed as the response delegate. A server error result is logged and
        /// the string stays empty; an exception replaces the error but is not logged.
        /// </summary>
        public void OnRbkBuyResponce(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string responseString = string.Empty;
            try
            {
                PListContainer.PListDict container;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    // Defaults to an empty string when the reply has no transaction_id, even when
                    // the result code is NoError.
                    responseString = Tools.GetPListString(container, "transaction_id", string.Empty);
                }
                else
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
            if (_rbkBuyResponseInvoker != null)
            {
                _rbkBuyResponseInvoker(errorDescription, responseString);
            }
        }
        /// <summary>
        /// Same pattern as SendRbkBuyData: failures found while sending go to RbkInfoSendResponse
        /// with a null string, and all other outcomes come through OnRbkInfoResponce.
        /// </summary>
        public void SendRbkInfoData(string userId)
        {
            GSErrorDescription result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(_sendRbkGetInfoUrl, string.Empty);

                request.AddPostData("user_rbk_id", userId);

                GSErrorDescription errorDesc = request.SendRequestAsync(OnRbkInfoResponce);

                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                RbkInfoResponseCallback rbkInfo = _rbkInfoResponseInvoker;
                if (rbkInfo != null)
                {
                    rbkInfo.Invoke(result, null);
                }
            }
        }

        public void OnRbkInfoResponce(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string responseString = string.Empty;
            try
            {
                PListContainer.PListDict container;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    // The items value is passed on as a raw string; it is not unpacked the way
                    // reward and rating payloads are.
                    responseString = Tools.GetPListString(container, "items", string.Empty);
                }
                else
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
            if (_rbkInfoResponseInvoker != null)
            {
                _rbkInfoResponseInvoker(errorDescription, responseString);
            }
        }
        /// <summary>
        /// Arguments go into the post data unchecked. The send result is stored in result but not
        /// passed to any handler.
        /// </summary>
        public void SendRbkStat(string Name, string val, string userId, string proj_id)
        {
            GSErrorDescription result = GSErrorDescription.NoErrorDescription;
            try
            {
                GSRequest request = GSRequest.CreateGSRequest(_sendRbkStatUrl, string.Empty);
                request.AddPostData("user_rbk_id", userId);
                request.AddPostData("name", Name);
                request.AddPostData("value", val);
                request.AddPostData("project_id", proj_id);
                GSErrorDescription errorDesc = request.SendRequestAsync(OnSendRbkStatResponce);

                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
        }

        public void OnSendRbkStatResponce(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict container;
                // The returned description is used only for logging; nothing is passed on, and the
                // exception path below produces no log entry.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
        }
    }
}

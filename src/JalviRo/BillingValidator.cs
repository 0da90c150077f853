/*
 * Sends in-app purchase receipts and purchase-history requests to a server whose base address is
 * given once to Init, and reports every outcome through three events. Init builds the endpoint
 * URLs and the single instance, which Instance hands out and Reset drops. Each public request
 * method checks its input, builds a GSRequest and starts an asynchronous send. Failures found
 * before or during the send are reported at once through the matching event. Otherwise the private
 * response handler for that request raises the event when the reply arrives.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using static PList.PListContainer;

public partial class JalviRo
{
    public class BillingValidator
    {
        /// <summary>
        /// Set only by Init and cleared only by Reset; Instance throws while it is null.
        /// </summary>
        static BillingValidator instance;

        /// <summary>
        /// These URLs are set by Init and are not cleared by Reset, so they keep their old values
        /// until the next Init overwrites them.
        /// </summary>
        static string urlCheckGoogleReceipt;
        static string urlCheckAppleReceipt;
        static string urlAllPurchasesHistory;
        static string urlPurchasesHistory;

        /// <summary>
        /// Guards only subscribing and unsubscribing; raising an event copies the delegate field
        /// into a local first, so a concurrent unsubscribe cannot null it between the null check
        /// and the call.
        /// </summary>
        readonly object _lock = new object();
        CheckGoogleReceiptCallback _checkGoogleReceiptInvoker;
        CheckAppleReceiptCallback _checkAppleReceiptInvoker;

        PurchasesHistoryCallback _purchaseHistoryInvoker;

        #region EVENTS

        /// <summary>
        /// Explicit accessors let the lock cover the combine and remove, which are
        /// read-modify-write steps on the delegate field.
        /// </summary>
        public event CheckGoogleReceiptCallback CheckGoogleReceiptReceived
        {
            add
            {
                lock (_lock)
                {
                    this._checkGoogleReceiptInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {

                    this._checkGoogleReceiptInvoker -= value;

                }
            }
        }

        public event CheckAppleReceiptCallback CheckAppleReceiptReceived
        {
            add
            {
                lock (_lock)
                {
                    this._checkAppleReceiptInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {

                    this._checkAppleReceiptInvoker -= value;

                }
            }
        }

        public event PurchasesHistoryCallback PurchaseHistoryReceived
        {
            add
            {
                lock (_lock)
                {
                    this._purchaseHistoryInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {

                    this._purchaseHistoryInvoker -= value;

                }
            }
        }

        #endregion

        //---------------------------------------------

        public static void Init(string mainPartUrl)
        {
            // A second Init without a Reset in between is refused, so the URLs cannot silently
            // change under an existing instance.
            if (instance != null)
                throw new ApplicationException("Already initialized!");

            if (mainPartUrl == null)
                throw new ArgumentNullException("mainPartUrl");

            // The path is appended with no slash handling: a base of "X" gives
            // "X/gs_api/inapppurchases/check_receipt_android", while "X/" would give a double
            // slash.
            urlCheckGoogleReceipt = mainPartUrl + "/gs_api/inapppurchases/check_receipt_android";
            urlCheckAppleReceipt = mainPartUrl + "/gs_api/inapppurchases/check_receipt_apple";
            urlAllPurchasesHistory = mainPartUrl + "/gs_api/inapppurchases/all_purchases_list";
            urlPurchasesHistory = mainPartUrl + "/gs_api/inapppurchases/purchases_history";

            instance = new BillingValidator();
        }

        /// <summary>
        /// Existing subscribers stay attached to the dropped object, so they will not hear requests
        /// made on the instance from the next Init.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        public static BillingValidator Instance
        {
            get
            {
                if (instance == null)
                    throw new ApplicationException("Not initialized!");

                return instance;
            }
        }

        //---------------------------------------------

        public void CheckGoogleReciept(string bundle_id, string product_id, string receipt_data)
        {
            // Stays at the no-error value unless the send reports a failure or an exception is
            // caught; only then is the event raised here.
            GSErrorDescription errorDescriptor = GSErrorDescription.NoErrorDescription;

            try
            {
                // An empty string counts as missing. The thrown exception is caught below and
                // delivered through the event, not thrown to the caller.
                if (string.IsNullOrEmpty(bundle_id))
                    throw new ArgumentNullException("bundle_id");
                if (string.IsNullOrEmpty(product_id))
                    throw new ArgumentNullException("product_id");
                if (string.IsNullOrEmpty(receipt_data))
                    throw new ArgumentNullException("receipt_data");

                // Passes an empty string where GetPurchasesHistory passes a data-format name.
                GSRequest request = GSRequest.CreateGSRequest(urlCheckGoogleReceipt, string.Empty);

                request.AddPostData("bundle_id", bundle_id);
                request.AddPostData("product_id", product_id);
                request.AddPostData("receipt_data", receipt_data);

                // The returned value reports only whether the send could start; the server's
                // answer comes later through OnCheckGoogleRecieptCallback.
                GSErrorDescription errorDescription = request.SendRequestAsync(OnCheckGoogleRecieptCallback);

                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                    errorDescriptor = errorDescription;
            }
            catch (Exception e)
            {
                errorDescriptor = new GSErrorDescription(e);
            }

            // On a successful start nothing is raised here, because the response handler raises
            // the event. Failures carry the placeholder "no_transaction_id" in place of a real id.
            if (errorDescriptor.ErrorCode != ErrorCodes.NoError)
            {
                CheckGoogleReceiptCallback invoker = _checkGoogleReceiptInvoker;
                if (invoker != null)
                    invoker(errorDescriptor, "no_transaction_id");
            }
        }

        /// <summary>
        /// Runs when the Google receipt request completes; requestUrl is not used.
        /// </summary>
        private void OnCheckGoogleRecieptCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            string transactionId = null;

            try
            {
                PListDict dict;
                // The transport's error description goes in and is replaced by whatever the reader
                // returns, so a parse failure can turn a transport success into an error.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out dict);

                // The cast to object forces a plain reference comparison with null.
                if ((object)dict == null)
                {
                    // With no parsed dictionary, the transaction id slot carries diagnostics
                    // instead: the literal "data == null", or the raw response body decoded as
                    // UTF-8.
                    if (data == null)
                        transactionId = "data == null";
                    else
                        transactionId = Encoding.UTF8.GetString(data);
                } 
                else
                {
                    transactionId = Tools.GetPListString(dict, "transaction_id");
                }
            }
            catch (Exception e)
            {
                // An exception here keeps whatever transactionId was set before it, which may
                // still be null.
                errorDescription = new GSErrorDescription(e);
            }

            var callback = _checkGoogleReceiptInvoker;
            if (callback != null)
                callback(errorDescription, transactionId);
        }
        
        //---------------------------------------------

        public void CheckAppleReciept(string bundle_id, string product_id, string receipt_data)
        {
            // Mirrors CheckGoogleReciept, but uses the Apple URL, response handler and event.
            GSErrorDescription errorDescriptor = GSErrorDescription.NoErrorDescription;

            try
            {
                if (string.IsNullOrEmpty(bundle_id))
                    throw new ArgumentNullException("bundle_id");
                if (string.IsNullOrEmpty(product_id))
                    throw new ArgumentNullException("product_id");
                if (string.IsNullOrEmpty(receipt_data))
                    throw new ArgumentNullException("receipt_data");

                GSRequest request = GSRequest.CreateGSRequest(urlCheckAppleReceipt, string.Empty);

                request.AddPostData("bundle_id", bundle_id);
                request.AddPostData("product_id", product_id);
                request.AddPostData("receipt_data", receipt_data);

                // The reply is handled by OnCheckAppleRecieptCallback.
                GSErrorDescription errorDescription = request.SendRequestAsync(OnCheckAppleRecieptCallback);

                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                    errorDescriptor = errorDescription;
            }
            catch (Exception e)
            {
                errorDescriptor = new GSErrorDescription(e);
            }

            if (errorDescriptor.ErrorCode != ErrorCodes.NoError)
            {
                CheckAppleReceiptCallback invoker = _checkAppleReceiptInvoker;
                if (invoker != null)
                    invoker(errorDescriptor, "no_transaction_id");
            }
        }

        //---------------------------------------------

        private void OnCheckAppleRecieptCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            // Same parsing as the Google handler; only the event raised differs.
            string transactionId = null;

            try
            {
                PListDict dict;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out dict);

                // Reference comparison with null, as in the Google handler.
                if ((object)dict == null)
                {
                    if (data == null)
                        transactionId = "data == null";
                    else
                        transactionId = Encoding.UTF8.GetString(data);
                }
                else
                {
                    transactionId = Tools.GetPListString(dict, "transaction_id");
                }
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }

            var callback = _checkAppleReceiptInvoker;
            if (callback != null)
                callback(errorDescription, transactionId);
        }

        //---------------------------------------------

        public void GetPurchasesHistory(PurchasesHistoryType historyType)
        {
            // Reports through PurchaseHistoryReceived, passing null data on every failure raised
            // from here.
            GSErrorDescription errorDescriptor = GSErrorDescription.NoErrorDescription;

            try
            {
                // Only these two values are accepted. Any other value, such as an integer cast to
                // the enum, becomes an ArgumentException that is caught and reported through the
                // event.
                if (historyType != PurchasesHistoryType.All_Purchases && historyType != PurchasesHistoryType.Recent_Purchases)
                    throw new ArgumentException("historyType == " + historyType + " is wrong type!");

                // All_Purchases selects the all_purchases_list endpoint; Recent_Purchases selects
                // purchases_history.
                String requestUrl = historyType == PurchasesHistoryType.All_Purchases ? urlAllPurchasesHistory : urlPurchasesHistory;

                // Asks for JSON and adds no post data, unlike the receipt checks.
                GSRequest request = GSRequest.CreateGSRequest(requestUrl, Tools.GSDataFormatName(DataFormat.Json));

                GSErrorDescription errorDescription = request.SendRequestAsync(OnPurchasesHistoryCallback);

                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                    errorDescriptor = errorDescription;
            }
            catch (Exception e)
            {
                errorDescriptor = new GSErrorDescription(e);
            }

            if (errorDescriptor.ErrorCode != ErrorCodes.NoError)
            {
                PurchasesHistoryCallback invoker = _purchaseHistoryInvoker;
                if (invoker != null)
                    invoker(errorDescriptor, null);
            }
        }

        //---------------------------------------------

        private void OnPurchasesHistoryCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            // The response bytes are passed through unparsed, together with the transport's error
            // description unchanged, so subscribers must decode the JSON themselves.
            PurchasesHistoryCallback invoker = _purchaseHistoryInvoker;
            if (invoker != null)
                invoker(errorDescription, data);
        }
    }
}
